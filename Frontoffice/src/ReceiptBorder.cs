/*
 * Builds a receipt frame: a Border holding a three-row grid whose bottom row shows a
 * resource-supplied label beside an empty TextBlock named InputRule.
 */
using Avalonia;
using Avalonia.Controls;
using Avalonia.Input;
using Avalonia.Interactivity;
using Avalonia.Layout;
using Avalonia.Media;

namespace Frontoffice
{
    public class ReceiptBorder : Border
    {
        Grid Grid;

        public ReceiptBorder()
        {
            Grid = new Grid() { RowDefinitions = RowDefinitions.Parse("Auto,*,Auto") };
            // Must run after the grid is created, because AddInputRule adds its panel to Grid.
            this.AddInputRule();
            this.Child = Grid;
        }

        void AddInputRule()
        {
            var InputPanel = new StackPanel() { Orientation = Orientation.Horizontal };
            InputPanel.Children.Add(new TextBlock() { Text = Application.Current.FindResource("ReceiptBorder_Input").ToString() });
            InputPanel.Children.Add(new TextBlock() { Name = "InputRule" });
            Grid.SetColumn(InputPanel, 0);
            // Row 2 is the last Auto row, so the panel sits below the star-sized middle row.
            Grid.SetRow(InputPanel, 2);
            Grid.Children.Add(InputPanel);
        }
    }
}
