/*
 * Declares the message contract for the service: its identifier, an empty serializable state, the
 * main port set and the Get operation. Each helper on the port set wraps a request body in an
 * operation message, posts it to the port set itself and returns that message's response port,
 * where either the typed reply or a Fault arrives. The service's Start method listens on this port
 * set, and its exclusive Get handler answers Get messages by posting the current state.
 */
using Microsoft.Ccr.Core;
using Microsoft.Dss.Core.Attributes;
using Microsoft.Dss.ServiceModel.Dssp;
using W3C.Soap;

namespace NormeNo.GetVariableExample
{
    /// <summary>
    /// GetVariableExample Contract class
    /// </summary>
    public sealed class Contract
    {
        /// <summary>
        /// The Dss Service contract
        /// </summary>
        public const string Identifier = "http://www.normeno.com/2008/12/getvariableexample.html";
    }

    /// <summary>
    /// GetVariableExample state
    /// </summary>
    [DataContract]
    public class GetVariableExampleState
    {
    }

    /// <summary>
    /// GetVariableExample main operations port
    /// </summary>
    public class GetVariableExampleOperations : PortSet<DsspDefaultLookup, DsspDefaultDrop, Get>
    {
        /// <summary>
        /// Uses a freshly built default lookup body, so callers need not supply one.
        /// </summary>
        public virtual PortSet<LookupResponse, Fault> DsspDefaultLookup()
        {
            LookupRequestType body = new LookupRequestType();
            DsspDefaultLookup op = new DsspDefaultLookup(body);
            Post(op);
            return op.ResponsePort;
        }

        public virtual PortSet<LookupResponse, Fault> DsspDefaultLookup(LookupRequestType body)
        {
            DsspDefaultLookup op = new DsspDefaultLookup();
            // A null body is replaced with a default one, so the posted message always carries a
            // body.
            op.Body = body ?? new LookupRequestType();
            Post(op);
            return op.ResponsePort;
        }

        public virtual PortSet<DefaultDropResponseType, Fault> DsspDefaultDrop()
        {
            DropRequestType body = new DropRequestType();
            DsspDefaultDrop op = new DsspDefaultDrop(body);
            Post(op);
            return op.ResponsePort;
        }

        public virtual PortSet<DefaultDropResponseType, Fault> DsspDefaultDrop(DropRequestType body)
        {
            DsspDefaultDrop op = new DsspDefaultDrop();
            op.Body = body ?? new DropRequestType();
            Post(op);
            return op.ResponsePort;
        }

        /// <summary>
        /// The reply is the service's own state object, posted by its exclusive Get handler.
        /// </summary>
        public virtual PortSet<GetVariableExampleState, Fault> Get()
        {
            GetRequestType body = new GetRequestType();
            Get op = new Get(body);
            Post(op);
            return op.ResponsePort;
        }

        public virtual PortSet<GetVariableExampleState, Fault> Get(GetRequestType body)
        {
            Get op = new Get();
            op.Body = body ?? new GetRequestType();
            Post(op);
            return op.ResponsePort;
        }
    }

    /// <summary>
    /// GetVariableExample get operation
    /// </summary>
    public class Get : Get<GetRequestType, PortSet<GetVariableExampleState, Fault>>
    {
        public Get()
        {
        }

        public Get(GetRequestType body)
            : base(body)
        {
        }

        /// <summary>
        /// The reply is posted to the response port passed in here.
        /// </summary>
        public Get(GetRequestType body, PortSet<GetVariableExampleState, Fault> responsePort)
            : base(body, responsePort)
        {
        }
    }
}
