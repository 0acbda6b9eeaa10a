/*
 * Provides a full-width horizontal rule: a ContentView wrapping a 1-unit-high BoxView in the given
 * colour at half opacity.
 */
using Xamarin.Forms;

namespace AppTrainer.Views
{
    public class Separator : ContentView
    {
        public Separator(Color color)
        {
            BoxView separator = new BoxView {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                Color = color,
                HeightRequest = 1,
                Opacity = 0.5
            };
            
            Content = separator;
        }
    }
}
