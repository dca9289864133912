// Stand-in for the runtime's service host (Microsoft.Dss.ServiceModel.DsspServiceBase, Microsoft.Dss.Hosting):
// the service base class that binds handlers to the main port, and the node that creates services
// by contract, finds or creates their partners and registers the transforms.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Threading;
using Microsoft.Ccr.Core;
using Microsoft.Dss.Core;
using Microsoft.Dss.Core.Attributes;
using Microsoft.Dss.Core.Transforms;
using Microsoft.Dss.ServiceModel.Dssp;
using Microsoft.Dss.Services.Constructor;
using W3C.Soap;

namespace Microsoft.Dss.ServiceModel.DsspServiceBase
{
    public abstract class DsspServiceBase
    {
        readonly DsspServiceCreationPort _creationPort;
        readonly Queue<KeyValuePair<bool, Func<IEnumerator<ITask>>>> _pending = new Queue<KeyValuePair<bool, Func<IEnumerator<ITask>>>>();
        int _running;
        bool _exclusive;
        volatile bool _tornDown;

        protected DsspServiceBase(DsspServiceCreationPort creationPort)
        {
            _creationPort = creationPort;
        }

        public ServiceInfoType ServiceInfo { get { return _creationPort.ServiceInfo; } }

        protected ConstructorPort ConstructorPort { get { return _creationPort.Node.ConstructorPort; } }

        /// <summary>The field marked [ServicePort].</summary>
        public PortSet MainPort
        {
            get
            {
                return (PortSet)Fields().First(f => f.IsDefined(typeof(ServicePortAttribute))).GetValue(this);
            }
        }

        internal IEnumerable<FieldInfo> Fields()
        {
            for (Type type = GetType(); type != null; type = type.BaseType)
                foreach (FieldInfo field in type.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                    yield return field;
        }

        internal void StartService()
        {
            Start();
        }

        /// <summary>
        /// Binds each [ServiceHandler] to the main port's message of its type, and the default Lookup and
        /// Drop where the service has none. A handler whose type the port does not carry stays unbound.
        /// </summary>
        protected virtual void Start()
        {
            PortSet mainPort = MainPort;
            HashSet<Type> bound = new HashSet<Type>();
            foreach (MethodInfo method in GetType().GetMethods())
            {
                ServiceHandlerAttribute attribute = method.GetCustomAttribute<ServiceHandlerAttribute>();
                Type type = method.GetParameters().Select(p => p.ParameterType).FirstOrDefault();
                IPort port = mainPort.Ports.FirstOrDefault(p => p.ItemType == type);
                if (attribute == null || port == null || !bound.Add(type))
                    continue;
                // Teardown is handled here as just another exclusive handler; in the DSS runtime a
                // teardown handler also ends the service's interleave, so no handler runs after
                // it.
                bool exclusive = attribute.Behavior != ServiceHandlerBehavior.Concurrent;
                port.Bind(message => Enqueue(exclusive, () => (IEnumerator<ITask>)method.Invoke(this, new[] { message }), message));
            }
            Port<DsspDefaultLookup> lookup = mainPort.P<DsspDefaultLookup>();
            if (lookup != null && bound.Add(typeof(DsspDefaultLookup)))
                lookup.Bind(message => ((DsspDefaultLookup)message).ResponsePort.Post(new LookupResponse { Service = ServiceInfo }));
            Port<DsspDefaultDrop> drop = mainPort.P<DsspDefaultDrop>();
            if (drop != null && bound.Add(typeof(DsspDefaultDrop)))
                drop.Bind(message => Enqueue(true, () => DropIterator((DsspDefaultDrop)message), message));
        }

        IEnumerator<ITask> DropIterator(DsspDefaultDrop drop)
        {
            DefaultDropHandler(drop);
            yield break;
        }

        /// <summary>Stops the service: no handler runs after this, and the node forgets it.</summary>
        protected void DefaultDropHandler(DsspDefaultDrop drop)
        {
            _tornDown = true;
            _creationPort.Node.Remove(this);
            drop.ResponsePort.Post(new DefaultDropResponseType());
        }

        bool Alive()
        {
            return !_tornDown;
        }

        /// <summary>
        /// Queues a handler: exclusive ones run alone, concurrent ones together, in arrival order.
        /// A message that reaches a dropped service is answered with a Fault.
        /// </summary>
        void Enqueue(bool exclusive, Func<IEnumerator<ITask>> handler, object message)
        {
            if (_tornDown)
            {
                object responsePort = message.GetType().GetField("ResponsePort").GetValue(message);
                ((IPort)responsePort).PostUnknownType(new Fault { Reason = "The service has been dropped" });
                return;
            }
            lock (_pending)
                _pending.Enqueue(new KeyValuePair<bool, Func<IEnumerator<ITask>>>(exclusive, handler));
            Pump();
        }

        void Pump()
        {
            lock (_pending)
            {
                while (!_tornDown && !_exclusive && _pending.Count > 0 && !(_pending.Peek().Key && _running > 0))
                {
                    KeyValuePair<bool, Func<IEnumerator<ITask>>> next = _pending.Dequeue();
                    _running++;
                    _exclusive = next.Key;
                    ThreadPool.QueueUserWorkItem(_ =>
                    {
                        IEnumerator<ITask> iterator = null;
                        Arbiter.Run(() => iterator = next.Value());
                        Arbiter.RunIterator(iterator ?? Enumerable.Empty<ITask>().GetEnumerator(), Alive, () =>
                        {
                            lock (_pending)
                            {
                                _running--;
                                _exclusive = false;
                            }
                            Pump();
                        });
                    });
                }
            }
        }

        protected void Activate(params ITask[] tasks)
        {
            foreach (ITask task in tasks)
                task.Activate(Alive, null);
        }

        protected void SpawnIterator(Func<IEnumerator<ITask>> handler)
        {
            ThreadPool.QueueUserWorkItem(_ => Arbiter.RunIterator(handler(), Alive, null));
        }

        protected Port<DateTime> TimeoutPort(int milliseconds)
        {
            return Arbiter.Timeout(milliseconds);
        }

        protected void LogError(LogGroups group, string message, Fault fault)
        {
            Console.WriteLine(message + (fault == null ? "" : ": " + fault.Reason));
        }

        protected DsspResponsePort<CreateResponse> CreateService(string contract, params PartnerType[] partners)
        {
            return ConstructorPort.Create(contract, partners);
        }
    }
}

namespace Microsoft.Dss.Hosting
{
    using Microsoft.Dss.ServiceModel.DsspServiceBase;

    /// <summary>One node of the host: its constructor port and the services it runs.</summary>
    public class DssNode
    {
        public readonly ConstructorPort ConstructorPort = new ConstructorPort();
        readonly List<DsspServiceBase> _services = new List<DsspServiceBase>();

        public DssNode()
        {
            foreach (Type type in typeof(DssNode).Assembly.GetTypes().Where(t => t.IsSubclassOf(typeof(TransformBase))))
                RuntimeHelpers.RunClassConstructor(type.TypeHandle);
            Arbiter.Receive(true, ConstructorPort, create =>
            {
                object result = CreateService(create.Body);
                create.ResponsePort.PostUnknownType(result);
            }).Activate(() => true, null);
        }

        public DsspServiceBase[] Services
        {
            get { lock (_services) return _services.ToArray(); }
        }

        /// <summary>Creates and starts the service that declares the contract: a CreateResponse, or a Fault when none does.</summary>
        public object CreateService(ServiceInfoType info)
        {
            Type type = ServiceType(info.Contract);
            if (type == null)
                return new Fault { Reason = "No service declares contract " + info.Contract };
            DsspServiceBase service = (DsspServiceBase)Activator.CreateInstance(type, new DsspServiceCreationPort(info, this));
            foreach (FieldInfo field in service.Fields())
            {
                PartnerAttribute partner = field.GetCustomAttribute<PartnerAttribute>();
                DsspServiceBase found = partner == null ? null : FindPartner(partner);
                if (found != null && field.FieldType.IsInstanceOfType(found.MainPort))
                    field.SetValue(service, found.MainPort);
            }
            lock (_services)
                _services.Add(service);
            service.StartService();
            return new CreateResponse(service);
        }

        DsspServiceBase FindPartner(PartnerAttribute partner)
        {
            if (ServiceType(partner.Contract) == null)
                return null;
            DsspServiceBase existing = partner.CreationPolicy == PartnerCreationPolicy.CreateAlways ? null
                : Services.FirstOrDefault(s => s.GetType().GetCustomAttributes<ContractAttribute>().Any(c => c.Identifier == partner.Contract));
            if (existing != null || partner.CreationPolicy == PartnerCreationPolicy.UseExisting)
                return existing;
            CreateResponse created = CreateService(new ServiceInfoType(partner.Contract, null)) as CreateResponse;
            return created == null ? null : created.Service;
        }

        static Type ServiceType(string contract)
        {
            return typeof(DssNode).Assembly.GetTypes().FirstOrDefault(t => t.IsSubclassOf(typeof(DsspServiceBase))
                && t.GetCustomAttributes<ContractAttribute>().Any(c => c.Identifier == contract));
        }

        internal void Remove(DsspServiceBase service)
        {
            lock (_services)
                _services.Remove(service);
        }
    }
}
