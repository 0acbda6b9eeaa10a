/*
 * Provides a borderless close button by configuring an eSDefaultIconButton with the close icon and
 * zero padding, and forwards a command to it.
 */
using System.Windows.Input;
using Xamarin.Essentials;
using Xamarin.Forms;
using Syncfusion.XForms.Buttons;

namespace AppTrainer.Elements.Buttons
{
    public class eSCloseButton: ContentView
    {

        /// <summary>
        /// The change callback writes a bound command straight to the inner button's Command.
        /// </summary>
        public static readonly BindableProperty CommandProperty = BindableProperty.Create(
            propertyName: nameof(Command),
            returnType: typeof(ICommand),
            declaringType: typeof(eSDefaultIconButton),
            defaultValue: null,
            propertyChanged: (bindable, oldValue, newValue) => ((eSCloseButton)bindable).button.Command = (ICommand)newValue,
            defaultBindingMode: BindingMode.TwoWay);      
        
        private eSDefaultIconButton button;

        public ICommand Command
        {
            set
            {
                button.Command = value;
            }
        }

        public eSCloseButton()
        {
            button = new eSDefaultIconButton
            {
                HasBorder = false,
                CustomPadding = new Thickness(0), 
                CustomIconMargin = new Thickness(7,5,2,0),
                HorizontalOptions = LayoutOptions.EndAndExpand,
                ImageSourceLightMode = App.AppConfiguration.AppStyle.Icons.Close_Black.Name, 
                ImageSourceDarkMode = App.AppConfiguration.AppStyle.Icons.Close_Black.Name 
            };

            Content = button;
        }

    }
}
