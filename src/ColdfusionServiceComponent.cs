/*
 * Defines the service-level and per-instance ColdFusion components; the instance's Start and Stop
 * only write an informational ActionLog entry, passing a fixed message ID through _ unchanged.
 */
using Minonex.Lib.Backend;
using Minonex.WVH;
using Minonex.WVH.ServiceBackendPlugin;

namespace Minonex.Services.Coldfusion.Backend {
	public class ColdfusionServiceComponent : ServiceComponent {
		protected ColdfusionRemotingInterface m_RemoteObject;
        /// <summary>
        /// Only scdata reaches the base constructor; the service argument is not stored.
        /// </summary>
        public ColdfusionServiceComponent(ServiceComponentData scdata, IService service) : base(scdata) { }
	}

	public class ColdfusionServiceComponentInstance : ServiceComponentInstance {

		public ColdfusionServiceComponentInstance (ServiceComponentInstanceData data) : base (data) {}

		/// <summary>
		/// Returns its argument as is, so the message ID string itself is what ActionLog receives.
		/// </summary>
		public string _(string str)
		{
			return str;
		}

		public override void Start()
        {
            ActionLog.Info(_("MSGID_WVH_57DD4D8"));
        }
		public override void Stop()
        {
            ActionLog.Info(_("MSGID_WVH_1CCDBF19"));
        }
		
	}
}
