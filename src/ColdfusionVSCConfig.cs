namespace Minonex.Services.Coldfusion.Backend {
	/// <summary>
	/// Settings of the site's ColdFusion component; nothing reads them yet.
	/// </summary>
	public class ColdfusionVSCConfig {
	}
}
