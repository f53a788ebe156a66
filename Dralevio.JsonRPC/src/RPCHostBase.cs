/*
 * Keeps a registry of local interface implementations and dispatches incoming Request objects to
 * them. It also builds outgoing calls for a transport that derived classes supply through the
 * abstract Invoke. Outgoing calls come from GetProxy's generated proxies or from the Invoke
 * helpers, which name the interface by RPCInterfaceAttribute or by its full name. Incoming calls
 * run InvokeLocal, then GetRegisteredInterface (a cached name lookup), then HandleInterfaceCall.
 * That step picks the method, converts arguments in SafeInvokeMethod, and wraps the result or
 * exception in a Response.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Newtonsoft.Json.Linq;
using Newtonsoft.Json;
using JsonRPCWinRT;

namespace Dralevio.JsonRPC
{
	public abstract class RPCHostBase
	{
		public IEnumerable<Type> KnownTypes => knownTypes;

		/// <summary>
		/// Maps interface type to its target, which may be an ILazy resolved on first lookup; Add
		/// throws on a second registration of the same type.
		/// </summary>
		protected Dictionary<Type, object> registeredRPCInterfaces
		= new Dictionary<Type, object>();

		protected List<Type> knownTypes = new List<Type>();

		protected object syncRoot = new Object();

		/// <summary>
		/// Caches name lookups made by GetRegisteredInterface; it is guarded by locking the
		/// dictionary itself and cleared on unregister.
		/// </summary>
		private Dictionary<string, InterfaceInfo> interfaceNameToTypeInfo
		= new Dictionary<string, InterfaceInfo>();

		private bool useGuidsAsId;
		/// <summary>
		/// Static, so the counter is shared by every host instance in the process.
		/// </summary>
		private static int requestId;

		public RPCHostBase(bool useGuidsAsId, IEnumerable<Type> knownTypes = null)
		{
			this.useGuidsAsId = useGuidsAsId;

			// Unlike AddKnownType, these initial types are appended without a duplicate check.
			if (knownTypes != null)
			{
				this.knownTypes.AddRange(knownTypes);
			}
		}

		public void AddKnownType(Type type)
		{
			if (!knownTypes.Contains(type))
			{
				knownTypes.Add(type);
			}
		}

		public void AddKnownType<T>()
		{
			AddKnownType(typeof(T));
		}

		public void RemoveKnownType(Type type)
		{
			knownTypes.Remove(type);
		}

		public void RemoveKnownType<T>()
		{
			RemoveKnownType(typeof(T));
		}

		public void RegisterInterface(
		Type interfaceType,
		object target,
		bool registerTypesUsedByInterface = false)
		{
			registeredRPCInterfaces.Add(interfaceType, target);

			if (registerTypesUsedByInterface)
			{
				// Adds each parameter and non-void return type of every method not marked
				// RPCIgnore, skipping types already known.
				RegisterTypesUsedByInterface(interfaceType);
			}
		}

		public void RegisterInterface<T>(
		object target,
		bool registerTypesUsedByInterface = false)
		{
			Type interfaceType = typeof(T);
			RegisterInterface(interfaceType, target, registerTypesUsedByInterface);
		}

		private void RegisterTypesUsedByInterface(Type interfaceType)
		{
			var methods = ReflectionExtensions.GetMethods(interfaceType);

			foreach (var method in methods)
			{
				if (ReflectionExtensions.GetCustomAttributes(method, typeof(RPCIgnoreAttribute), true).Any())
				{
					continue;
				}

				var parameters = method.GetParameters();

				// register types for parameters
				foreach (var parameter in parameters)
				{
					AddKnownType(parameter.ParameterType);
				}

				// register response type
				if (method.ReturnType != typeof(void))
				{
					AddKnownType(method.ReturnType);
				}
			}
		}

		public void UnregisterInterface<T>(object target)
		{
			registeredRPCInterfaces.Remove(typeof(T));
			// The whole name cache is cleared so the removed interface is not served from a cached
			// entry.
			lock (interfaceNameToTypeInfo) interfaceNameToTypeInfo.Clear();
		}

		public T GetProxy<T>()
		{
			// The proxy type is built once per T; each call makes a new instance bound to this
			// host.
			var proxyType = InterfaceObjectFactory.ConstructType<T>();

			var proxyObject = Activator.CreateInstance(proxyType);
			var proxyInterface = (RPCProxy)proxyObject;
			proxyInterface.Host = this;
			proxyInterface.Interface = typeof(T);

			return (T)proxyObject;
		}

		public void Invoke<TInterface>(
		string methodName,
		params object[] args)
		{
			var interfaceType = typeof(TInterface);
			var attribute = (RPCInterfaceAttribute)ReflectionExtensions
			.GetCustomAttributes(interfaceType, typeof(RPCInterfaceAttribute), true)
			.FirstOrDefault();

			var interfaceName = attribute != null && !string.IsNullOrEmpty(attribute.Name)
			? attribute.Name
			: interfaceType.FullName;

			// No return type is passed and the Response is discarded, so this overload only sends
			// the call.
			var request = new Request(GenerateId(), interfaceName, methodName, args);
			Invoke(request, null);
		}

		public Response Invoke<TReturnType, TInterface>(
		string methodName,
		params object[] args)
		{
			var returnType = typeof(TReturnType);
			var interfaceType = typeof(TInterface);
			var attribute = (RPCInterfaceAttribute)ReflectionExtensions
			.GetCustomAttributes(interfaceType, typeof(RPCInterfaceAttribute), true)
			.FirstOrDefault();

			var interfaceName = attribute != null && !string.IsNullOrEmpty(attribute.Name)
			? attribute.Name
			: interfaceType.FullName;

			var request = new Request(GenerateId(), interfaceName, methodName, args);

			return Invoke(request, returnType);
		}

		public abstract Response Invoke(Request jsonRequest, Type returnType);

		/// <summary>
		/// Returns an error Response with NotImplementedException when no registered interface
		/// matches the request's name.
		/// </summary>
		protected Response InvokeLocal(Request jsonRPCData)
		{
			var interfaceName = jsonRPCData.InterfaceName;
			var methodName = jsonRPCData.Method;

			var interfaceInfo = GetRegisteredInterface(interfaceName);

			if (interfaceInfo == null)
			{
				return new Response<object>
				{
					IsCompleted = true,
					Id = jsonRPCData.Id,
					Error = new Error(new NotImplementedException(
							$"Interface with the name {interfaceName} is not registered."
						))
				};
			}

			return HandleInterfaceCall(interfaceInfo, jsonRPCData);
		}

		protected Response HandleInterfaceCall(InterfaceInfo interfaceInfo, Request jsonRPCData)
		{
			var method = GetInterfaceMethod(interfaceInfo, jsonRPCData);

			if (method == null)
			{
				return new Response<object>
				{
					IsCompleted = true,
					Id = jsonRPCData.Id,
					Error = new Error(new NotImplementedException(
							$"Method with the name {jsonRPCData.MethodName} is not implemented."
						))
				};
			}

			// An exception thrown by the target is captured and returned as the Response's Error
			// instead of propagating.
			Exception responseException = null;
			object result = null;

			try
			{
				result = SafeInvokeMethod(interfaceInfo.Instance, jsonRPCData, method);
			}
			catch (Exception ex)
			{
				responseException = ex;
			}

			// A non-generic Response returned by the target is unwrapped and its RawResult sent in
			// a Response<object>.
			if (result is Response && !ReflectionExtensions.IsGenericType(result.GetType()))
			{
				// we will return the raw result (which is assumed to be a Response instance)
				return new Response<object>
				{
					IsCompleted = true,
					Result = ((Response)result).RawResult,
					Id = jsonRPCData.Id,
					Error = responseException == null ? null : new Error(responseException)
				};
			}

			if (method.ReturnType == typeof(void))
			{
				return new Response<object>
				{
					IsCompleted = true,
					Result = result,
					Id = jsonRPCData.Id,
					Error = responseException == null ? null : new Error(responseException)
				};
			}

			// A generic Response result is copied into a fresh instance of the same type, carrying
			// over only RawResult, with the request's Id and the error.
			if (result is Response && ReflectionExtensions.IsGenericType(result.GetType()))
			{
				var resultWithOnlyResult = (Response)Activator.CreateInstance(result.GetType());
				resultWithOnlyResult.IsCompleted = true;

				if (responseException == null)
				{
					resultWithOnlyResult.RawResult = ((Response)result).RawResult;
				}

				resultWithOnlyResult.Id = jsonRPCData.Id;
				resultWithOnlyResult.Error = responseException == null ? null : new Error(responseException);
				return resultWithOnlyResult;
			}

			// Plain results are wrapped in Response<TReturn>; a method returning 5 as int gives a
			// Response<int> whose RawResult is 5.
			var completeResult = (Response)Activator.CreateInstance(typeof(Response<>).MakeGenericType(method.ReturnType));
			completeResult.IsCompleted = true;

			if (responseException == null)
			{
				completeResult.RawResult = result;
			}
			completeResult.Id = jsonRPCData.Id;
			completeResult.Error = responseException == null ? null : new Error(responseException);
			return completeResult;
		}

		/// <summary>
		/// Converts each decoded argument to the target parameter type. GetInterfaceMethod already
		/// matched the parameter count, so indexing targetParameters stays in range.
		/// </summary>
		private object SafeInvokeMethod(object target, Request jsonRPCData, MethodInfo methodInfo)
		{
			var invokeParameters = new object[jsonRPCData.Parameters.Length];
			var targetParameters = methodInfo.GetParameters();

			for (int i = 0; i < invokeParameters.Length; ++i)
			{
				// A null argument is passed through unchanged because there is no runtime type to
				// convert from.
				if (jsonRPCData.Parameters[i] == null)
				{
					invokeParameters[i] = jsonRPCData.Parameters[i];
					continue;
				}

				var targetParameterType = targetParameters[i].ParameterType;
				var invokeParameterType = jsonRPCData.Parameters[i].GetType();

				// handle array conversion
				if (targetParameterType != invokeParameterType
					&& targetParameterType.IsArray
					&& invokeParameterType == typeof(object[])
				)
				{
					var parameters = ((object[])jsonRPCData.Parameters[i]);
					// An object[] for a typed array parameter is rebuilt element by element; for
					// int[], object[] { 1L, 2L } becomes int[] { 1, 2 }.
					var typedArray = Array.CreateInstance(targetParameterType.GetElementType(), parameters.Length);

					for (int j = 0; j < parameters.Length; ++j)
					{
						typedArray.SetValue(Convert.ChangeType(parameters[j], targetParameterType.GetElementType()), j);
					}

					invokeParameters[i] = typedArray;
				}
				else if (targetParameterType == typeof(object))
				{
					// don't attempt to convert when the target wants an object. they will handle the conversion themselves.
					invokeParameters[i] = jsonRPCData.Parameters[i];
				}
				// convert a JArray into the target type
				else if (invokeParameterType == typeof(JArray) && invokeParameterType != targetParameterType)
				{
					// A JArray argument for a non-JArray parameter is converted through
					// JObjectConverter.
					invokeParameters[i] = JObjectConverter.ChangeType((JArray)jsonRPCData.Parameters[i], targetParameterType);
				}
				// it's not the same type so we may be able to convert it
				else if (targetParameterType != invokeParameterType && jsonRPCData.Parameters[i] is IConvertible)
				{
					// IConvertible values of another type go through Convert.ChangeType; a long 5
					// for an int parameter becomes 5, and an impossible conversion throws and
					// becomes the Response error.
					invokeParameters[i] = Convert.ChangeType(jsonRPCData.Parameters[i], targetParameterType);
				}
				else
				{
					invokeParameters[i] = jsonRPCData.Parameters[i];
				}
			}

			return ReflectionExtensions.Invoke(methodInfo, target, invokeParameters);
		}

		/// <summary>
		/// Returns the index of the brace closing the first top-level object, or -1 if none closes.
		/// Braces inside double- or single-quoted strings and escaped characters are ignored; for
		/// {"a":"}"}x the brace at 6 is skipped and 8 is returned.
		/// </summary>
		protected int IndexOfJsonEndElement(string json)
		{
			int openBrackets = 0;
			bool insideStringQuote = false;
			bool insideSingleStringQuote = false;
			bool escapeChar = false;

			for (int i = 0; i < json.Length; i++)
			{
				var c = json[i];

				bool skipBracketCheck = false;
				switch (c)
				{
				case '\"':
					if (!escapeChar && !insideSingleStringQuote)
					{
						insideStringQuote = !insideStringQuote;
					}
					break;

				case '\'':
					if (!escapeChar && !insideStringQuote)
					{
						insideSingleStringQuote = !insideSingleStringQuote;
					}
					break;

				case '{':
					if (!escapeChar && !insideStringQuote && !insideSingleStringQuote)
					{
						openBrackets++;
					}
					break;

				case '}':
					if (!escapeChar && !insideStringQuote && !insideSingleStringQuote)
					{
						openBrackets--;

						if (openBrackets == 0)
						{
							return i;
						}
					}
					break;

				case '\\':
					if (!escapeChar)
					{
						// skipBracketCheck keeps escapeChar set through the reset below, so it
						// applies to the next character only; a second backslash does not set it
						// again.
						skipBracketCheck = true;
						escapeChar = true;
					}
					break;

				default:
					break;

				}

				if (!skipBracketCheck)
				{
					escapeChar = false;
				}
			}

			return -1;
		}

		protected InterfaceInfo GetRegisteredInterface(string interfaceName)
		{
			InterfaceInfo interfaceInfo;
			lock (interfaceNameToTypeInfo)
			{
				// A miss is not cached, so an interface registered after a failed lookup is still
				// found on the next call.
				if (!interfaceNameToTypeInfo.TryGetValue(interfaceName, out interfaceInfo))
				{
					var registeredPair = registeredRPCInterfaces
					.FirstOrDefault(
						i =>
					{
						var attribute = (RPCInterfaceAttribute)ReflectionExtensions
						.GetCustomAttributes(i.Key, typeof(RPCInterfaceAttribute), true)
						.FirstOrDefault();

						if (attribute != null && !string.IsNullOrEmpty(attribute.Name))
						{
							// An attribute name must match exactly and case-sensitively; otherwise
							// the full type name is compared ignoring case.
							return attribute.Name == interfaceName;
						}

						return string.Compare(i.Key.FullName, interfaceName, true) == 0;
					});

					// FirstOrDefault on the dictionary yields a default pair with a null Key when
					// nothing matches.
					if (registeredPair.Key == null)
					{
						return null;
					}

					// The lazy value is resolved once here, and the instance is then reused
					// through the cache.
					if (registeredPair.Value is ILazy)
					{
						interfaceInfo =
						new InterfaceInfo
						{
							Type = registeredPair.Key,
							Instance = ((ILazy)registeredPair.Value).Value
						};
					}
					else
					{
						interfaceInfo =
						new InterfaceInfo
						{
							Type = registeredPair.Key,
							Instance = registeredPair.Value
						};
					}
					interfaceNameToTypeInfo.Add(interfaceName, interfaceInfo);
				}
			}

			return interfaceInfo;
		}

		protected MethodInfo GetInterfaceMethod(InterfaceInfo interfaceInfo, Request jsonRPCData)
		{
			// Picks the first method not marked RPCIgnore whose RPCMethod name or own name matches
			// case-sensitively and whose parameter count equals the request's; among overloads
			// with the same count, the first wins.
			return ReflectionExtensions.GetMethods(interfaceInfo.Type)
			.FirstOrDefault(
				method =>
			{
				var ignoreAttribute = (RPCIgnoreAttribute)ReflectionExtensions.GetCustomAttributes(method, typeof(RPCIgnoreAttribute), true).FirstOrDefault();

				if (ignoreAttribute != null)
				{
					return false;
				}

				var methodAttribute = (RPCMethodAttribute)ReflectionExtensions.GetCustomAttributes(method, typeof(RPCMethodAttribute), true).FirstOrDefault();

				if (
				(methodAttribute != null && methodAttribute.Name != jsonRPCData.MethodName)
				|| (methodAttribute == null && string.Compare(method.Name, jsonRPCData.MethodName) != 0))
				{
					return false;
				}

				var parameters = method.GetParameters();
				if (parameters.Length != jsonRPCData.Parameters.Length)
				{
					return false;
				}

				return true;
			});
		}

		public string ToJsonString<T>(T target)
		{
			return JsonConvert.SerializeObject(target);
		}

		internal string GenerateId()
		{
			// Sequential ids start at "0" because Interlocked.Increment returns the new value,
			// from which 1 is subtracted.
			return useGuidsAsId ? Guid.NewGuid().ToString() : (System.Threading.Interlocked.Increment(ref requestId) - 1).ToString();
		}

		protected class InterfaceInfo
		{
			public Type Type;
			public object Instance;
		}
	}
}
