using Xamarin.Forms;

namespace AppTrainer.Helpers
{
    public static class GridExtensions
    {
        /// <summary>
        /// Adds the view at the given row and column, spanning rowSpan rows and columnSpan columns.
        /// </summary>
        public static void AddChild(this Grid grid, View view, int row, int column, int rowSpan = 1, int columnSpan = 1)
        {
            Grid.SetRow(view, row);
            Grid.SetColumn(view, column);
            Grid.SetRowSpan(view, rowSpan);
            Grid.SetColumnSpan(view, columnSpan);
            grid.Children.Add(view);
        }
    }
}
