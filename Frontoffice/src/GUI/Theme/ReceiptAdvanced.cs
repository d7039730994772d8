/*
 * Plain data carriers for the receipt view. ReceiptLine holds one row's values, with its amounts
 * and texts kept as nullable strings. SelectedReceiptLine records which line, and which payment on
 * it, a selection points at. Two RoutedEventArgs subclasses carry a chosen receipt number or line
 * through Avalonia routed events.
 */
using Avalonia;
using Avalonia.Collections;
using Avalonia.Controls;
using Avalonia.Media;
using System;
using System.Linq;
using Avalonia.Reactive;
using Avalonia.Layout;
using Avalonia.Interactivity;

namespace Frontoffice.GUI.Theme;

public class ReceiptLine
{
    public int rule_ruleId { get; set; }
    public int rule_articleId { get; set; }
    public string rule_guid { get; set; }
    public ReceiptLineType rule_type { get; set; }
    public string? rule_amount { get; set; }
    public string? rule_description { get; set; }
    public string? rule_contents { get; set; }
    public string? rule_sale { get; set; }
    public string? rule_systemDiscountType { get; set; }
    public string? rule_discount { get; set; }
    public string? rule_nett { get; set; }
    public string? rule_total { get; set; }
    public string? rule_vatPercentage { get; set; }
    public string? rule_deposit { get; set; }
    public string? rule_removalCost { get; set; }
    public string? rule_homeCopy { get; set; }
    public bool rule_selectable { get; set; }
}

public class SelectedReceiptLine
{
    public ReceiptLineType Type;
    public string RuleGuid;
    public int RuleId;

    public string PaymentGuid; // It's a guid from a payment that was made on a rule. Ei. Statiegeldterugbetaling is the rule, and payment guid is the CASH part that it was paid in
    public int PaymentId;

    public ReceiptLine Line;
}

public class SelectSlotRoutedEventArgs : RoutedEventArgs
{
    /// <summary>
    /// Nullable, so a slot selection may arrive without a receipt number.
    /// </summary>
    public string? ReceiptNumber;
}

public class SelectLineRoutedEventArgs : RoutedEventArgs
{
    /// <summary>
    /// Nullable, so handlers must cope with an event that carries only a SelectedIndex and no line
    /// details.
    /// </summary>
    public SelectedReceiptLine? LineDetails;
    public int SelectedIndex;
}
