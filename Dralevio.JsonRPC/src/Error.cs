/*
 * Carries a failure across the RPC channel as a serializable error record. The exception
 * constructor flattens the whole inner-exception chain into one message, keeps the outermost type
 * name, and maps the exception's kind to an error id. ToException reverses only the id mapping, so
 * the receiving side gets an exception of the matching kind.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;

namespace Dralevio.JsonRPC
{
	/// <summary>
	/// The error object of a response message.
	/// </summary>
	[DataContract]
	public class Error
	{
		#region instance constructors

		/// <summary>
		/// Constructor for JSON serializer.
		/// </summary>
		public Error()
		{
		}

		/// <summary>
		/// Instance constructor.
		/// </summary>
		/// <param name="exception"></param>
		public Error(Exception exception)
		{
			// Outermost first, e.g. "InvalidOperationException: outer" then, on the next line,
			// "ArgumentException: inner".
			Message = GetAllMessages(exception);
			Type = exception.GetType().Name;

			// The is checks also match subclasses, so ArgumentNullException maps to
			// ArgumentInvalid and ObjectDisposedException maps to OperationFailed.
			if (exception is ArgumentException)
			{
				ErrorId = JsonRPCErrorId.ArgumentInvalid;
				return;
			}
			else if (exception is InvalidOperationException)
			{
				ErrorId = JsonRPCErrorId.OperationFailed;
				return;
			}
			else if (exception is NotImplementedException)
			{
				ErrorId = JsonRPCErrorId.MethodOrInterfaceNotFound;
				return;
			}
			else if (exception is System.Runtime.Serialization.SerializationException)
			{
				ErrorId = JsonRPCErrorId.SerializationFailed;
				return;
			}

			// Any exception kind not matched above falls through to Unknown.
			ErrorId = JsonRPCErrorId.Unknown;
		}
		#endregion

		#region public properties

		/// <summary>
		/// Error code.
		/// </summary>
		[DataMember(Name="id", Order=0)]
		public JsonRPCErrorId ErrorId { get; set; }

		/// <summary>
		/// Error type.
		/// </summary>
		[DataMember(Name = "type", Order = 1)]
		public string Type { get; set; }

		/// <summary>
		/// Error message.
		/// </summary>
		[DataMember(Name = "message", Order = 2)]
		public string Message { get; set; }
		#endregion

		#region methods

		/// <summary>
		/// The rebuilt exception carries only Message; Type and the original stack are not
		/// restored, and an unrecognized id yields a plain Exception.
		/// </summary>
		internal Exception ToException()
		{
			switch (ErrorId)
			{
				case JsonRPCErrorId.ArgumentInvalid:
					return new ArgumentException(this.Message);
				case JsonRPCErrorId.OperationFailed:
					return new InvalidOperationException(Message);
				case JsonRPCErrorId.MethodOrInterfaceNotFound:
					return new NotImplementedException(Message);
				case JsonRPCErrorId.SerializationFailed:
					return new SerializationException(Message);
				default:
					return new Exception(Message);
			}
		}

		/// <summary>
		/// Converts the error object to a JSON message
		/// </summary>
		/// <returns>JSON message</returns>
		internal string ToJsonString(RPCHostBase host)
		{
			return host.ToJsonString<Error>(this);
		}

		/// <summary>
		/// Lazily yields items from source onward, testing each one with canContinue before
		/// yielding it, including source itself.
		/// </summary>
		private static IEnumerable<TSource> FromHierarchy<TSource>(TSource source, Func<TSource, TSource> nextItem, Func<TSource, bool> canContinue)
		{
			var current = source;
			while (canContinue(current))
			{
				yield return current;
				current = nextItem(current);
			}
		}

		private static IEnumerable<TSource> FromHierarchy<TSource>(TSource source, Func<TSource, TSource> nextItem) where TSource : class
		{
			// A null item ends the walk, so a null source yields an empty sequence.
			return FromHierarchy(source, nextItem, s => s != null);
		}

		private static string GetAllMessages(Exception exception)
		{
			var messages = FromHierarchy(exception, ex => ex.InnerException)
				.Select(ex => ex.GetType().Name + ": " + ex.Message);
			return String.Join(Environment.NewLine, messages);
		}
		#endregion
	}
}
