/*
 * Checks the ColdFusion plug-in against the stubbed metabase, w3svc and framework through the
 * sites file, DefaultDoc values and the log. Each test gets fresh temporary files through
 * COLDFUSION_SITES and IIS_METABASE, runs with appliance mode on and has its console output
 * captured. Site writes metabase rows and joins a component to a new W3svc, which m_W3svc then
 * holds.
 */
using System;
using System.DirectoryServices;
using System.IO;
using System.Runtime.Remoting;
using System.Runtime.Remoting.Channels;
using System.Runtime.Remoting.Channels.Tcp;
using Minonex.Lib.Backend;
using Minonex.Services.Coldfusion;
using Minonex.Services.Coldfusion.Backend;
using Minonex.WVH;
using Minonex.WVH.ServiceBackendPlugin;
using Minonex.WVH.ServicePlugin;
using Xunit;

// One class, so that no two tests share the console, the settings or APPLIANCE_MODE at once.
public class PluginTests {
	/// <summary>
	/// This is a new, empty temp file for each test, because xUnit builds a fresh instance every
	/// time, so the site list starts empty.
	/// </summary>
	private readonly string m_Sites = Path.GetTempFileName();
	private readonly StringWriter m_Log = new StringWriter();
	private W3svc m_W3svc;

	public PluginTests()
	{
		Environment.SetEnvironmentVariable("COLDFUSION_SITES", m_Sites);
		Environment.SetEnvironmentVariable("IIS_METABASE", Path.GetTempFileName());
		// The field is static, so it is reset here; the TCP test turns it off.
		Constants.APPLIANCE_MODE = true;
		Console.SetOut(m_Log);
	}

	// Site 1 is a.test; each subdomain N is N.a.test, with the DefaultDoc given (null for none).
	private ColdfusionVirtualServiceComponent Site(string subDomains, params string[] defaultDocs)
	{
		// For Site("2,3", "index.htm", "index.htm", "a.htm") this appends ServerComment a.test,
		// 2.a.test and 3.a.test for sites 1 to 3, each with its DefaultDoc. A null doc writes an
		// empty line, which the stub drops because it lacks three fields.
		for (int i = 0; i < defaultDocs.Length; i++)
			File.AppendAllLines(Environment.GetEnvironmentVariable("IIS_METABASE"), new[] {
				"IIS://localhost/w3svc/" + (i + 1) + " ServerComment " + (i == 0 ? "" : i + 1 + ".") + "a.test",
				defaultDocs[i] == null ? "" : "IIS://localhost/w3svc/" + (i + 1) + "/ROOT DefaultDoc " + defaultDocs[i] });
		m_W3svc = new W3svc { SiteIndex = 1, SubDomains = subDomains };
		ColdfusionVirtualServiceComponent component = new ColdfusionVirtualServiceComponent(
			new VirtualServiceComponentData { SiteName = "a.test" }, null, new SiteData { Name = "a.test" });
		Host.Join(component, "w3svc", m_W3svc);
		return component;
	}

	private static string DefaultDoc(int index)
	{
		return (string)new DirectoryEntry("IIS://localhost/w3svc/" + index + "/ROOT").Properties["DefaultDoc"][0];
	}

	private void AssertProvisioned()
	{
		// The main site comes first, then the subdomains in list order; default.cfm is appended
		// after the docs already there.
		Assert.Equal(new[] { "a.test", "2.a.test", "3.a.test" }, File.ReadAllLines(m_Sites));
		Assert.Equal("index.htm,default.cfm", DefaultDoc(1));
		Assert.Equal("a.htm,default.cfm", DefaultDoc(3));
	}

	[Fact]
	public void ProvisionInstallsSiteAndSubdomains()
	{
		Site("2,3", "index.htm", "index.htm", "a.htm").Provision();
		AssertProvisioned();
	}

	[Fact]
	public void ProvisionReachesBackendServedOverTcp()
	{
		TcpChannel channel = new TcpChannel(19638);
		ChannelServices.RegisterChannel(channel, false);
		// This uses the same port and URI as the serve job. With appliance mode off, Provision
		// goes through Remoting to this backend, which runs in the same process and so writes the
		// same sites file.
		RemotingConfiguration.RegisterWellKnownServiceType(typeof(ColdfusionBackendServer), "Coldfusion", WellKnownObjectMode.Singleton);
		Constants.APPLIANCE_MODE = false;
		try
		{
			Site("2,3", "index.htm", "index.htm", "a.htm").Provision();
			AssertProvisioned();
		}
		finally
		{
			ChannelServices.UnregisterChannel(channel);
		}
	}

	[Fact]
	public void DestroyUndoesProvision()
	{
		ColdfusionVirtualServiceComponent component = Site("2,3", "index.htm", "index.htm", "a.htm");
		component.Provision();
		component.Destroy();
		Assert.Empty(File.ReadAllLines(m_Sites));
		Assert.Equal("index.htm", DefaultDoc(1));
		Assert.Equal("a.htm", DefaultDoc(3));
	}

	[Fact]
	public void AddedSubDomainIsInstalled()
	{
		Site("", "index.htm", "index.htm");
		// Only the added subdomain is installed; the main site is not.
		m_W3svc.AddSubDomain(2);
		Assert.Equal(new[] { "2.a.test" }, File.ReadAllLines(m_Sites));
	}

	[Fact]
	public void ComponentsLogStartStopRefreshAndUpdate()
	{
		ColdfusionVirtualServiceComponent component = Site("");
		component.Start();
		component.Stop();
		component.Refresh();
		component.Update(new[] { "item1" });
		ColdfusionServiceComponentInstance instance = new ColdfusionServiceComponentInstance(new ServiceComponentInstanceData());
		instance.Start();
		instance.Stop();
		// Line ends become | so the whole log compares as one string in call order; Update logs
		// its item on a line of its own.
		Assert.Equal("INFO MSGID_WVH_3510BC9A|INFO MSGID_WVH_DB4C1FF|INFO MSGID_WVH_330BDA4A|INFO MSGID_WVH_15A0B673|INFO item1|"
			+ "INFO MSGID_WVH_1320E4E3|INFO MSGID_WVH_57DD4D8|INFO MSGID_WVH_1CCDBF19|", m_Log.ToString().Replace(Environment.NewLine, "|"));
	}

	[Fact]
	public void ProvisionGoesOnPastBadSubdomainsAndFailsOnTheMainSite()
	{
		// 5 has no IIS site, 3 has no DefaultDoc.
		Site("5,3,2", "index.htm", "index.htm", null).Provision();
		// Site 5 is absent, and 3 is listed even though it has no DefaultDoc; the list order
		// holds.
		Assert.Equal(new[] { "a.test", "3.a.test", "2.a.test" }, File.ReadAllLines(m_Sites));
		Assert.Equal("index.htm,default.cfm", DefaultDoc(2));
		Assert.Contains("ERR MSGID_WVH_25342B99 a.test", m_Log.ToString());
		Assert.Contains("WARN MSGID_WVH_2A872930 a.test", m_Log.ToString());

		ColdfusionVirtualServiceComponent component = Site("x,2");
		// x is not an integer, and the FormatException reaches the caller unwrapped.
		Assert.Throws<FormatException>(() => component.Provision());

		File.Delete(m_Sites);
		// A directory at the sites path makes the file write fail, and Provision reports that as a
		// plain Exception.
		Directory.CreateDirectory(m_Sites);
		Exception e = Assert.Throws<Exception>(() => component.Provision());
		Assert.StartsWith("Colfusion provisioning failed : ", e.Message);
	}

	[Fact]
	public void DestroyCleansSubdomainsWhenMainSiteFails()
	{
		// The main site has no DefaultDoc, so w3svc fails on it.
		Site("2,3,4,5", null, "default.cfm,a.htm", "a.htm, default.cfm ,b.htm", "a.htm,default.cfm", "default.cfm").Destroy();
		Assert.Contains("WARN MSGID_WVH_16AA23BF", m_Log.ToString());
		// Site 3's spaced default.cfm is still removed, and site 5, which held only default.cfm,
		// ends empty.
		Assert.Equal("a.htm", DefaultDoc(2));
		Assert.Equal("a.htm,b.htm", DefaultDoc(3));
		Assert.Equal("a.htm", DefaultDoc(4));
		Assert.Equal("", DefaultDoc(5));
	}
}
