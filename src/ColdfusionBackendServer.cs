using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace Minonex.Services.Coldfusion {
	/// <summary>
	/// The backend on the web server, served at tcp://server:19638/Coldfusion. It keeps the names of the sites
	/// that ColdFusion serves, one a line, in the file that COLDFUSION_SITES names (coldfusion-sites.txt by default).
	/// </summary>
	public class ColdfusionBackendServer : MarshalByRefObject, ColdfusionRemotingInterface {

		private static string SitesFile
		{
			get { return Environment.GetEnvironmentVariable("COLDFUSION_SITES") ?? "coldfusion-sites.txt"; }
		}

		private static List<string> ReadSites()
		{
			return File.Exists(SitesFile) ? File.ReadAllLines(SitesFile).ToList() : new List<string>();
		}

		public void InstallColdfusion(string siteName)
		{
			List<string> sites = ReadSites();
			if (!sites.Contains(siteName))
				File.WriteAllLines(SitesFile, sites.Concat(new[] { siteName }));
		}

		public void UninstallColdfusion(string siteName)
		{
			List<string> sites = ReadSites();
			if (sites.Remove(siteName))
				File.WriteAllLines(SitesFile, sites);
		}
	}
}
