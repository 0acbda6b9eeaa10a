/*
 * Platform hook for reading and setting the app's current culture.
 */
using System.Globalization;

namespace AppTrainer.Helpers
{
	public interface ILocale
	{
		CultureInfo GetCurrentCultureInfo();
		void SetLocale(CultureInfo ci);
	}
}
