using System;
using System.Linq;
using System.Reflection;
using System.Threading;
using JsonRPCWinRT;

namespace Dralevio.JsonRPC
{
	public class RPCProxy
	{
		internal RPCHostBase Host;
		internal Type Interface;
		// this is a sane amount of time to wait. if things are taking longer, something is likely to be wrong.
		// consumers should use tasks and async/await semantics rather than blocking anyway.
		private const int BlockingCallTimeOutMilliseconds = 10000;

		public object InvokeMethod(MethodInfo methodInfo, object[] args)
		{
			var ignoreAttribute = (RPCIgnoreAttribute)ReflectionExtensions.GetCustomAttributes(methodInfo, typeof(RPCIgnoreAttribute), true).FirstOrDefault();
			if (ignoreAttribute != null)
			{
				return null;
			}

			var methodAttribute = (RPCMethodAttribute)ReflectionExtensions.GetCustomAttributes(methodInfo, typeof(RPCMethodAttribute), true).FirstOrDefault();
			var interfaceAttribute = (RPCInterfaceAttribute)ReflectionExtensions.GetCustomAttributes(Interface, typeof(RPCInterfaceAttribute), true).FirstOrDefault();
			var interfaceName = interfaceAttribute != null && !string.IsNullOrEmpty(interfaceAttribute.Name)
			? interfaceAttribute.Name
			: Interface.FullName;

			var methodName = methodAttribute != null && !string.IsNullOrEmpty(methodAttribute.Name)
			? methodAttribute.Name
			: methodInfo.Name;

			var request = new Request(Host.GenerateId(), interfaceName, methodName, args);

			if (methodInfo.ReturnType != typeof(void) && !typeof(Response).IsAssignableFrom(methodInfo.ReturnType))
			{
				// We are making a blocking call. Block until a timeout or the response has been obtained
				Response underlyingResponse = null;

				try
				{
					underlyingResponse = Host.Invoke(request, methodInfo.ReturnType);
					using (var autoEvent = new AutoResetEvent(false))
					{
						underlyingResponse.OnCompleted += (r) =>
						{
							try
							{
								autoEvent.Set();
							}
							// ignore if this is already disposed
							catch (ObjectDisposedException) { }
						};

						if (!underlyingResponse.IsCompleted && !autoEvent.WaitOne(BlockingCallTimeOutMilliseconds))
						{
							throw new TimeoutException(string.Format("Operation timed out, blocking calls should never take more than {0} milliseconds.", BlockingCallTimeOutMilliseconds));
						}

						if (underlyingResponse.Error != null)
						{
							throw underlyingResponse.Error.ToException();
						}

						return underlyingResponse.RawResult;

					}
				}
				catch
				{
					if (Host is RPCHost && underlyingResponse != null)
					{
						((RPCHost)Host).RemovePendingResponseEntry(underlyingResponse.Id);
					}

					throw;
				}
			}

			// either returning a Response object or no return type / task based.
			return Host.Invoke(request, methodInfo.ReturnType.GetGenericArguments().FirstOrDefault());
		}
	}
}
