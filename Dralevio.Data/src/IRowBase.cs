/*
 * Implementers expose one read-only key, typed as object, through this interface.
 */
namespace Dralevio.Data
{
	public interface IRowBase
	{
		object _Key { get; }
	}
}
