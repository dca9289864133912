//******************************************************************************
// This is not a service. It is a contract that can be referenced by
// other services.
//******************************************************************************

using System;
using Microsoft.Ccr.Core;
using Microsoft.Dss.Core.DsspHttp;
using Microsoft.Dss.ServiceModel.Dssp;
using Microsoft.Dss.Core.Attributes;
using Microsoft.Dss.Core.DsspHttpUtilities;
using Microsoft.Dss.Services.Constructor;
using Microsoft.Dss.Core;
using Microsoft.Robotics.Services.WebCam.Proxy;

// This is the user name space.
namespace NormeNo.MultipleInstanceSimulation
{
    #region state
    /// <summary>
    /// MultipleInstanceSimulation state
    /// </summary>
	[DataContract(Namespace = "http://www.normeno.com/2009/03/multipleinstancesimulation.html")]
    [System.Xml.Serialization.XmlRootAttribute(Namespace = "http://www.normeno.com/2009/03/multipleinstancesimulation.html", ElementName="MultipleInstanceSimulationState")]
    public class MultipleInstanceSimulationState : IDssSerializable, ICloneable
    {
        public MultipleInstanceSimulationState() { }

        /// <summary>
        /// The state declares no data members, so this only casts the target, and a target of any
        /// other type throws InvalidCastException.
        /// </summary>
        public virtual void CopyTo(IDssSerializable target)
        {
            MultipleInstanceSimulationState dest = (MultipleInstanceSimulationState)target;
        }

        /// <summary>
        /// Copying goes through the virtual CopyTo, so a subclass that overrides CopyTo gets its
        /// own members copied into the new instance as well.
        /// </summary>
        public virtual object Clone()
        {
            MultipleInstanceSimulationState target = new MultipleInstanceSimulationState();
            this.CopyTo(target);
            return target;
        }
        
        /// <summary>
        /// Nothing is written, because the state has no members to store.
        /// </summary>
        public virtual void Serialize(System.IO.BinaryWriter writer)
        {
        }

        /// <summary>
        /// Nothing is read from the reader, and the same instance is returned rather than a new
        /// one.
        /// </summary>
        public virtual object Deserialize(System.IO.BinaryReader reader)
        {
            return this;
        }
    }
    #endregion

    #region Contract
    /// <summary>
    /// MultipleInstanceSimulation Contract class.
    /// Container for xml namespace and state
    /// </summary>
    [System.Xml.Serialization.XmlTypeAttribute(IncludeInSchema=false)]
    [System.ComponentModel.DisplayName("MultipleInstanceSimulation")]
    [System.ComponentModel.Description("The MultipleInstanceSimulation Service")]
    public class Contract
    {
        /// <summary>
        /// Published Service Namespace
        /// </summary>
        public const string Identifier = "http://www.normeno.com/2009/03/multipleinstancesimulation.html";

        /// <summary>
        /// Sends a Create request to the constructor service for this contract under the given
        /// service name and returns the response port at once; the CreateResponse, or a fault,
        /// arrives on that port later.
        /// </summary>
        public static DsspResponsePort<CreateResponse> CreateService(ConstructorPort constructorServicePort, string service,
                                                                     params PartnerType[] partners)
        {
            DsspResponsePort<CreateResponse> response = new DsspResponsePort<CreateResponse>();
            ServiceInfoType service_info = new ServiceInfoType(Contract.Identifier, service);
            // A params array is null only when a caller passes null explicitly; calling with no
            // partners gives an empty array and thus an empty partner list.
            if (null != partners)
            {
                service_info.PartnerList = new System.Collections.Generic.List<PartnerType>(partners);
            }
            Create create = new Create(service_info, response);
            constructorServicePort.Post(create);
            return response;
        }

        /// <summary>
        /// Same as the overload above, but passes null as the service name to ServiceInfoType.
        /// </summary>
        public static DsspResponsePort<CreateResponse> CreateService(ConstructorPort constructorServicePort,
                                                                    params PartnerType[] partners)
        {
            DsspResponsePort<CreateResponse> response = new DsspResponsePort<CreateResponse>();
            ServiceInfoType service_info = new ServiceInfoType(Contract.Identifier, null);
            if (null != partners)
            {
                service_info.PartnerList = new System.Collections.Generic.List<PartnerType>(partners);
            }
            Create create = new Create(service_info, response);
            constructorServicePort.Post(create);
            return response;
        }
    }
    #endregion

    #region Combined Operations Port
    /// <summary>
    /// MultipleInstanceSimulation Combined Operations Port
    /// </summary>
    public class CombinedOperationsPort : DssCombinedOperationsPort
    {
        /// <summary>
        /// Public port that carries the WebCam operations this combined port exposes under this
        /// contract.
        /// </summary>
        public WebCamOperations WebCamOperations;

        public CombinedOperationsPort()
            : base()
        {
            // The port must exist before the metadata below is built, because the metadata holds a
            // reference to it.
            this.WebCamOperations = new WebCamOperations();

            // Pairs the port with the contract identifier and the name "WebCamOperations"; the
            // empty string is passed as the last argument.
            DssOperationsPortMetadata[] operations = new DssOperationsPortMetadata[]
            {
                  new DssOperationsPortMetadata(WebCamOperations, Contract.Identifier, "WebCamOperations", "")
            }; 

            // Hands the port list to the base class, which runs only after all ports in the array
            // have been created.
            base.Initialize(operations);
        }
    }
    #endregion
}
