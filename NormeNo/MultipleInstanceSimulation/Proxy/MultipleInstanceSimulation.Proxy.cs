/*
 * Client-side proxy pieces for the service identified by Contract.Identifier: a state type with no
 * fields, helpers that ask a constructor service to create the service, and a combined port
 * exposing webcam operations. Clone builds a new empty state and runs CopyTo on it, while
 * Serialize and Deserialize read and write nothing. Each CreateService overload builds a
 * ServiceInfoType from the contract identifier, attaches any partners, posts a Create message to
 * the given constructor port and hands back the port on which the reply will arrive. The caller
 * must wait on that returned port to learn whether creation succeeded.
 */
using System;
using System.Collections.Generic;
using W3C.Soap;
using System.Xml.Serialization;
using System.ComponentModel;
using System.IO;

using xml_schema = W3C.Schemas;

using Microsoft.Dss.Core;
using Microsoft.Dss.Core.Attributes;
using Microsoft.Dss.Core.DsspHttp;
using Microsoft.Dss.Serializer;
using Microsoft.Dss.ServiceModel.Dssp;
using Microsoft.Dss.ServiceModel.DsspServiceBase;

using submgr = Microsoft.Dss.Services.SubscriptionManager;
using webcam = Microsoft.Robotics.Services.WebCam.Proxy;

namespace NormeNo.MultipleInstanceSimulation.Proxy			
{
    #region Contractual Data State
        
	/// <summary>
	/// MultipleInstanceSimulation State
	/// </summary>
	[DataContract(Namespace = Contract.Identifier)]
	[XmlRoot(ElementName = "MultipleInstanceSimulationState", Namespace = Contract.Identifier)]
		
    public class MultipleInstanceSimulationState : IDssSerializable, ICloneable
    {
		#region Constructors
		
		/// <summary>
		/// MultipleInstanceSimulation Constructor
		/// </summary>
		public MultipleInstanceSimulationState()
		{
		}
		#endregion

		#region CopyFrom Methods
		/// <summary>
		/// Copy state from this object to target.
		/// </summary> 
		/// <param name="target">state target</param>
		public virtual void CopyTo(IDssSerializable target)
		{
			// The cast throws InvalidCastException when target is not a
			// MultipleInstanceSimulationState; nothing is copied, since the state has no fields.
			MultipleInstanceSimulationState remoteValue = (MultipleInstanceSimulationState) target;
		}

		/// <summary>
		/// Creates a copy of this state object.
		/// </summary> 
		/// <returns>a copy of this state object</returns>
		public virtual object Clone()
		{
			MultipleInstanceSimulationState 
				val = new MultipleInstanceSimulationState();
			// Clone relies on CopyTo, so any field added later must be copied there for clones to
			// carry it.
			CopyTo(val);
			return val;
		}
		#endregion
		#region Serialization Methods
		/// <summary>
		/// Writes nothing, so the binary form is empty; Deserialize must stay in step and read
		/// exactly what is written here.
		/// </summary>
		public virtual void Serialize(System.IO.BinaryWriter writer)
		{
		}

		public virtual object Deserialize(System.IO.BinaryReader reader)
		{
			// Nothing is read from the stream, so this instance is returned unchanged.
			return this;
		}
		#endregion
	}
	#endregion
    #region Service Contract

    /// <summary>
    /// MultipleInstanceSimulation Proxy Contract Class
    /// Containts contract identifier and proxy creation logic.
    /// </summary>
    [Description("The MultipleInstanceSimulation Service")]
    [DisplayName("MultipleInstanceSimulation")]
    [XmlType(IncludeInSchema=false)]
    public class Contract
    {	
		/// <summary>
		/// Public namespace
		/// </summary>
		public const string Identifier = "http://www.normeno.com/2009/03/multipleinstancesimulation.html";

		/// <summary>
		/// Create Service
		/// </summary>
		/// <param name="constructorServicePort">The constructor service port exchange.</param>
		/// <param name="service">The service initial state</param>
		/// <param name="partners">Service Partners</param>
		/// <returns>Create Response Dssp Response Port</returns>
		public static Microsoft.Dss.ServiceModel.Dssp.DsspResponsePort<Microsoft.Dss.ServiceModel.Dssp.CreateResponse> CreateService(Microsoft.Dss.Services.Constructor.ConstructorPort constructorServicePort, string service, params PartnerType[] partners)
        {
            DsspResponsePort<CreateResponse> createResponsePort = new DsspResponsePort<CreateResponse>();
			// The service string is passed through as the service identifier for the new instance.
			ServiceInfoType serviceInfo = new ServiceInfoType(Contract.Identifier, service);
			
			// With params, a call with no partners gives an empty array, not null; null arises
			// only when the caller passes null explicitly, and then PartnerList keeps its default.
			if (partners != null)
			{
				// The list is built from the array's contents, so later changes to the caller's
				// array do not alter the request.
				serviceInfo.PartnerList = new System.Collections.Generic.List<PartnerType>(partners);
			}
			Microsoft.Dss.Services.Constructor.Create create = new Microsoft.Dss.Services.Constructor.Create(serviceInfo, createResponsePort);
			
			// Post is asynchronous: the Create is queued to the constructor service and this
			// method does not wait for creation to finish.
			constructorServicePort.Post(create);
			
			// The caller receives a CreateResponse or a fault on this port once the constructor
			// service replies.
			return createResponsePort;
        }

        /// <summary>
        /// Create Service
        /// </summary>
        /// <param name="constructorServicePort">The constructor service port exchange.</param>
        /// <param name="partners">Service Partners</param>
        /// <returns>Create Response Dssp Response Port</returns>
        public static Microsoft.Dss.ServiceModel.Dssp.DsspResponsePort<Microsoft.Dss.ServiceModel.Dssp.CreateResponse> CreateService(Microsoft.Dss.Services.Constructor.ConstructorPort constructorServicePort, params PartnerType[] partners)
        {
            DsspResponsePort<CreateResponse> createResponsePort = new DsspResponsePort<CreateResponse>();

            // Same as the overload above except that no service identifier is given, passing null
            // instead.
            ServiceInfoType serviceInfo = new ServiceInfoType(Contract.Identifier, null);
			
			if (partners != null)
			{
				serviceInfo.PartnerList = new System.Collections.Generic.List<PartnerType>(partners);
			}
			Microsoft.Dss.Services.Constructor.Create create = new Microsoft.Dss.Services.Constructor.Create(serviceInfo, createResponsePort);
			
			constructorServicePort.Post(create);
			
			return createResponsePort;
        }

    }
    #endregion
    
    #region CombinedOperations Port
    public class CombinedOperationsPort : Microsoft.Dss.Core.DssCombinedOperationsPort
    {
        /// <summary>
        /// Created with the port so that Initialize below can register it.
        /// </summary>
        public webcam.WebCamOperations WebCamOperations = new webcam.WebCamOperations();
        
        public CombinedOperationsPort()
        {
            // Registers this single operations port under the contract identifier, so
            // WebCamOperations is the only port the combined port exposes.
            base.Initialize(new DssOperationsPortMetadata[] {
                new DssOperationsPortMetadata(this.WebCamOperations, Contract.Identifier, "WebCamOperations", "")
            });
        }

    }
    #endregion
}
