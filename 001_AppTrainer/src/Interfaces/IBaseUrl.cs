/*
 * Platform hook that returns a base URL string.
 */
namespace AppTrainer.Interfaces
{
	public interface IBaseUrl
	{
		string Get();
	}
}
