/*
 * Platform hook exposing the app's version name and version code.
 */
namespace AppTrainer.Interfaces
{
	public interface ISystemInformation
	{
		string VersionName { get; }
		string VersionCode { get; }
	}
}
