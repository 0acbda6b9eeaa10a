using Xamarin.Essentials;
using Xamarin.Forms;

namespace AppTrainer.Views
{
    /// <summary>
    /// Content Page for menu page <see cref="MenuPageDetail"/>.
    /// </summary>
    public abstract class TabContentView : ContentView
    {
        #region Constructors

        /// <summary>
        /// Initializes a new instance of the <see cref="TabContentView"/> class.
        /// </summary>
        protected TabContentView()
        {
        }

        #endregion // Constructors

        #region Properties

        /// <summary>
        /// Titele of the view.
        /// </summary>
        public string Title { get; set; }
        
        /// <summary>
        /// Icon for the view.
        /// </summary>
        public FileImageSource Icon { get; set; }

        /// <summary>
        /// Flag that refresh is rendering.
        /// </summary>
        protected bool IsRefreshing { get; set; }

        #endregion // Properties

        #region Methods

        /// <summary>
        /// Refresh the content.
        /// </summary>
        public abstract void RefreshContent();

        /// <summary>
        /// Refresh major content of page, when content is jumping in with actio slide (animation).
        /// </summary>
        public abstract void OnResume();

        #endregion // Methods
    }
}
