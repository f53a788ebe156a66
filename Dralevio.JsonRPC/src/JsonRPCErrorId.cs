/*
 * Numeric error kinds carried in error records; zero is Unknown.
 */
namespace Dralevio.JsonRPC
{
	public enum JsonRPCErrorId
	{
		Unknown = 0,
		ArgumentInvalid = 1,
		OperationFailed = 2,
		MethodOrInterfaceNotFound = 3,
		SerializationFailed = 4,
	}
}
