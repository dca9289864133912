using Microsoft.Ccr.Core;
using Microsoft.Dss.Core;
using Microsoft.Dss.Core.Attributes;
using Microsoft.Dss.Core.DsspHttp;
using Microsoft.Dss.ServiceModel.Dssp;
using Microsoft.Dss.ServiceModel.DsspServiceBase;
using NormeNo.Proxy;
using W3C.Soap;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Xml.Serialization;

namespace NormeNo.GetVariableExample
{
    [DisplayName("GetVariableExample")]
    [Description("The GetVariableExample Service")]
    [Contract(Contract.Identifier)]
    public class GetVariableExampleService : DsspServiceBase
    {
        /// <summary>
        /// Partner port used to talk to the vision service
        /// </summary>
        [Partner("realm", Contract = "http://www.normeno.com/2008/12/interface.html", CreationPolicy = PartnerCreationPolicy.UseExistingOrCreate)]
        InterfaceOperations _realmPort = new InterfaceOperations();

        /// <summary>
        /// Port receiving notifications from the vision service
        /// </summary>
        InterfaceOperations _realmNotify = new InterfaceOperations();

        /// <summary>
        /// Service State
        /// </summary>
        GetVariableExampleState _state = new GetVariableExampleState();

        /// <summary>
        /// Main Service Port
        /// </summary>
        [ServicePort("/getvariableexample", AllowMultipleInstances = false)]
        GetVariableExampleOperations _mainPort = new GetVariableExampleOperations();

        /// <summary>
        /// Default Service Constructor
        /// </summary>
        public GetVariableExampleService(DsspServiceCreationPort creationPort) : base(creationPort)
        {
        }

        /// <summary>
        /// Service Start
        /// </summary>
        protected override void Start()
        {
            // Listen on the main port for requests and call the appropriate handler.
            base.Start();

            //subscribe to the NormeNo.Proxy
            _realmPort.Subscribe(_realmNotify);

            //make sure the variables are capturing
            SetCaptureRequest setCaptureReq = new SetCaptureRequest();
            setCaptureReq.captureImage = false;
            setCaptureReq.captureVariable = true;
            setCaptureReq.Hostname = "localhost";
            setCaptureReq.Port = 6060;
            _realmPort.SetCapture(setCaptureReq);

            //NormeNo will try to load this program
            ExecuteProgramRequest loadProgramReq = new ExecuteProgramRequest();
			loadProgramReq.Source = @"<Center_of_Gravity></Center_of_Gravity>";

			_realmPort.ExecuteProgram(loadProgramReq);

            //we want to know any time the program updates so we can retrieve the variables
			Activate(Arbiter.Receive(true, _realmNotify, 
				delegate(UpdateFrame hasframe)
				{
					SpawnIterator(GetVariable);
				}));
        }

        /// <summary>
        /// Handles Get requests
        /// </summary>
        /// <param name="get">the incoming Get request</param>
        /// <returns></returns>
        [ServiceHandler(ServiceHandlerBehavior.Exclusive)]
        public virtual IEnumerator<ITask> GetHandler(Get get)
        {
            get.ResponsePort.Post(_state);
            yield break;
        }

        /// <summary>
        /// Retrieves the center of gravity variables
        /// </summary>
        /// <returns></returns>
        public IEnumerator<ITask> GetVariable()
        {
            //ask for the variables
			QueryVariablesRequest qvr = new QueryVariablesRequest();
			qvr._names = new List<string>();
			qvr._names.Add("COG_X");
			qvr._names.Add("COG_Y");

			yield return Arbiter.Choice(_realmPort.QueryVariables(qvr),
				ExecVariablesResponse, ExecQueryFailure);
            
            yield break;

        }

        void ExecUpdate(UpdateFrame hasframe)
        {
            SpawnIterator(GetVariable);
        }

		static void ExecVariablesResponse(QueryVariablesResponse res)
		{
			Console.WriteLine("COG: " + res._values[0] + "," + res._values[1]);
		}

		void ExecQueryFailure(Fault f)
		{
			LogError(LogGroups.Console, "Could not query webcam frame", f);
		}
    }
}
