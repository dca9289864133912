/*
 * Declares a state type with no data, a contract with the service's identifier and creation
 * helpers, and a combined operations port. A state's clone, copy and binary serialization methods
 * carry nothing. Each creation helper builds a service-info record from the identifier and the
 * partners, posts a Create message to a constructor port and returns the port where the reply will
 * arrive. The combined port registers one webcam operations port under the contract's namespace
 * when it is constructed.
 */
using Microsoft.Dss.Services.Constructor;
using Microsoft.Dss.ServiceModel.Dssp;
using Microsoft.Dss.Core.Attributes;
using System.Collections.Generic;
using Microsoft.Ccr.Core;
using System;
using System.ComponentModel;
using Microsoft.Dss.Core;
using System.Xml.Schema;
using System.Xml.Serialization;
using System.Xml.XPath;
using System.IO;
using W3C.Soap;

namespace NormeNo.RenmeLin
{
    /// <summary>
    /// RenmeLin State
    /// </summary>
    [DataContract(Namespace = "http://www.normeno.com/2008/12/renmelin.html")]
    [XmlRoot(Namespace = "http://www.normeno.com/2008/12/renmelin.html", ElementName = "RenmeLinState")]
    public class RenmeLinState: IDssSerializable, ICloneable
    {
        
        public RenmeLinState()
        {
        }
        
        public virtual void CopyTo(IDssSerializable target)
        {
            // The cast throws InvalidCastException if the target is some other IDssSerializable
            // type, while a null target passes it. Nothing is copied because the state has no
            // fields.
            RenmeLinState casted_target = ((RenmeLinState)(target));
        }
        
        public virtual object Clone()
        {
            RenmeLinState target = new RenmeLinState();
            // Clone depends on CopyTo, so any state field added later must also be copied there or
            // clones will lose it.
            this.CopyTo(target);
            return target;
        }
        
        /// <summary>
        /// Writes no bytes, and Deserialize must read exactly what is written here, in the same
        /// order, for a binary round trip to match.
        /// </summary>
        public virtual void Serialize(System.IO.BinaryWriter writer)
        {
        }
        
        public virtual object Deserialize(System.IO.BinaryReader reader)
        {
            // Returns this same instance rather than a new one, and reads nothing from the reader.
            return this;
        }
    }
    
    /// <summary>
    /// RenmeLin Service Contract
    /// </summary>
    [DisplayName("RenmeLin")]
    [Description("The RenmeLin Service")]
    [XmlType(IncludeInSchema=false)]
    public class Contract
    {
        
        /// <summary>
        /// DSS Contract Identifier for RenmeLin
        /// </summary>
        public const string Identifier = "http://www.normeno.com/2008/12/renmelin.html";
        
        /// <summary>
        /// Factory to produce a port that links to a new service created using the given partners
        /// </summary>
        /// <param name="constructorServicePort">
        /// The existing construction service, as returned by DssEnvironment.ServiceForwarder
        /// to which the create request will be issued
        /// </param>
        /// <param name="service">the contact identifier (typically a URI) of the service to be created</param>
        /// <param name="partners">the partner list of services to be used by the new service.</param>
        /// <returns>a typed port that allows a response to the request to be handled</returns>
        public static DsspResponsePort<CreateResponse> CreateService(ConstructorPort constructorServicePort, System.String service, params PartnerType[] partners)
        {
            // The response port is created before the post so the caller can attach receivers to
            // it.
            DsspResponsePort<CreateResponse> response = new DsspResponsePort<CreateResponse>();
            Microsoft.Dss.ServiceModel.Dssp.ServiceInfoType createServiceInfo = new Microsoft.Dss.ServiceModel.Dssp.ServiceInfoType(Identifier, service);
            // Passing null explicitly leaves PartnerList unset. Calling with no partners gives an
            // empty array, which becomes an empty list.
            if (partners != null)
            {
                createServiceInfo.PartnerList =  new List<PartnerType>(partners);
            }
            Microsoft.Dss.Services.Constructor.Create createPostMessage = new Microsoft.Dss.Services.Constructor.Create(createServiceInfo, response);
            // Post returns at once, and the CreateResponse or fault arrives later on the returned
            // port.
            constructorServicePort.Post(createPostMessage);
            return response;
        }
        
        /// <summary>
        /// Factory to produce a port that links to a new service created using the given partners
        /// </summary>
        /// <param name="constructorServicePort">
        /// The existing construction service, as returned by DssEnvironment.ServiceForwarder
        /// to which the create request will be issued
        /// </param>
        /// <param name="partners">the partner list of services to be used by the new service.</param>
        /// <returns>a typed port that allows a response to the request to be handled</returns>
        public static DsspResponsePort<CreateResponse> CreateService(ConstructorPort constructorServicePort, params PartnerType[] partners)
        {
            DsspResponsePort<CreateResponse> response = new DsspResponsePort<CreateResponse>();
            // Unlike the overload above, no contact identifier is given for the new service.
            Microsoft.Dss.ServiceModel.Dssp.ServiceInfoType createServiceInfo = new Microsoft.Dss.ServiceModel.Dssp.ServiceInfoType(Identifier, null);
            if (partners != null)
            {
                createServiceInfo.PartnerList =  new List<PartnerType>(partners);
            }
            Microsoft.Dss.Services.Constructor.Create createPostMessage = new Microsoft.Dss.Services.Constructor.Create(createServiceInfo, response);
            constructorServicePort.Post(createPostMessage);
            return response;
        }
    }
    
    public class CombinedOperationsPort : Microsoft.Dss.Core.DssCombinedOperationsPort
    {
        /// <summary>
        /// The field initializer runs before the constructor body, so this port already exists when
        /// it is registered below.
        /// </summary>
        public Microsoft.Robotics.Services.WebCam.Proxy.WebCamOperations WebCamOperations = new Microsoft.Robotics.Services.WebCam.Proxy.WebCamOperations();
        public CombinedOperationsPort()
        {
			DssOperationsPortMetadata[] combineOperations = new DssOperationsPortMetadata[] {
				new DssOperationsPortMetadata(this.WebCamOperations, Contract.Identifier, "WebCamOperations", "")
			};
			// Binds the port to the contract namespace under the name WebCamOperations.
			this.Initialize(combineOperations);
        }
    }
}
