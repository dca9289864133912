using System;
using System.Collections.Concurrent;
using System.Diagnostics;
using System.Drawing;
using System.IO;
using System.Threading;
using Microsoft.Ccr.Core;
using Microsoft.Dss.Hosting;
using Microsoft.Dss.ServiceModel.Dssp;
using Microsoft.Dss.ServiceModel.DsspServiceBase;
using NormeNo.Proxy;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>Joins services in a node as DssHost does, and watches what they answer and print.</summary>
static class Host
{
    static readonly StringWriter Output = new StringWriter();

    static Host()
    {
        Console.SetOut(TextWriter.Synchronized(Output));
    }

    /// <summary>Everything printed so far.</summary>
    public static string Printed
    {
        get { lock (Output) return Output.ToString(); }
    }

    public static DsspServiceBase Create(DssNode node, string contract)
    {
        return Assert.IsType<CreateResponse>(node.CreateService(new ServiceInfoType(contract, null))).Service;
    }

    /// <summary>The first answer posted to a response port.</summary>
    public static object Answer(PortSet responsePort)
    {
        BlockingCollection<object> answers = new BlockingCollection<object>();
        foreach (IPort port in responsePort.Ports)
            port.Bind(answers.Add);
        Assert.True(answers.TryTake(out object answer, 5000), "no answer");
        return answer;
    }

    /// <summary>Waits until the condition holds, doing step (if any) between tries.</summary>
    public static void WaitFor(Func<bool> condition, Action step = null)
    {
        Stopwatch watch = Stopwatch.StartNew();
        while (!condition())
        {
            Assert.True(watch.ElapsedMilliseconds < 10000, "timed out");
            step?.Invoke();
            Thread.Sleep(50);
        }
    }

    /// <summary>A vision interface service of the node bound, as a caller binds it, to the program at localhost:port.</summary>
    public static InterfaceOperations Vision(DssNode node, int port)
    {
        InterfaceOperations vision = (InterfaceOperations)Create(node, "http://www.normeno.com/2008/12/interface.html").MainPort;
        Assert.IsType<DefaultUpdateResponseType>(Answer(vision.SetCapture(new SetCaptureRequest { Hostname = "localhost", Port = port, captureVariable = true })));
        return vision;
    }

    /// <summary>A black frame of 3 bytes a pixel with a white block of the given corner and size.</summary>
    public static SetFrameRequest Frame(int width, int height, Rectangle block)
    {
        byte[] pixels = new byte[width * height * 3];
        for (int y = block.Top; y < block.Bottom; y++)
            for (int x = block.Left; x < block.Right; x++)
                for (int c = 0; c < 3; c++)
                    pixels[(y * width + x) * 3 + c] = 255;
        return new SetFrameRequest { pixels = pixels, Size = new Size(width, height) };
    }
}
