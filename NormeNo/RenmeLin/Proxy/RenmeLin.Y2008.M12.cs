/*
 * Holds the client-side contract types for the RenmeLin service under the DSS runtime. The state
 * class has no fields, so copying, cloning and binary round-trips yield an equivalent instance
 * without moving any data. Contract.CreateService packs the contract identifier and any partners
 * into a Create request, posts it to a constructor port and returns the response port for the
 * caller to wait on. CombinedOperationsPort exposes a webcam operations port registered under the
 * same identifier.
 */
namespace NormeNo.RenmeLin.Proxy {
    using Microsoft.Ccr.Core;

    using Microsoft.Dss.Core.Attributes;

    using Microsoft.Dss.Services.Constructor;

    using Microsoft.Dss.ServiceModel.Dssp;

    using System;

    using System.Collections.Generic;

    using System.ComponentModel;

    using System.IO;


    using System.Xml.Serialization;

    using W3C.Soap;

    [DataContract(Namespace="http://www.normeno.com/2008/12/renmelin.html")]
    [XmlRoot(Namespace="http://www.normeno.com/2008/12/renmelin.html", ElementName="RenmeLinState")]
    public class RenmeLinState : Microsoft.Dss.Core.IDssSerializable, System.ICloneable
    {
        
        public RenmeLinState()
        {
        }
        
        public virtual void CopyTo(Microsoft.Dss.Core.IDssSerializable target)
        {
            // The cast throws InvalidCastException when target is another serializable type; with
            // no fields there is nothing further to copy.
            RenmeLinState typedTarget = ((RenmeLinState)(target));
        }
        
        public virtual object Clone()
        {
            // A clone gets its contents only through CopyTo, so whatever CopyTo copies is all the
            // clone will hold.
            RenmeLinState cloneInstance = new RenmeLinState();
            this.CopyTo(cloneInstance);
            return cloneInstance;
        }
        
        /// <summary>
        /// Writes nothing, so Deserialize must also read nothing to keep the stream position in
        /// step.
        /// </summary>
        public virtual void Serialize(BinaryWriter writer)
        {
        }
        
        public virtual object Deserialize(BinaryReader reader)
        {
            // Returns the receiving instance unchanged and consumes no bytes from the reader.
            return this;
        }
    }
    
    [XmlType(IncludeInSchema=false)]
    [DisplayName("RenmeLin")]
    [Description("The RenmeLin Service")]
    public class Contract
    {
        
        public const string Identifier = "http://www.normeno.com/2008/12/renmelin.html";
        
        public static DsspResponsePort<CreateResponse> CreateService(ConstructorPort constructorServicePort, string service, params PartnerType[] partners)
        {
            DsspResponsePort<CreateResponse> resultPort = new DsspResponsePort<CreateResponse>();
            ServiceInfoType serviceInfo = new ServiceInfoType(Contract.Identifier, service);
            // A null partners array leaves PartnerList unassigned; an empty array gives an empty
            // list.
            if ((partners != null))
            {
                serviceInfo.PartnerList = new List<PartnerType>(partners);
            }
            Create create = new Create(serviceInfo, resultPort);
            // The post is asynchronous: the returned port later receives either a CreateResponse
            // or a Fault.
            constructorServicePort.Post(create);
            return resultPort;
        }
        
        public static DsspResponsePort<CreateResponse> CreateService(ConstructorPort constructorServicePort, params PartnerType[] partners)
        {
            DsspResponsePort<CreateResponse> resultPort = new DsspResponsePort<CreateResponse>();
            // Same steps as the overload above, but passes null as the service argument to
            // ServiceInfoType.
            ServiceInfoType serviceInfo = new ServiceInfoType(Contract.Identifier, null);
            if ((partners != null))
            {
                serviceInfo.PartnerList = new List<PartnerType>(partners);
            }
            Create create = new Create(serviceInfo, resultPort);
            constructorServicePort.Post(create);
            return resultPort;
        }
    }
    
    public class CombinedOperationsPort : Microsoft.Dss.Core.DssCombinedOperationsPort
    {
        
        public Microsoft.Robotics.Services.WebCam.Proxy.WebCamOperations WebCamOperations;
        
        public CombinedOperationsPort()
        {
            this.WebCamOperations = new Microsoft.Robotics.Services.WebCam.Proxy.WebCamOperations();
            Microsoft.Dss.Core.DssOperationsPortMetadata[] operationsPorts = new Microsoft.Dss.Core.DssOperationsPortMetadata[1];
            // Registers the webcam port under this contract's identifier with the name
            // "WebCamOperations". Initialize runs only after the array is filled, so the combined
            // port learns its member port.
            operationsPorts[0] = new Microsoft.Dss.Core.DssOperationsPortMetadata(this.WebCamOperations, Contract.Identifier, "WebCamOperations", "");
            this.Initialize(operationsPorts);
        }
    }
}
