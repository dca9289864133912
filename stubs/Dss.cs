// Stand-in for the runtime's service protocol (Microsoft.Dss.*, W3C.Soap): the attributes, messages,
// response ports, faults and transforms registry that the services and proxies use.
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using Microsoft.Ccr.Core;
using Microsoft.Dss.Core.Transforms;
using Microsoft.Dss.ServiceModel.Dssp;
using W3C.Soap;

namespace Microsoft.Dss.Core.Attributes
{
    public class DataContractAttribute : Attribute
    {
        public string Namespace { get; set; }
    }

    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
    public class ContractAttribute : Attribute
    {
        public readonly string Identifier;
        public ContractAttribute(string identifier) { Identifier = identifier; }
    }

    public class PartnerAttribute : Attribute
    {
        public readonly string Name;
        public string Contract { get; set; }
        public PartnerCreationPolicy CreationPolicy { get; set; }
        public PartnerAttribute(string name) { Name = name; }
    }

    public class ServicePortAttribute : Attribute
    {
        /// <summary>
        /// The path is dropped in this stub; the DSS runtime uses it as the address path of the
        /// service's port.
        /// </summary>
        public ServicePortAttribute(string path) { }
        public bool AllowMultipleInstances { get; set; }
    }

    public enum ServiceHandlerBehavior { Concurrent, Exclusive, Teardown }

    public class ServiceHandlerAttribute : Attribute
    {
        public readonly ServiceHandlerBehavior Behavior;
        public ServiceHandlerAttribute(ServiceHandlerBehavior behavior) { Behavior = behavior; }
    }
}

namespace Microsoft.Dss.Core
{
    public interface IDssSerializable
    {
        void CopyTo(IDssSerializable target);
        void Serialize(BinaryWriter writer);
        object Deserialize(BinaryReader reader);
    }

    public class DssOperationsPortMetadata
    {
        public readonly IPort Port;
        public readonly string Namespace;
        public readonly string Name;

        public DssOperationsPortMetadata(IPort port, string ns, string name, string path)
        {
            Port = port;
            Namespace = ns;
            Name = name;
        }
    }

    /// <summary>A port made of the operations ports of several contracts.</summary>
    public class DssCombinedOperationsPort
    {
        public DssOperationsPortMetadata[] OperationsPorts { get; private set; }

        protected void Initialize(DssOperationsPortMetadata[] operationsPorts)
        {
            OperationsPorts = operationsPorts;
        }
    }

    public enum LogGroups { Console }
}

namespace Microsoft.Dss.Core.Transforms
{
    public delegate object Transform(object transformFrom);

    /// <summary>Registry of the transforms between service states and their proxies' states, by source type.</summary>
    public class TransformBase
    {
        static readonly Dictionary<Type, Transform> _transforms = new Dictionary<Type, Transform>();

        protected static void AddProxyTransform(Type from, Transform transform) { Add(from, transform); }
        protected static void AddSourceTransform(Type from, Transform transform) { Add(from, transform); }

        static void Add(Type from, Transform transform)
        {
            lock (_transforms)
                _transforms[from] = transform;
        }

        public static Transform GetTransform(Type from)
        {
            lock (_transforms)
                return _transforms.TryGetValue(from, out Transform transform) ? transform : null;
        }
    }
}

namespace Microsoft.Dss.Core.DsspHttp
{
    public class HttpResponseType
    {
        public readonly HttpStatusCode Status;
        public readonly object Body;
        public HttpResponseType(HttpStatusCode status, object body) { Status = status; Body = body; }
    }

    public class HttpGet : DsspOperation<object, PortSet<HttpResponseType, Fault>> { }
}

namespace Microsoft.Dss.ServiceModel.Dssp
{
    public enum PartnerCreationPolicy { UseExisting, UseExistingOrCreate, CreateAlways }

    public class PartnerType
    {
        public string Name;
        public string Service;
    }

    public class ServiceInfoType
    {
        public readonly string Contract;
        public readonly string Service;
        public List<PartnerType> PartnerList = new List<PartnerType>();
        public ServiceInfoType(string contract, string service) { Contract = contract; Service = service; }
    }

    public class DsspResponsePort<T> : PortSet<T, Fault> { }

    public class DsspOperation<TBody, TResponse> where TResponse : new()
    {
        public TBody Body;
        public TResponse ResponsePort = new TResponse();

        public DsspOperation() { }
        public DsspOperation(TBody body) { Body = body; }
        public DsspOperation(TBody body, TResponse responsePort) { Body = body; ResponsePort = responsePort; }
    }

    public class Get<TBody, TResponse> : DsspOperation<TBody, TResponse> where TResponse : new()
    {
        public Get() { }
        public Get(TBody body) : base(body) { }
        public Get(TBody body, TResponse responsePort) : base(body, responsePort) { }
    }

    public class GetRequestType { }
    public class LookupRequestType { }
    public class DropRequestType { }
    public class DefaultDropResponseType { }
    public class DefaultReplaceResponseType { }
    public class DefaultUpdateResponseType { }

    public class LookupResponse
    {
        public ServiceInfoType Service;
    }

    public class CreateResponse
    {
        public readonly Microsoft.Dss.ServiceModel.DsspServiceBase.DsspServiceBase Service;
        public CreateResponse(Microsoft.Dss.ServiceModel.DsspServiceBase.DsspServiceBase service) { Service = service; }
    }

    public class DsspDefaultLookup : DsspOperation<LookupRequestType, PortSet<LookupResponse, Fault>>
    {
        public DsspDefaultLookup() { }
        public DsspDefaultLookup(LookupRequestType body) : base(body) { }
    }

    public class DsspDefaultDrop : DsspOperation<DropRequestType, PortSet<DefaultDropResponseType, Fault>>
    {
        public DsspDefaultDrop() { }
        public DsspDefaultDrop(DropRequestType body) : base(body) { }
    }

    /// <summary>What the host hands a new service: its service info and the node that creates it.</summary>
    public class DsspServiceCreationPort
    {
        public readonly ServiceInfoType ServiceInfo;
        public readonly Microsoft.Dss.Hosting.DssNode Node;
        public DsspServiceCreationPort(ServiceInfoType serviceInfo, Microsoft.Dss.Hosting.DssNode node) { ServiceInfo = serviceInfo; Node = node; }
    }
}

namespace Microsoft.Dss.Services.Constructor
{
    public class ConstructorPort : Port<Create>
    {
        /// <summary>Posts a Create of the contract with these partners; the answer arrives on the port returned.</summary>
        internal DsspResponsePort<CreateResponse> Create(string contract, PartnerType[] partners)
        {
            DsspResponsePort<CreateResponse> response = new DsspResponsePort<CreateResponse>();
            ServiceInfoType info = new ServiceInfoType(contract, null);
            info.PartnerList.AddRange(partners);
            Post(new Create(info, response));
            return response;
        }
    }

    public class Create : DsspOperation<ServiceInfoType, DsspResponsePort<CreateResponse>>
    {
        public Create(ServiceInfoType body, DsspResponsePort<CreateResponse> responsePort) : base(body, responsePort) { }
    }
}

namespace Microsoft.Dss.Services.SubscriptionManager
{
    public static class Contract
    {
        public const string Identifier = "http://schemas.microsoft.com/xw/2005/01/subscriptionmanager.html";
    }

    public class SubscriptionManagerPort : PortSet<DsspDefaultLookup, DsspDefaultDrop> { }
}

namespace W3C.Soap
{
    public class Fault
    {
        public string Reason;

        public static Fault FromException(Exception e)
        {
            // This stub keeps only the exception message, as the Reason; the runtime's
            // FromException also fills in a fault code.
            return new Fault { Reason = e.Message };
        }
    }
}

// Namespaces that the generated proxies import and do not use.
namespace W3C.Schemas { static class Unused { } }
namespace Microsoft.Dss.Serializer { static class Unused { } }
namespace Microsoft.Dss.Core.DsspHttpUtilities { static class Unused { } }
