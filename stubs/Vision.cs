// Stand-in for the vision program and its service interface (NormeNo.Proxy, contract
// http://www.normeno.com/2008/12/interface.html). SetCapture binds a service to one program instance
// per Hostname:Port; ExecuteProgram loads a program of modules (Center_of_Gravity, Set_Variable);
// SetFrame runs it on the frame and sends UpdateFrame to every subscriber of that instance;
// QueryVariables answers the variables asked for, null where unset. The program for port P can be
// given at start in the file named by the environment variable NORMENO_PROGRAM_P.
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using Microsoft.Ccr.Core;
using Microsoft.Dss.Core.Attributes;
using Microsoft.Dss.ServiceModel.Dssp;
using Microsoft.Dss.ServiceModel.DsspServiceBase;
using W3C.Soap;

namespace NormeNo.Proxy
{
    public class SetCaptureRequest
    {
        public bool captureImage, captureVariable;
        public string Hostname;
        public int Port;
    }

    public class ExecuteProgramRequest
    {
        public string Source;
    }

    public class SetFrameRequest
    {
        public byte[] pixels;
        public Size Size;
    }

    public class QueryVariablesRequest
    {
        public List<string> _names;
    }

    public class QueryVariablesResponse
    {
        public List<string> _values;
    }

    public class Subscribe : DsspOperation<InterfaceOperations, PortSet<DefaultUpdateResponseType, Fault>> { }
    public class SetCapture : DsspOperation<SetCaptureRequest, PortSet<DefaultUpdateResponseType, Fault>> { }
    public class ExecuteProgram : DsspOperation<ExecuteProgramRequest, PortSet<DefaultUpdateResponseType, Fault>> { }
    public class SetFrame : DsspOperation<SetFrameRequest, PortSet<DefaultUpdateResponseType, Fault>> { }
    public class QueryVariables : DsspOperation<QueryVariablesRequest, PortSet<QueryVariablesResponse, Fault>> { }
    public class UpdateFrame : DsspOperation<object, PortSet<DefaultUpdateResponseType, Fault>> { }

    public class InterfaceOperations : PortSet
    {
        public InterfaceOperations() : base(new Port<DsspDefaultLookup>(), new Port<DsspDefaultDrop>(), new Port<Subscribe>(), new Port<SetCapture>(),
            new Port<ExecuteProgram>(), new Port<SetFrame>(), new Port<QueryVariables>(), new Port<UpdateFrame>()) { }

        public PortSet<DefaultUpdateResponseType, Fault> Subscribe(InterfaceOperations notificationPort) { return Send(new Subscribe { Body = notificationPort }).ResponsePort; }
        public PortSet<DefaultUpdateResponseType, Fault> SetCapture(SetCaptureRequest body) { return Send(new SetCapture { Body = body }).ResponsePort; }
        public PortSet<DefaultUpdateResponseType, Fault> ExecuteProgram(ExecuteProgramRequest body) { return Send(new ExecuteProgram { Body = body }).ResponsePort; }
        public PortSet<DefaultUpdateResponseType, Fault> SetFrame(SetFrameRequest body) { return Send(new SetFrame { Body = body }).ResponsePort; }
        public PortSet<QueryVariablesResponse, Fault> QueryVariables(QueryVariablesRequest body) { return Send(new QueryVariables { Body = body }).ResponsePort; }

        T Send<T>(T operation)
        {
            Post(operation);
            return operation;
        }

        public static implicit operator Port<UpdateFrame>(InterfaceOperations port) { return port.P<UpdateFrame>(); }
    }

    /// <summary>One running vision program, at one Hostname:Port.</summary>
    class VisionProgram
    {
        static readonly Dictionary<string, VisionProgram> _instances = new Dictionary<string, VisionProgram>();
        readonly Dictionary<string, string> _variables = new Dictionary<string, string>();
        internal readonly List<InterfaceService> Services = new List<InterfaceService>();
        XElement _program = new XElement("Program");

        internal static VisionProgram At(string hostname, int port)
        {
            lock (_instances)
            {
                string key = hostname + ":" + port;
                if (!_instances.TryGetValue(key, out VisionProgram program))
                {
                    _instances[key] = program = new VisionProgram();
                    string file = Environment.GetEnvironmentVariable("NORMENO_PROGRAM_" + port);
                    if (!string.IsNullOrEmpty(file))
                        program.Load(File.ReadAllText(file));
                }
                return program;
            }
        }

        internal void Load(string source)
        {
            lock (this)
            {
                _program = XElement.Parse("<Program>" + source + "</Program>");
                _variables.Clear();
            }
        }

        /// <summary>Runs the program's modules in order on a frame of 3 bytes a pixel.</summary>
        internal void Run(byte[] pixels, Size size)
        {
            lock (this)
            {
                foreach (XElement module in _program.Elements())
                {
                    if (module.Name == "Center_of_Gravity")
                        CenterOfGravity(pixels, size);
                    else if (module.Name == "Set_Variable")
                        _variables[(string)module.Element("Name")] = ((string)module.Element("Value")).Trim();
                }
            }
        }

        void CenterOfGravity(byte[] pixels, Size size)
        {
            long count = 0, sumX = 0, sumY = 0;
            for (int i = 0; i + 2 < pixels.Length && i / 3 < size.Width * size.Height; i += 3)
            {
                if (pixels[i] == 0 && pixels[i + 1] == 0 && pixels[i + 2] == 0)
                    continue;
                count++;
                sumX += i / 3 % size.Width;
                sumY += i / 3 / size.Width;
            }
            if (count == 0)
                return;
            _variables["COG_X"] = Math.Round((double)sumX / count).ToString();
            _variables["COG_Y"] = Math.Round((double)sumY / count).ToString();
        }

        internal List<string> Query(List<string> names)
        {
            lock (this)
                return names.Select(n => _variables.TryGetValue(n, out string v) ? v : null).ToList();
        }
    }

    [Contract("http://www.normeno.com/2008/12/interface.html")]
    public class InterfaceService : DsspServiceBase
    {
        [ServicePort("/interface", AllowMultipleInstances = true)]
        InterfaceOperations _mainPort = new InterfaceOperations();
        readonly List<InterfaceOperations> _subscribers = new List<InterfaceOperations>();
        VisionProgram _program;

        public InterfaceService(DsspServiceCreationPort creationPort) : base(creationPort) { }

        static readonly Fault Unbound = new Fault { Reason = "Not bound to a vision program: SetCapture first" };

        [ServiceHandler(ServiceHandlerBehavior.Exclusive)]
        public IEnumerator<ITask> SubscribeHandler(Subscribe subscribe)
        {
            lock (_subscribers)
                _subscribers.Add(subscribe.Body);
            subscribe.ResponsePort.Post(new DefaultUpdateResponseType());
            yield break;
        }

        [ServiceHandler(ServiceHandlerBehavior.Exclusive)]
        public IEnumerator<ITask> SetCaptureHandler(SetCapture setCapture)
        {
            if (_program != null)
                lock (_program.Services)
                    _program.Services.Remove(this);
            _program = VisionProgram.At(setCapture.Body.Hostname, setCapture.Body.Port);
            lock (_program.Services)
                _program.Services.Add(this);
            setCapture.ResponsePort.Post(new DefaultUpdateResponseType());
            yield break;
        }

        [ServiceHandler(ServiceHandlerBehavior.Exclusive)]
        public IEnumerator<ITask> ExecuteProgramHandler(ExecuteProgram execute)
        {
            if (_program == null)
                execute.ResponsePort.Post(Unbound);
            else
            {
                _program.Load(execute.Body.Source);
                execute.ResponsePort.Post(new DefaultUpdateResponseType());
            }
            yield break;
        }

        [ServiceHandler(ServiceHandlerBehavior.Exclusive)]
        public IEnumerator<ITask> SetFrameHandler(SetFrame setFrame)
        {
            if (_program == null)
            {
                setFrame.ResponsePort.Post(Unbound);
                yield break;
            }
            _program.Run(setFrame.Body.pixels, setFrame.Body.Size);
            setFrame.ResponsePort.Post(new DefaultUpdateResponseType());
            InterfaceService[] services;
            lock (_program.Services)
                services = _program.Services.ToArray();
            foreach (InterfaceService service in services)
                lock (service._subscribers)
                    foreach (InterfaceOperations subscriber in service._subscribers)
                        subscriber.Post(new UpdateFrame());
        }

        [ServiceHandler(ServiceHandlerBehavior.Exclusive)]
        public IEnumerator<ITask> QueryVariablesHandler(QueryVariables query)
        {
            if (_program == null)
                query.ResponsePort.Post(Unbound);
            else
                query.ResponsePort.Post(new QueryVariablesResponse { _values = _program.Query(query.Body._names) });
            yield break;
        }
    }
}
