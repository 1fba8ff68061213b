// Stand-in for the w3svc plug-in that the ColdFusion plug-in imports from.
using System;
using System.DirectoryServices;
using System.Linq;

namespace Minonex.WVH.ServicePlugin {
	public class W3svc {
		public int SiteIndex;
		public string SubDomains = "";

		public event Action<int> AddedSubDomain;

		public string SubDomainList() { return SubDomains; }
		public int Index() { return SiteIndex; }
		public void AddSubDomain(int index) { AddedSubDomain(index); }

		/// <summary>Adds ("Add") or removes ("Del") the value in the site's ROOT DefaultDoc.</summary>
		public int UpdateW3svcConfig(string configValue, string operation)
		{
			DirectoryEntry root = new DirectoryEntry("IIS://localhost/w3svc/" + SiteIndex + "/ROOT");
			var docs = ((string)root.Properties["DefaultDoc"][0]).Split(',').Where(doc => doc != "" && doc != configValue).ToList();
			if (operation == "Add")
				docs.Add(configValue);
			root.Invoke("Put", "DefaultDoc", string.Join(",", docs));
			root.CommitChanges();
			return 0;
		}
	}
}
