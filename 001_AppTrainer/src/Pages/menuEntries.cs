/*
 * Two bindable menu-item models, each holding a name, an icon name and a color parsed from a hex
 * string. Each raises PropertyChanged only when a property's value actually changes, so bound
 * views refresh. Both classes share the same data and logic but expose it under different property
 * names, so bindings must use the Additional-prefixed names for the second class.
 */
using System.Reactive;
using System.Reactive.Linq;
using Xamarin.Forms;
using AppTrainer;
using System.ComponentModel;
using CarouselView.FormsPlugin.Abstractions;

namespace AppTrainer.Pages
{
    public class menuEntries : INotifyPropertyChanged
    {

        private string entryName;
        private string entryIconName;
        private Color entryColor;

        public menuEntries(string name, string iconName, string color)
        {
            this.entryName = name;
            this.entryIconName = iconName;
            // Color.FromHex parses the string. The constructor writes fields directly, so
            // construction never raises PropertyChanged.
            this.entryColor = Color.FromHex(color);
        }
        /// <summary>
        /// Gets/sets the EntryName
        /// </summary>
        public string EntryName
        {
            get { return entryName; }
            set
            {
                // The inequality check skips the event when the same value is reassigned, which
                // avoids redundant view refreshes. Strings compare by content here.
                if (entryName != value)
                {
                    entryName = value;
                    // The string passed must match the public property name, not the field name,
                    // because bindings look up the changed property by this text. Renaming the
                    // property without this string stops updates.
                    RaisedOnPropertyChanged("EntryName");
                }
            }
        }
        /// <summary>
        /// Gets/sets the EntryColor
        /// </summary>
        public Color EntryColor
        {
            get { return entryColor; }
            set
            {
                // Color is a struct compared by its component values, so assigning an equal color
                // raises nothing.
                if (entryColor != value)
                {
                    entryColor = value;
                    RaisedOnPropertyChanged("EntryColor");
                }
            }
        }
        /// <summary>
        /// Gets/sets the EntryIconName
        /// </summary>
        public string EntryIconName
        {
            get { return entryIconName; }
            set
            {
                if (entryIconName != value)
                {
                    entryIconName = value;
                    RaisedOnPropertyChanged("EntryIconName");
                }
            }
        }
        public event PropertyChangedEventHandler PropertyChanged;

        public void RaisedOnPropertyChanged(string _PropertyName)
        {
            // With no subscribers the event field is null, and invoking it would throw
            // NullReferenceException.
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(_PropertyName));
            }
        }

    }
    public class AdditionalmenuEntries : INotifyPropertyChanged
    {
        private string entryName;
        private string entryIconName;
        private Color entryColor;

        /// <summary>
        /// Identical to menuEntries' constructor: it sets fields without notification.
        /// </summary>
        public AdditionalmenuEntries(string name, string iconName, string color)
        {
            this.entryName = name;
            this.entryIconName = iconName;
            this.entryColor = Color.FromHex(color);
        }
        public Color AdditionalEntryColor
        {
            get { return entryColor; }
            set
            {
                if (entryColor != value)
                {
                    entryColor = value;
                    // The event names AdditionalEntryColor, so bindings to this class must use the
                    // prefixed property names.
                    RaisedOnPropertyChanged("AdditionalEntryColor");
                }
            }
        }      
        public string AdditionalEntryName
        {
            get { return entryName; }
            set
            {
                if (entryName != value)
                {
                    entryName = value;
                    RaisedOnPropertyChanged("AdditionalEntryName");
                }
            }
        }
        public string AdditionalEntryIconName
        {
            get { return entryIconName; }
            set
            {
                if (entryIconName != value)
                {
                    entryIconName = value;
                    RaisedOnPropertyChanged("AdditionalEntryIconName");
                }
            }
        }
        public event PropertyChangedEventHandler PropertyChanged;

        public void RaisedOnPropertyChanged(string _PropertyName)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(_PropertyName));
            }

        }
    }
}
