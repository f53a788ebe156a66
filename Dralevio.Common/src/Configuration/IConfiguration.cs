/*
 * Declares reading a configuration element by name as type T.
 */
namespace Dralevio.Configuration
{
	public interface IConfiguration
	{
		T GetElement<T>(string as_Name);
	}
}
