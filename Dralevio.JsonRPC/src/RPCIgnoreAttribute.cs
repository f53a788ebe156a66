/*
 * Marks a method that RPC dispatch, proxies and known-type registration skip.
 */
using System;

namespace Dralevio.JsonRPC
{
	[AttributeUsage(AttributeTargets.Method, Inherited = true, AllowMultiple = false)]
	public class RPCIgnoreAttribute : Attribute
	{

	}
}
