/*
 * Base class for components that receive their settings and a service locator in Initialize and
 * register services through that locator. On disposal they unregister exactly the services they
 * registered and dispose those that implement IDisposable.
 */
using System;
using System.Collections.Generic;

namespace Dralevio.Common.Components
{
	/// <summary>
	/// Component with arguments of type TArgs; remembers the services it registers.
	/// </summary>
	public abstract class k_Component<TArgs> : IDisposable
	{
		protected TArgs mk_Settings;
		protected IServiceLocator mk_SvLocator;
		private readonly List<KeyValuePair<Type, object>> mk_Services = new List<KeyValuePair<Type, object>>();

		public virtual void Initialize(IServiceLocator ak_SvLocator, object ak_Arguments)
		{
			mk_SvLocator = ak_SvLocator;
			// The arguments are cast to TArgs, so arguments of another type make this cast throw.
			mk_Settings = (TArgs)ak_Arguments;
		}

		protected bool TryRegister<T>(T ak_Service)
		{
			// Only registrations the locator accepts are recorded, so a service registered by
			// someone else is never unregistered here.
			if (!mk_SvLocator.TryRegister(ak_Service))
				return false;
			mk_Services.Add(new KeyValuePair<Type, object>(typeof(T), ak_Service));
			return true;
		}

		/// <param name="ab_Dispose">Also dispose the services.</param>
		protected void UnregisterServices(bool ab_Dispose)
		{
			foreach (var lk_Service in mk_Services)
			{
				mk_SvLocator.Unregister(lk_Service.Key, lk_Service.Value);
				var lk_Disposable = lk_Service.Value as IDisposable;
				if (ab_Dispose && lk_Disposable != null)
					lk_Disposable.Dispose();
			}
			mk_Services.Clear();
		}

		public virtual void Dispose()
		{
			UnregisterServices(true);
		}
	}
}
