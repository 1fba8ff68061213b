/*
 * Installs and removes ColdFusion for a hosted site and its subdomains through a remoting object
 * that is chosen when the component is built. Provision and Destroy first act on the main site
 * name and ask the w3svc plug-in to add or delete "default.cfm". They then parse the subdomain
 * index list, read each subdomain's ServerComment from the IIS metabase as its name, call the
 * remote install or uninstall, and edit the DefaultDoc of that subdomain's ROOT. Failures are
 * logged per subdomain, so one bad subdomain does not stop the others. AddedSubDomain repeats only
 * the install step for a subdomain reported later by the w3svc plug-in.
 */
using System;
using System.Threading;
using System.Collections;
using System.DirectoryServices;
using Minonex.Lib.Backend;
using Minonex.WVH;
using Minonex.WVH.ServiceBackendPlugin;
using Minonex.WVH.ServicePlugin;
using Minonex.Services.Coldfusion;

namespace Minonex.Services.Coldfusion.Backend {
	public class ColdfusionVirtualServiceComponent : VirtualServiceComponent { 
		
		/// <summary>
		/// Captured at construction; it is the install and uninstall target for the main site and
		/// appears in DefaultDoc warnings.
		/// </summary>
		private string  m_SiteName;
		protected ColdfusionRemotingInterface m_RemoteObject;
		private ColdfusionVSCConfig config;

		[Import("SubDomainList", "w3svc")]
		StringProperty		SubDomainList;

		[Import("Index", "w3svc")]
		IntProperty		Index;
		public delegate int UpdateW3svcConfigDelegate(string ConfigValue, string Operation);
        [Import("UpdateW3svcConfig", PluginType.Caller, "w3svc")]
		UpdateW3svcConfigDelegate			UpdateW3svcConfig;
		/// <summary>
		/// When the w3svc caller import is null, the call is skipped and provisioning continues;
		/// the int result is discarded.
		/// </summary>
		private void UpdateW3svcConfigCall(string configValue, string Operation)
		{
			if (UpdateW3svcConfig != null)
			{
					UpdateW3svcConfig(configValue, Operation);
			}

		}

		public ColdfusionVirtualServiceComponent (VirtualServiceComponentData vscData,
											  IVirtualService vs,
											  SiteData site) 
			: base (vscData, vs, site) {
			// timing is not important over here
			// do only initialization here, do not do
			// any activity that we did in provision/destroy/update
			// timing is important there because of sequence in which these
			// function in the base class are called
			
			m_SiteName = site.Name;

			// Appliance mode uses an in-process backend; otherwise a .NET remoting proxy to port
			// 19638 on the component's server is created, and no connection is made until the
			// first remote call.
			if( Constants.APPLIANCE_MODE == true )
				m_RemoteObject = new ColdfusionBackendServer();
			else 
				m_RemoteObject = ( ColdfusionRemotingInterface ) Activator.GetObject( typeof( ColdfusionRemotingInterface ), "tcp://" + vscData.ServerName + ":19638/Coldfusion" );
		}

		[ExecutionTimeout (ExecutionTimeoutType.Provision)]
        public override void Provision()
        {
            ActionLog.Info(_("MSGID_WVH_129C2E3D"));
			string path ="";
			DirectoryEntry root=null;
			string defaultDocs="";
			// A main-site failure aborts Provision before any subdomain is touched, and only the
			// original message is carried in the new exception.
			try {
					m_RemoteObject.InstallColdfusion(m_SiteName);
              		UpdateW3svcConfigCall("default.cfm","Add");
			} catch(Exception e) {
				throw new Exception("Colfusion provisioning failed : "+e.Message);
			} 

			ArrayList subDomains = GetSubDomainsList();
			string subDomainName ="";
			for (int i = 0; i < subDomains.Count; i++)
			{
					// This conversion sits outside the per-subdomain try, so a non-numeric entry
					// throws out of Provision instead of being logged.
					int subDomainIndex = Convert.ToInt32(subDomains[i].ToString());
					try
					{
							path = "IIS://localhost/w3svc/" + subDomainIndex;
							root = new DirectoryEntry(path);
							PropertyValueCollection vals = root.Properties["ServerComment"];
							subDomainName = (string)vals[0];
							m_RemoteObject.InstallColdfusion(subDomainName);
							
							//configuring default.cfm in the subdomains root
							try
							{
									// DefaultDoc lives on the ROOT child, so the site entry is
									// disposed and root now refers to the ROOT entry for the
									// finally block.
									path = path+ "/ROOT";
									root.Dispose();
									root = new DirectoryEntry(path);
									PropertyValueCollection defaultDocList  = root.Properties["DefaultDoc"];
									defaultDocs= (string)defaultDocList[0];
									// Appends without checking, e.g. "index.htm" becomes
									// "index.htm,default.cfm".
									defaultDocs = defaultDocs +",default.cfm";
									root.Invoke("Put", new Object[] { "DefaultDoc", defaultDocs });
									root.CommitChanges();
									
							}
							catch
							{
								// A DefaultDoc failure only warns; the ColdFusion install for this
								// subdomain stays in place.
								ActionLog.Warn(_("MSGID_WVH_2A872930"),m_SiteName);
							}
					}
					catch(ThreadAbortException)
					{
                		// The runtime rethrows ThreadAbortException when this block ends, so an
                		// abort still ends Provision after logging.
                		ActionLog.Err(_("MSGID_WVH_25342B99"),Data.SiteName);
		
					}
					catch(Exception)
					{
                	ActionLog.Err(_("MSGID_WVH_25342B99"),Data.SiteName);
					} 
					finally
					{
						// root is reassigned in every pass, so this releases the entry opened in
						// the current pass.
						if (root != null) root.Dispose();
					}
					
			}
				
            ActionLog.Info(_("MSGID_WVH_598D6FB"));
        }

		public static string _(string str)
		{
			return str;
		}
        
private ArrayList GetSubDomainsList()
        {
            ArrayList SubDomains = new ArrayList();
            // Split does no trimming; " 7" still converts, but an empty entry such as in "3,,7"
            // makes Convert.ToInt32 throw later.
            string strSubDomainList = SubDomainList.Invoke();
            if (strSubDomainList != "")
            {
                try
                {
                    string[] index = strSubDomainList.Split(',');
                    for (int i = 0; i < index.Length; i++)
                    {
                        SubDomains.Add(index[i]);
                    }
                }
                catch (Exception e)
                {
                    // The rethrow keeps the message but not the original exception type.
                    throw new Exception(e.Message);
                }
            }
            return SubDomains;
        }

		[ExecutionTimeout (ExecutionTimeoutType.Destroy)]
        public override void Destroy()
        {

            ActionLog.Info(_("MSGID_WVH_14121B4D"));
			string path ="";
			DirectoryEntry root = null;
			string defaultDocs="";
			// Unlike Provision, a main-site failure only warns, so the subdomain cleanup still
			// runs.
			try {
					        m_RemoteObject.UninstallColdfusion(m_SiteName);
							UpdateW3svcConfigCall("default.cfm","Del");
			} catch(Exception e) {
				 ActionLog.Warn(_("MSGID_WVH_16AA23BF"),e.Message);
			} 

			ArrayList subDomains = GetSubDomainsList();
			string subDomainName ="";
			for (int i = 0; i < subDomains.Count; i++)
			{
					int subDomainIndex = Convert.ToInt32(subDomains[i].ToString());
					try
					{
							path = "IIS://localhost/w3svc/" + subDomainIndex;
							root = new DirectoryEntry(path);
							PropertyValueCollection vals = root.Properties["ServerComment"];
							subDomainName = (string)vals[0];
							m_RemoteObject.UninstallColdfusion(subDomainName);
							
							//configuring default.cfm in the subdomains root
							try
							{
									path = path+ "/ROOT";
									root.Dispose();
									root = new DirectoryEntry(path);
									PropertyValueCollection defaultDocList  = root.Properties["DefaultDoc"];
									defaultDocs= (string)defaultDocList[0];


// Whitespace is stripped first so separators match, e.g. "index.htm, default.cfm" becomes
// "index.htm,default.cfm" and the second Replace leaves "index.htm"; the third handles a list
// holding only "default.cfm".
defaultDocs = defaultDocs.Replace(" ",""); 
defaultDocs = defaultDocs.Replace("\t",""); 

if (defaultDocs.IndexOf("default.cfm") >= 0)
{
    defaultDocs = defaultDocs.Replace("default.cfm,","");
    defaultDocs = defaultDocs.Replace(",default.cfm","");
	defaultDocs = defaultDocs.Replace("default.cfm","");

}

									// The list is written back even when default.cfm was absent,
									// so any stripped whitespace is saved too.
									root.Invoke("Put", new Object[] { "DefaultDoc", defaultDocs });
									root.CommitChanges();
									
							}
							catch
							{
								ActionLog.Warn(_("MSGID_WVH_EE2819D"),m_SiteName);
							}
					}
					catch(ThreadAbortException)
					{
                		ActionLog.Err(_("MSGID_WVH_B86E544"),Data.SiteName);
		
					}
					catch(Exception)
					{
                	ActionLog.Err(_("MSGID_WVH_B86E544"),Data.SiteName);
					} 
					finally
					{
						if (root != null) root.Dispose();
					}
					
			}

			ActionLog.Info(_("MSGID_WVH_20C03B42"));
        }

		public override void Start()
        {
            ActionLog.Info(_("MSGID_WVH_3510BC9A"));
        }
		public override void Stop()
        {
            ActionLog.Info(_("MSGID_WVH_DB4C1FF"));
        }

        /// <summary>
        /// Refresh, Start and Stop only log; they change no ColdFusion or IIS state.
        /// </summary>
        public override void Refresh()
        {
            ActionLog.Info(_("MSGID_WVH_330BDA4A"));
        }

		protected override void UpdateItems(string [] items)
        {
            ActionLog.Info(_("MSGID_WVH_15A0B673"));
            // Each item is only written to the log between the two fixed messages.
            foreach (string item in items)
            {
               ActionLog.Info(item);
            }
            ActionLog.Info(_("MSGID_WVH_1320E4E3"));
        }

	/// <summary>
	/// Called by the w3svc plug-in when a subdomain is added. It only installs ColdFusion; DefaultDoc
	/// is not changed here. Errors are logged, not thrown.
	/// </summary>
	[Import("AddedSubDomain", PluginType.Subscriber, "w3svc")]
        private void AddedSubDomain(int sdIndex)
        {
			string subDomainName ="";
			string path ="";
			DirectoryEntry root=null;
			try
			  {
              	// sdIndex is used as the metabase site number, the same lookup Provision does for
              	// each subdomain.
              	path = "IIS://localhost/w3svc/" + sdIndex;
					root = new DirectoryEntry(path);
					PropertyValueCollection vals = root.Properties["ServerComment"];
					subDomainName = (string)vals[0];
					m_RemoteObject.InstallColdfusion(subDomainName);
			  }
			catch(ThreadAbortException)
		   	{
                 ActionLog.Err(_("MSGID_WVH_1E846640"),Data.SiteName);

			}
			catch(Exception)
			{
                 ActionLog.Err(_("MSGID_WVH_1E846640"),Data.SiteName);
			} 
			finally
			{
				if (root != null) root.Dispose();
			}
        }



	}
}
