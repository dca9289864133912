// Stand-in for the runtime's host program: creates, in one node, the services whose contracts the
// manifest files given as arguments list (<Manifest><Contract>identifier</Contract>...</Manifest>),
// then runs until stopped.
using System;
using System.Linq;
using System.Threading;
using System.Xml.Linq;
using Microsoft.Dss.Hosting;
using Microsoft.Dss.ServiceModel.Dssp;
using W3C.Soap;

DssNode node = new DssNode();
foreach (string manifest in args)
{
    foreach (string contract in XDocument.Load(manifest).Descendants("Contract").Select(c => c.Value.Trim()))
    {
        if (node.CreateService(new ServiceInfoType(contract, null)) is Fault fault)
        {
            Console.Error.WriteLine("Could not create " + contract + ": " + fault.Reason);
            return 1;
        }
    }
}
Thread.Sleep(Timeout.Infinite);
return 0;
