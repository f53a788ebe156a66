using System;

namespace Dralevio.JsonRPC
{
	/// <summary>
	/// Being explicit about the interface allows one to specify a particular name for the interface.
	/// when used on both server and client side, this allows code flexibility
	/// </summary>
	[AttributeUsage(AttributeTargets.Interface, Inherited = true, AllowMultiple = false)]
	public class RPCInterfaceAttribute : Attribute
	{
		public string Name;

		public RPCInterfaceAttribute()
		{

		}

		public RPCInterfaceAttribute(string name)
		{
			Name = name;
		}
	}
}
