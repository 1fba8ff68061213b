// Stand-in for the hosting framework (Minonex.*) that loads the plug-in: only the members that it calls.
using System;
using System.Reflection;

namespace Minonex.Lib.Backend {
	public static class ActionLog {
		public static void Info(string id, params object[] args) { Write("INFO", id, args); }
		public static void Warn(string id, params object[] args) { Write("WARN", id, args); }
		public static void Err(string id, params object[] args) { Write("ERR", id, args); }

		private static void Write(string level, string id, object[] args)
		{
			Console.WriteLine((level + " " + id + " " + string.Join(" ", args)).TrimEnd());
		}
	}

	public static class Constants {
		public static bool APPLIANCE_MODE = Environment.GetEnvironmentVariable("APPLIANCE_MODE") == "true";
	}
}

namespace Minonex.WVH {
	public class SiteData { public string Name; }
	public interface IService { }
	public interface IVirtualService { }
}

namespace Minonex.WVH.ServiceBackendPlugin {
	public class ServiceComponentData { }
	public class ServiceComponentInstanceData { }

	public class ServiceComponent {
		public ServiceComponent(ServiceComponentData data) { }
	}

	public abstract class ServiceComponentInstance {
		protected ServiceComponentInstance(ServiceComponentInstanceData data) { }
		public abstract void Start();
		public abstract void Stop();
	}

	public class VirtualServiceComponentData {
		public string SiteName;
		public string ServerName = Environment.GetEnvironmentVariable("COLDFUSION_SERVER") ?? "localhost";
	}

	public abstract class VirtualServiceComponent {
		public readonly VirtualServiceComponentData Data;

		protected VirtualServiceComponent(VirtualServiceComponentData data, IVirtualService vs, SiteData site) { Data = data; }
		public abstract void Provision();
		public abstract void Destroy();
		public abstract void Start();
		public abstract void Stop();
		public abstract void Refresh();
		protected abstract void UpdateItems(string[] items);
		public void Update(string[] items) { UpdateItems(items); }
	}

	public enum ExecutionTimeoutType { Provision, Destroy }

	public class ExecutionTimeoutAttribute : Attribute {
		public ExecutionTimeoutAttribute(ExecutionTimeoutType type) { }
	}
}

namespace Minonex.WVH.ServicePlugin {
	public delegate string StringProperty();
	public delegate int IntProperty();
	public enum PluginType { Caller, Subscriber }

	public class ImportAttribute : Attribute {
		public readonly string Name, Plugin;

		public ImportAttribute(string name, string plugin) { Name = name; Plugin = plugin; }
		public ImportAttribute(string name, PluginType type, string plugin) : this(name, plugin) { }
	}

	public static class Host {
		/// <summary>
		/// Sets each field marked [Import(name, …, plugin)] to a delegate over the provider's method of that
		/// name, and subscribes each method so marked to the provider's event of that name.
		/// </summary>
		public static void Join(object component, string plugin, object provider)
		{
			foreach (MemberInfo member in component.GetType().GetMembers(BindingFlags.Instance | BindingFlags.NonPublic))
			{
				ImportAttribute import = member.GetCustomAttribute<ImportAttribute>();
				if (import == null || import.Plugin != plugin)
					continue;
				FieldInfo field = member as FieldInfo;
				if (field != null)
					field.SetValue(component, Delegate.CreateDelegate(field.FieldType, provider, import.Name));
				else
				{
					EventInfo ev = provider.GetType().GetEvent(import.Name);
					ev.AddEventHandler(provider, Delegate.CreateDelegate(ev.EventHandlerType, component, (MethodInfo)member));
				}
			}
		}
	}
}
