using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using Avalonia.Controls;
using Avalonia.Data.Converters;
using Database;

namespace AvaloniaTools
{
    /// <summary>
    /// One choice of a ComboBox: the value kept and the label shown.
    /// </summary>
    public class ComboBoxItemPair
    {
        public object Value { get; set; }
        public string Label { get; set; }
    }

    /// <summary>
    /// Fills ComboBoxes with value/label pairs and selects or reads their items by value (an item's
    /// Value property, or the item itself) or by the Tag of a ComboBoxItem.
    /// </summary>
    public static class ComboBoxHelper
    {
        public static List<ComboBoxItemPair> GenerateListFromResultset(ResultSet Results, string ValueColumn, string LabelColumn)
        {
            return GenerateListFromResultset(Results, ValueColumn, LabelColumn, null);
        }

        /// <summary>
        /// With a first label, the list starts with that label for the value 0 (nothing chosen).
        /// </summary>
        public static List<ComboBoxItemPair> GenerateListFromResultset(ResultSet Results, string ValueColumn, string LabelColumn, string? FirstLabel)
        {
            List<ComboBoxItemPair> List = new List<ComboBoxItemPair>();
            if (FirstLabel != null)
            {
                List.Add(new ComboBoxItemPair { Value = 0, Label = FirstLabel });
            }

            foreach (IDictionary<string, object> Row in Results.FetchAll())
            {
                List.Add(new ComboBoxItemPair { Value = Row[ValueColumn], Label = Row[LabelColumn]?.ToString() });
            }

            return List;
        }

        public static List<ComboBoxItemPair> EmptyList(string Label)
        {
            return new List<ComboBoxItemPair> { new ComboBoxItemPair { Value = "", Label = Label } };
        }

        public static string GetSelectedItem(ComboBox ComboBox)
        {
            return ValueOf(ComboBox.SelectedItem)?.ToString();
        }

        public static string GetSelectedTag(ComboBox ComboBox)
        {
            return (ComboBox.SelectedItem as Control)?.Tag?.ToString();
        }

        public static void SelectByItem(ComboBox ComboBox, object Value)
        {
            object? Item = FindByValue(ComboBox, Value);
            if (Item != null)
            {
                ComboBox.SelectedItem = Item;
            }
        }

        public static void SelectByTag(ComboBox ComboBox, object Tag)
        {
            object? Item = ComboBox.Items.FirstOrDefault(Item => (Item as Control)?.Tag?.ToString() == Tag?.ToString());
            if (Item != null)
            {
                ComboBox.SelectedItem = Item;
            }
        }

        internal static object? FindByValue(ComboBox ComboBox, object Value)
        {
            return ComboBox.Items.FirstOrDefault(Item => ValueOf(Item)?.ToString() == Value?.ToString());
        }

        internal static object? ValueOf(object? Item)
        {
            return Item?.GetType().GetProperty("Value") is { } Property ? Property.GetValue(Item) : Item;
        }
    }

    /// <summary>
    /// Binds a ComboBox's SelectedItem to a value: ConverterParameter is the ComboBox, whose item
    /// with that value is selected; the chosen item's value goes back as the bound type.
    /// </summary>
    public class ComboBoxValue : IValueConverter
    {
        public object Convert(object Value, Type TargetType, object Parameter, CultureInfo Culture)
        {
            return ComboBoxHelper.FindByValue((ComboBox)Parameter, Value);
        }

        public object ConvertBack(object Value, Type TargetType, object Parameter, CultureInfo Culture)
        {
            object? Result = ComboBoxHelper.ValueOf(Value);
            if (Result == null || TargetType.IsInstanceOfType(Result))
            {
                return Result;
            }

            return System.Convert.ChangeType(Result, Nullable.GetUnderlyingType(TargetType) ?? TargetType, CultureInfo.InvariantCulture);
        }
    }
}
