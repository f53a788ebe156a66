using System;

namespace Dralevio.Common.Components
{
	/// <summary>
	/// Services and configuration handed to components.
	/// </summary>
	public interface IServiceLocator
	{
		/// <summary>Reads the element as_Name of the configuration file as_Path (null: the application's).</summary>
		T GetConfigurationElement<T>(string as_Name, string as_Path);

		/// <summary>Registers the service unless one is already registered for T.</summary>
		bool TryRegister<T>(T ak_Service);

		/// <summary>Removes the registration of ak_Service for ak_Type.</summary>
		void Unregister(Type ak_Type, object ak_Service);
	}

	/// <summary>
	/// Type of the arguments a component's Initialize expects.
	/// </summary>
	[AttributeUsage(AttributeTargets.Class)]
	public class ComponentConfigurationTypeAttribute : Attribute
	{
		public ComponentConfigurationTypeAttribute(Type ak_Type)
		{
			ConfigurationType = ak_Type;
		}

		public Type ConfigurationType { get; private set; }
	}
}
