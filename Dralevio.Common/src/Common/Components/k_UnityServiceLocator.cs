/*
 * Service locator over a Unity container. Configuration comes from k_XmlConfiguration, and
 * services are instances held by a custom lifetime manager, so they can be dropped by clearing its
 * value.
 */
using System;
using System.Linq;
using Dralevio.Configuration;
using Microsoft.Practices.Unity;

namespace Dralevio.Common.Components
{
	/// <summary>
	/// Service locator over a Unity container; configuration elements come from XML files.
	/// </summary>
	public class k_UnityServiceLocator : IServiceLocator
	{
		/// <summary>
		/// Holds the instance in a field; RemoveValue sets it to null, which TryRegister treats as
		/// a free slot.
		/// </summary>
		private sealed class k_ServiceLifetime : LifetimeManager
		{
			private object mk_Value;
			public override object GetValue() { return mk_Value; }
			public override void SetValue(object ak_Value) { mk_Value = ak_Value; }
			public override void RemoveValue() { mk_Value = null; }
		}

		public readonly IUnityContainer Container;

		public k_UnityServiceLocator(IUnityContainer ak_Container)
		{
			Container = ak_Container;
		}

		public T GetConfigurationElement<T>(string as_Name, string as_Path)
		{
			return new k_XmlConfiguration(as_Path).GetElement<T>(as_Name);
		}

		public bool TryRegister<T>(T ak_Service)
		{
			lock (Container)
			{
				// T counts as taken only if an unnamed registration for it has no lifetime manager
				// or a manager that still holds a value.
				if (Container.IsRegistered<T>() && Container.Registrations.Any(ak_Reg => ak_Reg.RegisteredType == typeof(T) && ak_Reg.Name == null
						&& (ak_Reg.LifetimeManager == null || ak_Reg.LifetimeManager.GetValue() != null)))
					return false;
				Container.RegisterInstance<T>(ak_Service, new k_ServiceLifetime());
				return true;
			}
		}

		public void Unregister(Type ak_Type, object ak_Service)
		{
			// Clears only an unnamed registration whose manager holds this very instance, compared
			// by reference.
			lock (Container)
				foreach (var lk_Reg in Container.Registrations.Where(ak_Reg => ak_Reg.RegisteredType == ak_Type && ak_Reg.Name == null))
					if (lk_Reg.LifetimeManager != null && lk_Reg.LifetimeManager.GetValue() == ak_Service)
						lk_Reg.LifetimeManager.RemoveValue();
		}
	}
}
