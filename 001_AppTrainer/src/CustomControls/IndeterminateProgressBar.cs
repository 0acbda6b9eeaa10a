/*
 * Empty view type with no members, used as a progress bar control.
 */
using Xamarin.Forms;

namespace AppTrainer.CustomControls
{
	public class IndeterminateProgressBar : View
	{
	}
}
