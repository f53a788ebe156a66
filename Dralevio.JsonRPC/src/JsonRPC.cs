using System;
using System.Linq;
using System.Runtime.Serialization;
using System.Runtime.Serialization.Json;
using Newtonsoft.Json;

namespace Dralevio.JsonRPC
{
	#region attributes

	/// <summary>
	/// Identifies the name of an RPC method.
	/// </summary>
	[AttributeUsage(AttributeTargets.Method, Inherited = true, AllowMultiple = false)]
	public class RPCMethodAttribute : Attribute
	{
		#region instance constructor

		/// <summary>
		/// Instance constructor.
		/// </summary>
		/// <param name="name">Name of the method.</param>
		public RPCMethodAttribute(string name)
		{
			Name = name;
		}
		#endregion

		#region members

		/// <summary>
		/// Name of the method.
		/// </summary>
		public string Name;
		#endregion
	}

	/// <summary>
	/// Request RPC object to send method request to remote RPC objects.
	/// </summary>
	[DataContract]
	[JsonObject(MemberSerialization.OptIn)]
	public class Request : JsonRPCId
	{
		#region instance constructors

		/// <summary>
		/// Converts a message received from remote RPC object into a JsonRequest and allows to send it to local RPC object.
		/// </summary>
		public Request() { }

		/// <summary>
		/// Converts the call of a local RPC object's method to a JsonRequest object and allows to send it to remote RPC object.
		/// </summary>
		/// <param name="id">Id of the request.</param>
		/// <param name="interfaceName">Hierarchy structure of the method to call.</param>
		/// <param name="methodName">Name of the method to call.</param>
		/// <param name="parameters">Parameters of the method to call.</param>
		[JsonConstructor]
		public Request(string id, string interfaceName, string methodName, params object[] parameters)
		{
			Id = id;
			Method = interfaceName + '.' + methodName;
			Parameters = parameters;
		}
		#endregion

		#region public properties

		/// <summary>
		/// Name of the methods to invoke.
		/// </summary>
		[DataMember(Name = "method", Order = 0)]
		public string Method { get; set; }

		/// <summary>
		/// Invocation parameters for the method.
		/// </summary>
		[DataMember(Name = "params", Order = 1)]
		public object[] Parameters { get; set; }

		/// <summary>
		/// Name of the interface to invoke.
		/// </summary>
		[JsonIgnore]
		public string InterfaceName { get { var chain = Method.Split('.'); return string.Join(".", chain.Take(chain.Length - 1).ToArray()); } }

		/// <summary>
		/// Name of the method to invoke.
		/// </summary>
		[JsonIgnore]
		public string MethodName { get { var chain = Method.Split('.'); return chain.Skip(chain.Length - 1).FirstOrDefault(); } }
		#endregion

		#region methods

		/// <summary>
		/// Converts the reuest object to a JSON message
		/// </summary>
		/// <returns>JSON message</returns>
		internal string ToJsonString(RPCHostBase host)
		{
			return host.ToJsonString<Request>(this);
		}
		#endregion
	}

	/// <summary>
	/// A response RPC object to provide response on a <see cref="Request"/> RPC object.
	/// </summary>
	[DataContract]
	public abstract class Response : JsonRPCId
	{
		#region changed event

		/// <summary>
		/// Method to call once the request has been completed.
		/// </summary>
		public Action<Response> OnCompleted;
		#endregion

		#region public properties

		/// <summary>
		/// If true the response has been received by the caller.
		/// </summary>
		public bool IsCompleted;

		/// <summary>
		/// The error if any for the request.
		/// </summary>
		[DataMember(Name = "error", Order = 1)]
		public Error Error { get; set; }

		/// <summary>
		/// Invocation result of the method as definded by the invoked method.
		/// </summary>
		public abstract object RawResult { get; set; }
		#endregion

		#region methods

		/// <summary>
		/// Converts the response object to a JSON message
		/// </summary>
		/// <returns>JSON message</returns>
		internal string ToJsonString(RPCHostBase host)
		{
			return host.ToJsonString<Response>(this);
		}

		/// <summary>
		/// Fires the <see cref="OnCompleted"/> event.
		/// </summary>
		internal void FireOnCompleted()
		{
			// check if any method is provided
			if (OnCompleted != null)
			{
				// call the changed method
				OnCompleted(this);
			}
		}
		#endregion
	}

	/// <summary>
	/// A response RPC object to provide response on a <see cref="Request"/> RPC object.
	/// </summary>
	/// <typeparam name="T">Type of the return object.</typeparam>
	[DataContract]
	public class Response<T> : Response 
	{
		#region public properties

		/// <summary>
		/// Invocation result of the method as definded by the invoked method.
		/// </summary>
		[DataMember(Name = "result", Order = 0)]
		public T Result { get; set; }

		/// <summary>
		/// Invocation result of the method as definded by the invoked method.
		/// </summary>
		public override object RawResult { get { return Result; } set{Result = (T)value;} }
		#endregion

		#region instance constructors

		/// <summary>
		/// Instance constructor.
		/// </summary>
		public Response()
			:base()
		{
		}

		/// <summary>
		/// Instance constructor.
		/// </summary>
		public Response(T value)
			: base()
		{
			this.Result = value;
		}
		#endregion

		#region methods

		/// <summary>
		/// Explicitly converts a value to a response RPC object with the value as <see cref="Result"/>.
		/// </summary>
		/// <param name="value">Value to wrap.</param>
		/// <returns>Response RPC object holding the value.</returns>
		public static explicit operator Response<T>(T value)
		{
			return new Response<T>(value);
		}

		/// <summary>
		/// Implicitly converts a response RPC object to the type of the respons as <see cref="Result"/>.
		/// </summary>
		/// <param name="response">Response to get the value of the <see cref="Result"/> property from.</param>
		/// <returns>Value of the <see cref="Result"/> property.</returns>
		public static implicit operator T(Response<T> response)
		{
			return response.Result;
		}
		#endregion
	}
	#endregion

	#region extension methods

	public interface ILazy { object Value { get; } }

	public static class ObjectResponseExtensions
	{
		public static Response<T> ToResponse<T>(this T instance)
		{
			return new Response<T>(instance);
		}
	}
	#endregion
}
