/*
 * Each test builds a new DssNode and waits for replies through Host.Answer, which returns the
 * first message on any port of a response port set within five seconds. The tests check that the
 * simulation service can be created through the service and proxy Contract helpers, and that
 * creating the RenmeLin contract answers a Fault and leaves the node empty. They also check that
 * the state types clone, copy and round-trip through binary serialization, that each combined
 * operations port exposes exactly one webcam port, and that the host registers state transforms in
 * both directions.
 */
using System;
using System.IO;
using System.Linq;
using Microsoft.Dss.Core;
using Microsoft.Dss.Core.Transforms;
using Microsoft.Dss.Hosting;
using Microsoft.Dss.ServiceModel.Dssp;
using Microsoft.Dss.ServiceModel.DsspServiceBase;
using Microsoft.Dss.Services.Constructor;
using Microsoft.Robotics.Services.WebCam.Proxy;
using NormeNo.MultipleInstanceSimulation;
using W3C.Soap;
using Xunit;
using Mis = NormeNo.MultipleInstanceSimulation;
using MisProxy = NormeNo.MultipleInstanceSimulation.Proxy;
using RenmeLin = NormeNo.RenmeLin;
using RenmeLinProxy = NormeNo.RenmeLin.Proxy;

public class ContractsAndTransformsTests
{
    /// <summary>
    /// The same PartnerType instance is expected back in each service's PartnerList through
    /// Assert.Same, so the create path must keep the reference rather than a copy.
    /// </summary>
    static readonly PartnerType Partner = new PartnerType { Name = "camera", Service = "http://localhost/robocam1" };

    [Fact]
    public void CreatesTheSimulationThroughEitherContract()
    {
        DssNode node = new DssNode();
        // There are four create paths: with and without an explicit path, from both the service
        // and the proxy Contract classes, and all of them must yield the same service type and
        // contract identifier.
        Func<ConstructorPort, DsspResponsePort<CreateResponse>>[] creates =
        {
            port => Mis.Contract.CreateService(port, "/simulation", Partner),
            port => Mis.Contract.CreateService(port, Partner),
            port => MisProxy.Contract.CreateService(port, "/simulation", Partner),
            port => MisProxy.Contract.CreateService(port, Partner),
        };
        foreach (var create in creates)
        {
            // IsType fails the test if the create answered a Fault instead of a CreateResponse.
            DsspServiceBase service = Assert.IsType<CreateResponse>(Host.Answer(create(node.ConstructorPort))).Service;
            Assert.IsType<MultipleInstanceSimulationService>(service);
            Assert.Equal(Mis.Contract.Identifier, service.ServiceInfo.Contract);
            Assert.Same(Partner, Assert.Single(service.ServiceInfo.PartnerList));
            // Each service is dropped, and the drop reply is awaited, before the next create path
            // runs.
            DsspDefaultDrop drop = new DsspDefaultDrop();
            service.MainPort.Post(drop);
            Host.Answer(drop.ResponsePort);
        }
    }

    [Fact]
    public void CreateOfAContractNobodyDeclaresAnswersAFault()
    {
        DssNode node = new DssNode();
        // Both the service-side create with a partner and the proxy create with a path must fault,
        // with a reason that names the contract identifier.
        foreach (var response in new[] { RenmeLin.Contract.CreateService(node.ConstructorPort, Partner), RenmeLinProxy.Contract.CreateService(node.ConstructorPort, "/renmelin") })
            Assert.Contains(RenmeLin.Contract.Identifier, Assert.IsType<Fault>(Host.Answer(response)).Reason);
        Assert.Empty(node.Services);
    }

    [Fact]
    public void StatesCloneCopyAndSerialize()
    {
        IDssSerializable[] states = { new RenmeLin.RenmeLinState(), new RenmeLinProxy.RenmeLinState(),
            new Mis.MultipleInstanceSimulationState(), new MisProxy.MultipleInstanceSimulationState(), new NormeNo.GetVariableExample.Proxy.GetVariableExampleState() };
        foreach (IDssSerializable state in states)
        {
            object clone = ((ICloneable)state).Clone();
            Assert.NotSame(state, clone);
            Assert.IsType(state.GetType(), clone);
            state.CopyTo((IDssSerializable)clone);
            // CopyTo into a state of another type must throw; First picks the earliest entry of a
            // different type, so for the RenmeLin service state that is the RenmeLin proxy state.
            Assert.Throws<InvalidCastException>(() => state.CopyTo(states.First(s => s.GetType() != state.GetType())));

            MemoryStream stream = new MemoryStream();
            state.Serialize(new BinaryWriter(stream));
            // The stream is rewound so Deserialize reads the bytes just written.
            stream.Position = 0;
            // Deserialize must return the very object it is called on, not a new one.
            Assert.Same(clone, ((IDssSerializable)clone).Deserialize(new BinaryReader(stream)));
        }
    }

    [Fact]
    public void CombinedOperationsPortsRegisterTheirWebcamPort()
    {
        // Each proxy port is expected to report the service contract identifier, not a separate
        // proxy one.
        var ports = new (DssCombinedOperationsPort Port, WebCamOperations WebCam, string Contract)[]
        {
            Combined(new RenmeLin.CombinedOperationsPort(), p => p.WebCamOperations, RenmeLin.Contract.Identifier),
            Combined(new RenmeLinProxy.CombinedOperationsPort(), p => p.WebCamOperations, RenmeLin.Contract.Identifier),
            Combined(new Mis.CombinedOperationsPort(), p => p.WebCamOperations, Mis.Contract.Identifier),
            Combined(new MisProxy.CombinedOperationsPort(), p => p.WebCamOperations, Mis.Contract.Identifier),
        };
        foreach (var (port, webCam, contract) in ports)
        {
            // Exactly one operations port is registered: the same instance the property returns,
            // named WebCamOperations, in the contract namespace.
            DssOperationsPortMetadata metadata = Assert.Single(port.OperationsPorts);
            Assert.Same(webCam, metadata.Port);
            Assert.Equal(contract, metadata.Namespace);
            Assert.Equal("WebCamOperations", metadata.Name);
        }
    }

    /// <summary>
    /// The generic parameter lets each lambda read the WebCamOperations property of the concrete
    /// port type, while the array holds only the base type.
    /// </summary>
    static (DssCombinedOperationsPort, WebCamOperations, string) Combined<T>(T port, Func<T, WebCamOperations> webCam, string contract) where T : DssCombinedOperationsPort
    {
        return (port, webCam(port), contract);
    }

    [Fact]
    public void TheHostRegistersTransformsBetweenServiceAndProxyStates()
    {
        // The node is created only because creating it registers the transforms; it is not used
        // afterwards.
        new DssNode();
        var pairs = new[]
        {
            (typeof(RenmeLin.RenmeLinState), typeof(RenmeLinProxy.RenmeLinState)),
            (typeof(Mis.MultipleInstanceSimulationState), typeof(MisProxy.MultipleInstanceSimulationState)),
            (typeof(NormeNo.GetVariableExample.GetVariableExampleState), typeof(NormeNo.GetVariableExample.Proxy.GetVariableExampleState)),
        };
        foreach (var (service, proxy) in pairs)
        {
            // GetTransform gives a delegate, and applying it to a default instance of one side
            // must produce the other side's type.
            Assert.IsType(proxy, TransformBase.GetTransform(service)(Activator.CreateInstance(service)));
            Assert.IsType(service, TransformBase.GetTransform(proxy)(Activator.CreateInstance(proxy)));
        }
    }
}
