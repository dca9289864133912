/*
 * Starts the multiple instance simulation service and finds the two Tribot robots it inserts into
 * the global simulation engine. The tests then bind vision interfaces at ports 6060 and 6061 and
 * load programs that either compute the centre of gravity or set LEFT_MOTOR and RIGHT_MOTOR. They
 * check the world that gets inserted, that camera frames reach both programs, that each robot's
 * torques follow only its own program, that deleting an entity stops frames, and how the service
 * answers HTTP GET, Replace and Drop.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Threading;
using Microsoft.Dss.Core.DsspHttp;
using Microsoft.Dss.Hosting;
using Microsoft.Dss.ServiceModel.Dssp;
using Microsoft.Robotics.Services.WebCam;
using Microsoft.Robotics.Simulation.Engine;
using NormeNo.Proxy;
using W3C.Soap;
using Xunit;

public class MultipleInstanceSimulationTests
{
    const string Identifier = "http://www.normeno.com/2009/03/multipleinstancesimulation.html";

    readonly DssNode _node = new DssNode();
    WebCamOperations _service;
    LegoNXTTribot _robot1, _robot2;

    /// <summary>Starts the service and finds the robots it inserts.</summary>
    void Start()
    {
        // The engine is global and keeps entities from earlier tests, so only entities added after
        // this count are searched, and Single fails unless exactly one robot has each name.
        int mark = SimulationEngine.GlobalInstancePort.Entities.Length;
        _service = (WebCamOperations)Host.Create(_node, Identifier).MainPort;
        LegoNXTTribot[] robots = SimulationEngine.GlobalInstancePort.Entities.Skip(mark).OfType<LegoNXTTribot>().ToArray();
        _robot1 = robots.Single(r => r.State.Name == "LegoNXTMotorBase_1");
        _robot2 = robots.Single(r => r.State.Name == "LegoNXTMotorBase_2");
    }

    void Drop()
    {
        DsspDefaultDrop drop = new DsspDefaultDrop();
        _service.Post(drop);
        Assert.IsType<DefaultDropResponseType>(Host.Answer(drop.ResponsePort));
    }

    /// <summary>
    /// Program(192, 64) yields two Set_Variable modules that set LEFT_MOTOR to 192 and RIGHT_MOTOR
    /// to 64.
    /// </summary>
    static string Program(int left, int right)
    {
        return "<Set_Variable><Name>LEFT_MOTOR</Name><Value>" + left + "</Value></Set_Variable>"
            + "<Set_Variable><Name>RIGHT_MOTOR</Name><Value>" + right + "</Value></Set_Variable>";
    }

    static void Load(InterfaceOperations vision, string program)
    {
        Host.Answer(vision.ExecuteProgram(new ExecuteProgramRequest { Source = program }));
    }

    static bool Torque(LegoNXTTribot robot, float left, float right)
    {
        return robot.LeftTorque == left && robot.RightTorque == right;
    }

    [Fact]
    public void StartsAndPopulatesTheWorld()
    {
        // Only the output printed after this mark is searched, so text from earlier tests cannot
        // satisfy the checks.
        int printed = Host.Printed.Length;
        Start();

        string world = Host.Printed.Substring(printed);
        foreach (string inserted in new[] { "SkyEntity Sky", "LightSourceEntity Sun", "HeightFieldEntity Ground",
            "SimplifiedConvexMeshEnvironmentEntity Convex mesh:street_cone.obj:", "LegoNXTTribot LegoNXTMotorBase_1", "LegoNXTTribot LegoNXTMotorBase_2" })
            Assert.Contains("Inserted " + inserted, world);
        Assert.Equal("robocam1", Assert.IsType<CameraEntity>(Assert.Single(_robot1.Children)).State.Name);
        Assert.Equal("robocam2", Assert.IsType<CameraEntity>(Assert.Single(_robot2.Children)).State.Name);
        Assert.NotNull(SimulationEngine.GlobalInstancePort.View);
        Drop();
    }

    [Fact]
    public void SendsEachCameraFrameToItsVisionProgram()
    {
        Start();
        foreach (int port in new[] { 6060, 6061 })
        {
            InterfaceOperations vision = Host.Vision(_node, port);
            Load(vision, "<Center_of_Gravity></Center_of_Gravity>");
            QueryVariablesRequest query = new QueryVariablesRequest { _names = new List<string> { "COG_X", "COG_Y" } };
            // the whole grey 320x240 frame is non-black: its centre is (160, 120)
            Host.WaitFor(() => ((QueryVariablesResponse)Host.Answer(vision.QueryVariables(query)))._values.SequenceEqual(new[] { "160", "120" }));
        }
        Drop();
    }

    [Fact]
    public void DrivesEachRobotFromItsOwnProgram()
    {
        Start();
        InterfaceOperations vision1 = Host.Vision(_node, 6060), vision2 = Host.Vision(_node, 6061);
        // An empty program has no modules, so it sets no variables for the second robot.
        Load(vision2, "");
        Load(vision1, Program(192, 64));
        // The expected torques fit (value - 128) / 128: 192 gives 0.5, 64 gives -0.5, 0 gives -1
        // and 255 gives 127/128.
        Host.WaitFor(() => Torque(_robot1, 0.5f, -0.5f));
        Thread.Sleep(500);
        // The sleep leaves time for frames to arrive. The second robot must still hold its
        // starting torques of 0.15 and 0.
        Assert.True(Torque(_robot2, 0.15f, 0), "unset variables keep the torque");

        Load(vision2, Program(0, 255));
        Host.WaitFor(() => Torque(_robot2, -1, 127 / 128f));
        // Loading the second program must leave the first robot's torques unchanged.
        Assert.True(Torque(_robot1, 0.5f, -0.5f));
        Drop();
    }

    [Fact]
    public void StopsFramesWhenAnEntityIsDeleted()
    {
        Start();
        InterfaceOperations vision = Host.Vision(_node, 6060);
        Load(vision, Program(192, 64));
        Host.WaitFor(() => Torque(_robot1, 0.5f, -0.5f));

        SimulationEngine.GlobalInstancePort.Delete(_robot2);
        Thread.Sleep(300);
        // Program(0, 0) would drive both torques to -1, so if they stay at 0.5 and -0.5, no frame
        // reached the program at 6060 after the second robot was deleted.
        Load(vision, Program(0, 0));
        Thread.Sleep(600);
        Assert.True(Torque(_robot1, 0.5f, -0.5f), "no frame after the delete");
        Drop();
    }

    [Fact]
    public void AnswersHttpGetReplaceAndDrop()
    {
        Start();
        HttpGet get = new HttpGet();
        _service.Post(get);
        // GET must answer 200 OK with a WebCamState as its body.
        HttpResponseType response = Assert.IsType<HttpResponseType>(Host.Answer(get.ResponsePort));
        Assert.Equal(HttpStatusCode.OK, response.Status);
        Assert.IsType<WebCamState>(response.Body);

        Replace replace = new Replace();
        _service.Post(replace);
        Assert.IsType<DefaultReplaceResponseType>(Host.Answer(replace.ResponsePort));

        Drop();
        get = new HttpGet();
        _service.Post(get);
        // After the drop, the same GET is answered with a Fault.
        Assert.IsType<Fault>(Host.Answer(get.ResponsePort));
    }
}
