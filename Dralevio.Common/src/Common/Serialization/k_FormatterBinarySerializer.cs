using System;
using System.IO;
using System.Runtime.Serialization.Formatters.Binary;

namespace Dralevio.Common.Serialization
{
	/// <summary>
	/// Serializer built on BinaryFormatter; the stream carries the type, so the typed overloads need no extra format.
	/// </summary>
	public class k_FormatterBinarySerializer : IBinarySerializer
	{
		private readonly BinaryFormatter mk_Formatter = new BinaryFormatter();

		public byte[] Serialize(object ak_Value)
		{
			using (var lk_Stream = new MemoryStream())
			{
				mk_Formatter.Serialize(lk_Stream, ak_Value);
				return lk_Stream.ToArray();
			}
		}

		public byte[] Serialize(Type ak_Type, object ak_Value)
		{
			return Serialize(ak_Value);
		}

		public object Deserialize(byte[] ak_Data)
		{
			using (var lk_Stream = new MemoryStream(ak_Data))
				return mk_Formatter.Deserialize(lk_Stream);
		}

		public object Deserialize(Type ak_Type, byte[] ak_Data)
		{
			return Deserialize(ak_Data);
		}
	}
}
