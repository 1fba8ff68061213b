// Plays the host's part: creates the plug-in for a site, joins it to the w3svc stand-in and runs one job.
using System;
using System.Linq;
using System.Runtime.Remoting;
using System.Runtime.Remoting.Channels;
using System.Runtime.Remoting.Channels.Tcp;
using System.Threading;
using Minonex.Services.Coldfusion;
using Minonex.Services.Coldfusion.Backend;
using Minonex.WVH;
using Minonex.WVH.ServiceBackendPlugin;
using Minonex.WVH.ServicePlugin;

/// <summary>
/// Every exit goes through a return code: 0 when the job ran, 1 when it threw, and 2 for bad usage.
/// </summary>
static class Program {
	static int Main(string[] args)
	{
		// With no arguments, job is null and falls through to Usage below.
		string job = args.FirstOrDefault();
		if (job == "serve")
		{
			// Hosts the backend on port 19638 under the URI Coldfusion, the same address the tests
			// use; the infinite sleep means this job never returns.
			ChannelServices.RegisterChannel(new TcpChannel(19638), false);
			RemotingConfiguration.RegisterWellKnownServiceType(typeof(ColdfusionBackendServer), "Coldfusion", WellKnownObjectMode.Singleton);
			Console.WriteLine("serving tcp://*:19638/Coldfusion");
			Thread.Sleep(Timeout.Infinite);
		}
		if (job == "server")
		{
			// Runs the service-level component once and needs no site arguments.
			new ColdfusionServiceComponent(new ServiceComponentData(), null);
			ColdfusionServiceComponentInstance instance = new ColdfusionServiceComponentInstance(new ServiceComponentInstanceData());
			instance.Start();
			instance.Stop();
			return 0;
		}
		if (args.Length < 3)
			return Usage();
		try
		{
			// A non-numeric INDEX throws FormatException, which the catch below turns into a
			// printed message and exit code 1.
			W3svc w3svc = new W3svc { SiteIndex = int.Parse(args[2]), SubDomains = args.ElementAtOrDefault(3) ?? "" };
			ColdfusionVirtualServiceComponent component = new ColdfusionVirtualServiceComponent(
				new VirtualServiceComponentData { SiteName = args[1] }, null, new SiteData { Name = args[1] });
			// Wires the component's w3svc imports before the switch, so every job sees them.
			Host.Join(component, "w3svc", w3svc);
			switch (job)
			{
				case "provision": component.Provision(); break;
				case "destroy": component.Destroy(); break;
				// Here args[3] serves both as SUBDOMAINS above and as the index raised through the
				// event that Join subscribed the component to.
				case "added": w3svc.AddSubDomain(int.Parse(args[3])); break;
				case "start": component.Start(); break;
				case "stop": component.Stop(); break;
				case "refresh": component.Refresh(); break;
				case "update": component.Update(args.Skip(3).ToArray()); break;
				// An unknown job exits 2, after the component was already built and joined.
				default: return Usage();
			}
			return 0;
		}
		catch (Exception e)
		{
			Console.WriteLine(e.Message);
			return 1;
		}
	}

	static int Usage()
	{
		Console.WriteLine("usage: example serve|server|JOB SITE INDEX [SUBDOMAINS|SUBDOMAIN|ITEM...]");
		return 2;
	}
}
