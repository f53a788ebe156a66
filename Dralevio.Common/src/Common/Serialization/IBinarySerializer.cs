/*
 * Declares a byte-array serializer, with untyped and type-given overloads, and a factory that
 * creates serializers.
 */
using System;

namespace Dralevio.Common.Serialization
{
	public interface IBinarySerializer
	{
		byte[] Serialize(object ak_Value);
		byte[] Serialize(Type ak_Type, object ak_Value);
		object Deserialize(byte[] ak_Data);
		object Deserialize(Type ak_Type, byte[] ak_Data);
	}

	public interface ISerializerFactory
	{
		IBinarySerializer Create();
	}
}
