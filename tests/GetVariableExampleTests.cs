/*
 * Runs the GetVariableExample service in a node alongside a vision interface bound to the program
 * at localhost:6060, then sends frames of a white block on black. It watches the console text
 * gathered by Host.Printed for the centre of gravity the service prints, for the message it logs
 * when a query fails, and for its answers to Get, Lookup and Drop.
 */
using System.Drawing;
using System.Linq;
using Microsoft.Dss.Hosting;
using Microsoft.Dss.ServiceModel.Dssp;
using NormeNo.GetVariableExample;
using NormeNo.Proxy;
using Xunit;

public class GetVariableExampleTests
{
    [Fact]
    public void PrintsTheCentreOfGravityOfEachFrameTheVisionProgramProcesses()
    {
        DssNode node = new DssNode();
        GetVariableExampleOperations service = (GetVariableExampleOperations)Host.Create(node, Contract.Identifier).MainPort;
        InterfaceOperations camera = Host.Vision(node, 6060);

        // the block covers x 2..4 and y 6..8 of a 10x10 frame
        Host.WaitFor(() => Host.Printed.Contains("COG: 3,7"), () => camera.SetFrame(Host.Frame(10, 10, new Rectangle(2, 6, 3, 3))));
        // The block covers x 12..16 and y 0..2 of a 20x4 frame, so the mean column is 14 and the
        // mean row is 1. WaitFor sends a frame again on each try until the line appears.
        Host.WaitFor(() => Host.Printed.Contains("COG: 14,1"), () => camera.SetFrame(Host.Frame(20, 4, new Rectangle(12, 0, 5, 3))));

        Host.Answer(service.DsspDefaultDrop());
    }

    [Fact]
    public void LogsAFailedQueryAndGoesOn()
    {
        DssNode node = new DssNode();
        GetVariableExampleOperations service = (GetVariableExampleOperations)Host.Create(node, Contract.Identifier).MainPort;
        // This is the only InterfaceService in the node at this point. It is looked up before
        // Host.Vision adds a second one, which would make Single throw.
        InterfaceService realm = node.Services.OfType<InterfaceService>().Single();
        InterfaceOperations camera = Host.Vision(node, 6060);
        // The single white pixel at (1,1) of a 3x3 frame gives a centre of 1,1.
        Host.WaitFor(() => Host.Printed.Contains("COG: 1,1"), () => camera.SetFrame(Host.Frame(3, 3, new Rectangle(1, 1, 1, 1))));

        // the realm goes away while the vision program still reports frames to the service
        DsspDefaultDrop drop = new DsspDefaultDrop();
        realm.MainPort.Post(drop);
        Host.Answer(drop.ResponsePort);
        // Frames keep arriving after the drop, and the test expects the fault reason of the failed
        // query to be printed.
        Host.WaitFor(() => Host.Printed.Contains("Could not query webcam frame: The service has been dropped"),
            () => camera.SetFrame(Host.Frame(3, 3, new Rectangle(1, 1, 1, 1))));

        // The service still answers Get after the failed query, which shows it carried on.
        Assert.IsType<GetVariableExampleState>(Host.Answer(service.Get()));
        Host.Answer(service.DsspDefaultDrop());
    }

    [Fact]
    public void AnswersGetLookupAndDrop()
    {
        DssNode node = new DssNode();
        GetVariableExampleOperations service = (GetVariableExampleOperations)Host.Create(node, Contract.Identifier).MainPort;

        Assert.IsType<GetVariableExampleState>(Host.Answer(service.Get()));
        LookupResponse lookup = Assert.IsType<LookupResponse>(Host.Answer(service.DsspDefaultLookup()));
        Assert.Equal(Contract.Identifier, lookup.Service.Contract);
        Assert.IsType<DefaultDropResponseType>(Host.Answer(service.DsspDefaultDrop()));
        // Once the service has been dropped, Get is answered with a Fault.
        Assert.IsType<W3C.Soap.Fault>(Host.Answer(service.Get()));
    }
}
