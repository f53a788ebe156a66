/*
 * Creates a new serializer of type T on each call; Instance holds one shared factory per T.
 */
namespace Dralevio.Common.Serialization
{
	public class k_SerializerFactory<T> : ISerializerFactory where T : IBinarySerializer, new()
	{
		public static readonly ISerializerFactory Instance = new k_SerializerFactory<T>();

		public IBinarySerializer Create()
		{
			return new T();
		}
	}
}
