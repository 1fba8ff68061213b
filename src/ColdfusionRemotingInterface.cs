namespace Minonex.Services.Coldfusion {
	/// <summary>
	/// The ColdFusion backend as the plug-in calls it: in-process in appliance mode, else over .NET Remoting.
	/// </summary>
	public interface ColdfusionRemotingInterface {
		void InstallColdfusion(string siteName);
		void UninstallColdfusion(string siteName);
	}
}
