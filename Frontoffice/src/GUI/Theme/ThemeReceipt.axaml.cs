using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

using Avalonia;
using Avalonia.Collections;
using Avalonia.Interactivity;
using Avalonia.Controls;
using Avalonia.Controls.Primitives;
using Avalonia.Controls.Converters;
using Avalonia.Controls.Presenters;
using Avalonia.Controls.Templates;
using Avalonia.Data;
using Avalonia.Layout;
using Avalonia.Media;
using Avalonia.Styling;
using Avalonia.Threading;
using Avalonia.VisualTree;
using Avalonia.LogicalTree;

using NP.Utilities;

using AvaloniaTools;

using CheckoutCore;
using CheckoutCore.DAO;

namespace Frontoffice.GUI.Theme;

/// <summary>
/// A receipt viewer
/// </summary>
public partial class ThemeReceipt : TemplatedControl {
  private StackPanel? SlotButtons;
  private DataGrid? ReceiptLines;
  private List<string>? ReceiptVisibleColumns;
  private ThemeReceiptTotals? ReceiptTotals;
  private bool ApplyScrollFix;

  #region Properties

  /// <summary>
  /// Gets or sets the background color of the active slot button
  /// </summary>
  public IBrush SlotColor {
    get { return GetValue(SlotColorProperty); }
    set { SetValue(SlotColorProperty, value); }
  }

  public static readonly StyledProperty<IBrush> SlotColorProperty =
      AvaloniaProperty.Register<ThemeReceipt, IBrush>(nameof(SlotColor), Brushes.Transparent);

  /// <summary>
  /// Gets or sets the background color of the inactive slot button
  /// </summary>
  public IBrush SlotColorInactive {
    get { return GetValue(SlotColorInactiveProperty); }
    set { SetValue(SlotColorInactiveProperty, value); }
  }

  public static readonly StyledProperty<IBrush> SlotColorInactiveProperty =
      AvaloniaProperty.Register<ThemeReceipt, IBrush>(nameof(SlotColorInactive), Brushes.Gray);

  /// <summary>
  /// Gets or sets the backgorund color of the highlight
  /// </summary>
  public IBrush HighlightBackground {
    get { return GetValue(HighlightBackgroundProperty); }
    set { SetValue(HighlightBackgroundProperty, value); }
  }

  public static readonly StyledProperty<IBrush> HighlightBackgroundProperty =
      AvaloniaProperty.Register<ThemeReceipt, IBrush>(nameof(HighlightBackground));

  /// <summary>
  /// Gets or sets the forground color of the highlight
  /// </summary>
  public IBrush HighlightForeground {
    get { return GetValue(HighlightForegroundProperty); }
    set { SetValue(HighlightForegroundProperty, value); }
  }

  public static readonly StyledProperty<IBrush> HighlightForegroundProperty =
      AvaloniaProperty.Register<ThemeReceipt, IBrush>(nameof(HighlightForeground));

  /// <summary>
  /// Gets or sets whether the slot buttons are visible
  /// </summary>
  public bool Slots {
    get { return GetValue(SlotsProperty); }
    set { SetValue(SlotsProperty, value); }
  }

  public static readonly StyledProperty<bool> SlotsProperty =
      AvaloniaProperty.Register<ThemeReceipt, bool>(nameof(Slots), true);

  /// <summary>
  /// Gets or sets whether to automatically scroll to the bottom when new content is loaded
  /// </summary>
  public bool AutoScroll {
    get { return GetValue(AutoScrollProperty); }
    set { SetValue(AutoScrollProperty, value); }
  }

  public static readonly StyledProperty<bool> AutoScrollProperty =
      AvaloniaProperty.Register<ThemeReceipt, bool>(nameof(AutoScroll), true);

  /// <summary>
  /// Gets or sets the name of the receipt totals control
  /// </summary>
  public string? Totals {
    get { return GetValue(TotalsProperty); }
    set { SetValue(TotalsProperty, value); }
  }

  public static readonly StyledProperty<string?> TotalsProperty =
      AvaloniaProperty.Register<ThemeReceipt, string?>(nameof(Totals));

  #endregion


  #region Events

  /// <summary>
  /// Triggers when the add slot has been clicked
  /// </summary>
  public event EventHandler<RoutedEventArgs> AddSlot {
    add { AddHandler(AddSlotEvent, value); }
    remove { RemoveHandler(AddSlotEvent, value); }
  }

  public static readonly RoutedEvent<RoutedEventArgs> AddSlotEvent =
      RoutedEvent.Register<OnScreenKeyBoard, RoutedEventArgs>(nameof(AddSlot), RoutingStrategies.Bubble);

  private void SlotAdd_Click(Object Sender, RoutedEventArgs EventArgs) {
    RaiseEvent(new RoutedEventArgs { RoutedEvent = AddSlotEvent });
  }

  /// <summary>
  /// Triggers when a slot has been selected (so the receipt can be locked)
  /// </summary>
  public event EventHandler<SelectSlotRoutedEventArgs> SelectSlot {
    add { AddHandler(SelectSlotEvent, value); }
    remove { RemoveHandler(SelectSlotEvent, value); }
  }

  public static readonly RoutedEvent<SelectSlotRoutedEventArgs> SelectSlotEvent =
      RoutedEvent.Register<OnScreenKeyBoard, SelectSlotRoutedEventArgs>(nameof(SelectSlot), RoutingStrategies.Bubble);

  /// <summary>
  /// Triggers when a receipt line has been selected
  /// </summary>
  public event EventHandler<SelectLineRoutedEventArgs> SelectedLine {
    add { AddHandler(SelectedLineEvent, value); }
    remove { RemoveHandler(SelectedLineEvent, value); }
  }

  public static readonly RoutedEvent<SelectLineRoutedEventArgs> SelectedLineEvent =
      RoutedEvent.Register<OnScreenKeyBoard, SelectLineRoutedEventArgs>(nameof(SelectedLine), RoutingStrategies.Bubble);

  #endregion


  #region Methods

  /// <summary>
  /// Constructor
  /// </summary>
  public ThemeReceipt() {
    TemplateApplied += OnTemplateApplied;
  }

  /// <summary>
  /// Takes the template parts (SlotButtons, SlotAdd, ReceiptLines) that the slot and line
  /// methods wait for.
  /// </summary>
  private void OnTemplateApplied(Object? Sender, TemplateAppliedEventArgs Args) {
    Args.NameScope.Find<Button>("SlotAdd")!.Click += SlotAdd_Click;
    ReceiptLines = Args.NameScope.Find<DataGrid>("ReceiptLines");
    ReceiptLines!.ItemsSource = new AvaloniaList<ReceiptLine>();
    ReceiptLines.SelectionChanged += ReceiptSelectionChanged;
    SlotButtons = Args.NameScope.Find<StackPanel>("SlotButtons");
  }

  /// <summary>
  /// Triggered when the selection of the receipt has changed.
  /// 
  /// To ensure a complete rule is selected it calls SelectCompleteRule and 
  /// then raises a SelectLineRoutedEvent event.
  /// </summary>
  /// <param name="Sender">Event sender</param>
  /// <param name="Args">Event args</param>
  public void ReceiptSelectionChanged(Object Sender, SelectionChangedEventArgs Args) {
    SelectCompleteRule();
    // SelectedIndex is read after SelectCompleteRule, so it reports the rule row of the group, not
    // the row that was clicked.
    RaiseEvent(new SelectLineRoutedEventArgs {
      RoutedEvent = SelectedLineEvent,
      LineDetails = GetSelection(),
      SelectedIndex = ReceiptLines!.SelectedIndex
    });
  }

  /// <summary>
  /// Update the receipt columns based on the received details.
  /// 
  /// Sets the visibilty of the columns and indicates the width and 
  /// index to display the column
  /// </summary>
  /// <param name="Columns">Details per known column</param>
  public async Task UpdateReceiptColumns(POSConfigurationsReceiptColumnsDAO[] Columns) {
    // Wait for the render of the data grid
    while (ReceiptLines == null) {
      await Task.Delay(100);
    }

    // Fix center alignment issue
    foreach (var Header in ReceiptLines.GetVisualDescendants().OfType<DataGridColumnHeader>().ToArray()) {
      Header.GetVisualDescendants().OfType<Grid>().DoForEach(Grid => Grid.HorizontalAlignment = HorizontalAlignment.Stretch);
    }

    // Determine all visible columns
    ReceiptVisibleColumns = new();
    foreach (var Column in ReceiptLines.Columns) {     
      // Grid columns are matched to configuration through SortMemberPath. The first configuration
      // entry with an equal column_column wins. Columns with no entry are hidden.
      POSConfigurationsReceiptColumnsDAO? Details = ReceiptColumnDetails(Columns, Column.SortMemberPath!);
      if (Details != null) {
        Column.IsVisible = true;
        // column_priority is 1-based. Priority 3 gives display index 2. A priority above the
        // column count, such as 12 with 8 columns, falls back to 0.
        Column.DisplayIndex = Details.column_priority > ReceiptLines.Columns.Count ? 0 : Details.column_priority - 1;
        Column.Width = new DataGridLength(Details.column_width, DataGridLengthUnitType.Star);

        // GenerateRule reads this list. When a deposit, removal cost, home copy or discount column
        // is visible, the value stays in that column and no separate row is added under the rule.
        ReceiptVisibleColumns.Add(Details.column_column);
      } else {
        Column.IsVisible = false;
      } 
    }
  }


  private POSConfigurationsReceiptColumnsDAO? ReceiptColumnDetails(POSConfigurationsReceiptColumnsDAO[] Columns, string ColumnName) {
    foreach (var Item in Columns) {
      if (Item.column_column == ColumnName) {
        return Item;
      }
    }
    return null;
  }

  /// <summary>
  /// Sets all receipt slot buttons to match the receipt number of the provided list.
  /// </summary>
  /// <param name="Receipts">List of receipt numbers</param>
  /// <returns>Task</returns>
  public async Task SetSlots(string[] Receipts) {
    while (SlotButtons == null) {
      await Task.Delay(100);
    }

    // Slots are rebuilt from scratch. Each button captures its own receipt number for the
    // SelectSlot event and keeps it in Tag so SetActiveReceipt can find it.
    SlotButtons.Children.Clear();
    foreach (var Receipt in Receipts) {
      Button Slot = new() {
        Content = Receipt,
        Tag = Receipt,
        Classes = { "Slot" }
      };
      Slot.Click += (Sender, Args) => {
        RaiseEvent(new SelectSlotRoutedEventArgs {
          RoutedEvent = SelectSlotEvent,
          ReceiptNumber = Receipt
        });
      };

      SlotButtons.Children.Add(Slot);
    }
  }

  /// <summary>
  /// Checks if there are any lines available
  /// </summary>
  /// <returns>False if there are none</returns>
  public Boolean HasLines() {
    return ((AvaloniaList<ReceiptLine>)ReceiptLines!.ItemsSource).Count > 0;
  }

  /// <summary>
  /// Checks if a line has been selected
  /// </summary>
  /// <returns>False if none have been selected</returns>
  public Boolean HasSelection() {
    return ReceiptLines!.SelectedItems.Count > 0;
  }

  /// <summary>
  /// Returns the details of the selection of the receipt
  /// </summary>
  /// <returns>Selection details</returns>
  public SelectedReceiptLine? GetSelection() {
    if (ReceiptLines!.SelectedItem == null) {
      return null;
    }
    // Items always hold ReceiptLine objects, because Reset and AddLine only ever store those.
    ReceiptLine Line = (ReceiptLine)ReceiptLines!.SelectedItem!;
    // Order and manual discounts, subtotals and totals carry only the line (MainWindow.Correction
    // tells a subtotal and a total by their type). Payments report their guid and id as payment
    // fields. Every other type is reported as a Rule, including text and linked rows.
    return Line.rule_type switch {
      ReceiptLineType.OrderDiscount or ReceiptLineType.ManualDiscount or ReceiptLineType.Subtotal or ReceiptLineType.Total => new SelectedReceiptLine {
        Type = Line.rule_type,
        Line = Line
      },
      ReceiptLineType.Payment => new SelectedReceiptLine {
        Type = Line.rule_type,
        PaymentGuid = Line.rule_guid,
        PaymentId = Line.rule_ruleId,
        Line = Line
      },
      _ => new SelectedReceiptLine {
        Type = ReceiptLineType.Rule,
        RuleGuid = Line.rule_guid,
        RuleId = Line.rule_ruleId,
        Line = Line
      },
    };
  }


  /// <summary>
  /// If the Totals property is not null it scans all controls going up from the logical parents
  /// to find the Window and scans that for a Totals control with the requested name.
  /// 
  /// The totals control is cached in ReceiptTotals once found.
  /// </summary>
  private void FindReceiptTotals() {
    // Searches only when a name is set and nothing is cached yet. Only the first Window ancestor
    // is searched. If no control with that name is found, the field stays null and the search runs
    // again on the next receipt.
    if (Totals != null && ReceiptTotals == null) {
      StyledElement? LookingOutsideWindow = this.Parent;
      while (LookingOutsideWindow != null) {
        if (LookingOutsideWindow is Window) {
          ReceiptTotals = ((Window)LookingOutsideWindow).Find<ThemeReceiptTotals>(Totals);
          break;
        }
        LookingOutsideWindow = LookingOutsideWindow.Parent;
      }
    }
  }

  /// <summary>
  /// Displays the provided receipt in the receipt viewer (only those parts
  /// which are actually set).
  /// </summary>
  /// <param name="Receipt">The receipt</param>
  /// <returns>Task</returns>
  public async Task SetActiveReceipt(OrdersDAO Receipt) {
    // Give the elements a moment to render
    while (ReceiptLines == null || ReceiptVisibleColumns == null) {
      await Task.Delay(100);
    }
    foreach (Button Button in SlotButtons!.Children) {
      // Replaces the button's class list with only "Active" or nothing. The button whose Tag
      // equals the receipt number is highlighted.
      Button.Classes.Replace(Classes.Parse(Button.Tag!.ToString()! == Receipt.order_receiptNumber ? "Active" : ""));
    }

    FindReceiptTotals();
    Reset();

    // Prepare for last line scrollfix
    ApplyScrollFix = true;

    // Generate all parts
    if (Receipt.order_parts.Count == 0) {
      return;
    }
    for (int Idx = 0; Idx < Receipt.order_parts.Count; Idx++) {
      // Only the last part can be selected, and only while the order is not locked. All earlier
      // parts are shown read-only.
      GeneratePart(Receipt.order_parts[Idx], Receipt.order_locked != "Y" && Idx == Receipt.order_parts.Count - 1);
    }

    // Check if there were any rules actually added otherwise stop here.
    if (((AvaloniaList<ReceiptLine>)ReceiptLines.ItemsSource).Count == 0) {
      return;
    }

    // Generate totals

    // Check if the order itself has it's own discount
    if (Receipt.order_discountAmount > 0) {
      GenerateOrderDiscount(Receipt.order_discountType ?? "", Receipt.order_discountAmount ?? 0.0, Receipt.order_totals.total_extraDiscount ?? 0.0);
    }

    // Generate total deposit
    if (Receipt.order_totals.total_deposit > 0) {
      GenerateTotalDeposit(Receipt.order_totals.total_deposit ?? 0.0);
    }

    // Generate total removal cost
    if (Receipt.order_totals.total_removalCost > 0) {
      GenerateTotalRemovalCost(Receipt.order_totals.total_removalCost ?? 0.0);
    }

    // Generate total homecopy
    if (Receipt.order_totals.total_homecopy > 0) {
      GenerateTotalHomeCopy(Receipt.order_totals.total_homecopy ?? 0.0);
    }

    // Generate total VAT if excluded
    if (Receipt.order_vatType == "EXCLUDE") {
      GenerateTotalVAT(Receipt.order_totals.total_vat ?? 0.0);
    }

    // Generate total
    GenerateTotal(Application.Current!.FindResource("Receipt_Total")!.ToString()!, Receipt.order_totals.total_pay ?? 0.0, Receipt.order_locked == "Y" && Receipt.order_payments.Count == 0);
    if (Receipt.order_locked == "Y") {
      // A rounded total row is shown only on a locked order that uses currency rounding and has no
      // payments yet.
      if (Receipt.order_currencyRounding != 0.0 && Receipt.order_payments.Count == 0) {
        GenerateTotalRounding(Application.Current!.FindResource("Receipt_TotalRounded")!.ToString()!, Receipt.order_totals.total_payRounded ?? 0.0, Receipt.order_locked == "Y" && Receipt.order_payments.Count == 0);
      }

      // Generate payments
      foreach (var Payment in Receipt.order_payments) {
        GeneratePayment(Payment);
      }

      // If part overpaid (or payment made) generate remaning and remaining rounded
      if (Receipt.order_payments.Count > 0) {
        if (Receipt.order_totals.total_remaining > 0) {
          GenerateTotal(Application.Current!.FindResource("Receipt_Remaining")!.ToString()!, Receipt.order_totals.total_remaining ?? 0.0, Receipt.order_locked == "Y" && Receipt.order_payments.Count == 0);
          if (Receipt.order_currencyRounding != 0.0 && Receipt.order_payments.Count >= 1) {
            GenerateTotalRounding(Application.Current!.FindResource("Receipt_RemainingRounded")!.ToString()!, Receipt.order_totals.total_remainingRounded ?? 0.0, Receipt.order_locked == "Y" && Receipt.order_payments.Count == 0);
          }
        }
      }
    }

    // Generate customer details
    if (Receipt.order_relationType != "ANONYMOUS") {
      GenerateCustomerDetails(Receipt);
    }

    if (ReceiptTotals != null) {
      ReceiptTotals.UpdateTotals(Receipt, HasLines());
    }

    // Add line to force-display the last line of the receipt, something weird with dataviewer
    AddLine(new ReceiptLine {
      rule_selectable = true,
      rule_description = " ",
      rule_type = ReceiptLineType.ScrollFix
    });

    // Select the last line
    ReceiptLines.SelectedIndex = ((AvaloniaList<ReceiptLine>)ReceiptLines.ItemsSource).Count - 1;

    // The scroll runs on the UI thread after a short pause on a separate thread, so the grid has
    // laid out the new rows first. The selection then moves back to the last selectable rule.
    new Thread(() => {
      // We have to wait a moment to even be able to scroll to the bottom
      Thread.Sleep(10);
      Dispatcher.UIThread.InvokeAsync(() => {
        ReceiptLines.ScrollIntoView(ReceiptLines.SelectedItem, null);
        ApplyScrollFix = false;

        // Select the last selectable rule instead of the scroll fix
        ReceiptLines.SelectedIndex = GetLastSelectableRuleIndex();
        SelectCompleteRule();
      }, DispatcherPriority.Normal);
    }).Start();
  }

  /// <summary>
  /// Checks if the provided index is a selectable receipt rule and selects that rule
  /// </summary>
  /// <param name="Idx">Index</param>
  public void SelectRuleIdx(int Idx) {
    // Negative indexes are not rejected here. Indexes at or past the end are ignored.
    if (ReceiptLines != null && Idx < ((AvaloniaList<ReceiptLine>)ReceiptLines.ItemsSource).Count) {
      ReceiptLines.SelectedIndex = Idx;
      SelectCompleteRule();
    }
  }

  /// <summary>
  /// Selects the rule including all the potential lines for the selection.
  /// 
  /// This will select:
  /// - The rule itself (to indicate it actually has been selected)
  /// 
  /// - All possible optionals related to the rule such as:
  ///   - Linked deposit
  ///   - Linked removal cost
  ///   - Linked homecopy
  ///   - Manual discounts
  ///   - Extra descriptions
  ///   - Serials
  /// </summary>
  public void SelectCompleteRule() {
    int Idx = ReceiptLines!.SelectedIndex;
    // ApplyScrollFix is set while SetActiveReceipt still has the trailing scroll-fix row selected.
    // Returning here keeps that row from being widened into a rule group. The deferred UI step
    // clears the flag before it selects the real rule.
    if (Idx == -1 || ApplyScrollFix) {
      return;
    }

    // Select entire rule
    AvaloniaList<ReceiptLine> Lines = (AvaloniaList<ReceiptLine>)ReceiptLines.ItemsSource!;

    // Ignore selection changes to custom text lines
    if (Lines[Idx].rule_type == ReceiptLineType.Text && Lines[Idx].rule_selectable) {
      return;
    }
    // Ignore selection changes to subtotals
    if (Lines[Idx].rule_type == ReceiptLineType.Subtotal && Lines[Idx].rule_selectable) {
      return;
    }
    // Ignore selection changes to totals
    if (Lines[Idx].rule_type == ReceiptLineType.Total && Lines[Idx].rule_selectable) {
      return;
    }
    // Ignore selection changes to payments
    if (Lines[Idx].rule_type == ReceiptLineType.Payment) {
      return;
    }

    // Walks back from a linked row to the Rule row that owns it. If no Rule row lies above, the
    // walk stops at index 0 and that row is tested instead.
    while (Lines[Idx].rule_type != ReceiptLineType.Rule && Idx > 0) {
      Idx--;
    }
    // A locked owner is never selected. The selection moves to the last selectable Rule or Text
    // row and the call repeats. If there is none, the index is -1 and the repeated call returns at
    // the first check, so this ends.
    if (!Lines[Idx].rule_selectable) {
      ReceiptLines.SelectedIndex = GetLastSelectableRuleIndex();
      SelectCompleteRule();
      return;
    }

    int LastLine = Idx;
    // Extends the group only over the rows that directly follow the rule and have one of these
    // types. It stops at the first row of any other type or at the end of the list.
    while (Lines.Count > (LastLine + 1) && (new ReceiptLineType[] {
      ReceiptLineType.Deposit,
      ReceiptLineType.HomeCopy,
      ReceiptLineType.RemovalCost,
      ReceiptLineType.ManualDiscount,
      ReceiptLineType.ExtraDescription,
      ReceiptLineType.Serial
    }.Contains(Lines[LastLine + 1].rule_type))) {
      LastLine++;
    }

    // Fill the selection
    ReceiptLines.SelectedIndex = Idx;
    for (int LineIdx = Idx + 1; LineIdx <= LastLine; LineIdx++) {
      ReceiptLines.SelectedItems.Add(Lines[LineIdx]);
    }
  }

  /// <summary>
  /// Generates a part based on the found rules, linked lines of rules, discounts, totals, notes, serials etc
  /// </summary>
  /// <param name="Part">Part to generate</param>
  /// <param name="Selectable">Whether the part is still selectable</param>
  private void GeneratePart(OrdersPartsDAO Part, Boolean Selectable) {
    Boolean RulesPresent = false;

    foreach (var Rule in Part.part_rules) {
      // Rules with a zero amount are not shown. A part made only of such rules gets no subtotal
      // row either.
      if (Rule.rule_amount != 0) { // Exclude mistakes
        GenerateRule(Rule, Selectable && Part.part_locked != "Y");
        RulesPresent = true;
      }
    }

    // Generate subtotal if there were any rules
    if (RulesPresent) {
      GenerateSubtotalRule(Part.part_subtotals, Part.part_locked == "Y" & Selectable);
    }
  }

  /// <summary>
  /// Generates a rule including its linked lines, discounts, extra descriptions, serials etc
  /// </summary>
  /// <param name="Rule">Rule to generate</param>
  /// <param name="Selectable">Whether the rule is still selectable</param>
  private void GenerateRule(OrdersRulesDAO Rule, Boolean Selectable) {
    // TEXT rules become a single free-text row, with no amount columns and no linked rows.
    if (Rule.rule_type == "TEXT") {
      GenerateTextRule(Rule, Selectable);
      return;
    }

    String DiscountText = FormatDiscount(Rule);
    AddLine(new ReceiptLine {
      rule_guid = Rule.rule_guid,
      rule_articleId = Rule.rule_articleId ?? 0,
      rule_selectable = Selectable,
      rule_type = ReceiptLineType.Rule,
      rule_amount = Rule.rule_amount.ToString() + "x",
      rule_description = Rule.rule_description ?? "",
      rule_contents = (Rule.rule_boxId > 0 ? Rule.rule_box + " / " + Rule.rule_package + " " + Rule.rule_boxContents + "x" + Rule.rule_contents + " " + Rule.rule_contentsUnit : Rule.rule_package + " " + Rule.rule_contents + " " + Rule.rule_contentsUnit).Trim(),
      rule_sale = Currencies.Format(Rule.rule_brutt ?? 0.0),
      rule_nett = Currencies.Format(Rule.rule_nett ?? 0.0),
      rule_total = Currencies.Format(Rule.rule_total ?? 0.0),
      rule_systemDiscountType = Rule.rule_systemDiscountDiscountId > 0 ? "DISCOUNT" : "CONDITION",
      rule_discount = DiscountText,
      rule_deposit = Currencies.Format(Rule.rule_totalDeposit ?? 0.0),
      rule_removalCost = Currencies.Format(Rule.rule_totalRemovalCost ?? 0.0),
      rule_homeCopy = Currencies.Format(Rule.rule_totalHomecopy ?? 0.0),
      rule_vatPercentage = Rule.rule_vatPercentage + "%",
    });

    // "Pseudo lines"
    if (DiscountText.Length > 0 && !ReceiptVisibleColumns!.Contains("rule_discount")) {
      GenerateSystemDiscountRule(Rule, DiscountText);
    }
    if (Rule.rule_depositId > 0 && !ReceiptVisibleColumns!.Contains("rule_deposit")) {
      GenerateLinkedDeposit(Rule);
    }
    if (Rule.rule_removalCost > 0.0 && !ReceiptVisibleColumns!.Contains("rule_removalCost")) {
      GenerateLinkedRemovalCost(Rule);
    }
    if (Rule.rule_homeCopyId > 0 && !ReceiptVisibleColumns!.Contains("rule_homeCopy")) {
      GenerateLinkedHomeCopy(Rule);
    }
    foreach (var ExtraDescription in Rule.rule_extraDescriptions) {
      GenerateExtraDescriptionRule(ExtraDescription);
    }
    foreach (var Serial in Rule.rule_serials) {
      GenerateSerialRule(Serial);
    }
    foreach (var ManDiscount in Rule.rule_discounts) {
      GenerateManualDiscount(ManDiscount);
    }
  }

  private String FormatDiscount(OrdersRulesDAO Rule) {
    // A rule with neither a discount id nor a condition id, whether null or 0, has no discount
    // text, so no discount row is added for it.
    if ((Rule.rule_systemDiscountDiscountId ?? 0) == 0 && (Rule.rule_systemDiscountConditionId ?? 0) == 0) {
      return "";
    }

    String Type = "";
    switch (Rule.rule_systemDiscountType) {
      case "FIXEDAMOUNT":
        Type = Application.Current!.FindResource("Receipt_Discount_FixedPrice")!.ToString()!;
        break;
      case "AMOUNTDISCOUNT":
        Type = Application.Current!.FindResource("Receipt_Discount_Amount")!.ToString()!.Replace("%1",
                                                    Currencies.Format(Rule.rule_systemDiscountY.GetValueOrDefault()));
        break;
      case "PERCENTAGEDISCOUNT":
        Type = Application.Current!.FindResource("Receipt_Discount_Percentage")!.ToString()!.Replace("%1",
                                                    Rule.rule_systemDiscountY.GetValueOrDefault().ToString("#.##") + "%");
        break;
      case "AMOUNTRAISE":
      case "PERCENTAGERAISE":
        Type = Application.Current!.FindResource("Receipt_Discount_Raise")!.ToString()!;
        break;
    }

    String Conditional = "";
    // The condition text is left out only for the plain case "AMOUNT" with a quantity of 1, which
    // means a discount per single item.
    if (Rule.rule_systemDiscountTypeX != "AMOUNT" || Rule.rule_systemDiscountX != 1) {
      Conditional = Application.Current!.FindResource("Receipt_Discount_Conditional")?.ToString() + " ";
      switch (Rule.rule_systemDiscountTypeX) {
        case "AMOUNT":
          // An amount condition is counted in boxes when the rule has a box, otherwise in
          // packages.
          Conditional += Rule.rule_systemDiscountX.ToString() + " " + (Rule.rule_boxId > 0 ? Rule.rule_box : Rule.rule_package);
          break;
        case "CONTENTS":
          Conditional += Rule.rule_systemDiscountX.ToString() + " " + Rule.rule_systemDiscountTypeXUnit;
          break;
        case "PRICE":
          Conditional += Currencies.Format(Rule.rule_systemDiscountX.GetValueOrDefault()) + " " + Rule.rule_systemDiscountTypeXUnit;
          break;
      }
    }
    // Trim removes the spacing left when either the type text or the condition text is empty.
    return (Type + Conditional).Trim();
  }

  private void GenerateSystemDiscountRule(OrdersRulesDAO Rule, String Text) {
    AddLine(new ReceiptLine {
      rule_guid = Rule.rule_guid,
      rule_type = Rule.rule_systemDiscountDiscountId > 0 ? ReceiptLineType.Discount : ReceiptLineType.Condition,
      rule_description = Text
    });
  }

  private void GenerateLinkedDeposit(OrdersRulesDAO Rule) {
    AddLine(new ReceiptLine {
      rule_type = ReceiptLineType.Deposit,
      rule_description = Application.Current!.FindResource("Receipt_Deposit")!.ToString()!,
      rule_sale = Currencies.Format(Rule.rule_deposit ?? 0.0),
      rule_nett = Currencies.Format(Rule.rule_deposit ?? 0.0),
      rule_total = Currencies.Format(Rule.rule_totalDeposit ?? 0.0),
    });
  }

  private void GenerateLinkedRemovalCost(OrdersRulesDAO Rule) {
    AddLine(new ReceiptLine {
      rule_type = ReceiptLineType.RemovalCost,
      rule_description = Application.Current!.FindResource("Receipt_RemovalCost")!.ToString()!,
      rule_sale = Currencies.Format(Rule.rule_removalCost ?? 0.0),
      rule_nett = Currencies.Format(Rule.rule_removalCost ?? 0.0),
      rule_total = Currencies.Format(Rule.rule_totalRemovalCost ?? 0.0),
    });
  }

  private void GenerateLinkedHomeCopy(OrdersRulesDAO Rule) {
    AddLine(new ReceiptLine {
      rule_type = ReceiptLineType.HomeCopy,
      rule_description = Application.Current!.FindResource("Receipt_HomeCopy")!.ToString()!,
      rule_sale = Currencies.Format(Rule.rule_homecopy ?? 0.0),
      rule_nett = Currencies.Format(Rule.rule_homecopy ?? 0.0),
      rule_total = Currencies.Format(Rule.rule_totalHomecopy ?? 0.0),
    });
  }

  private void GenerateManualDiscount(OrdersRulesDiscountsDAO Discount) {
    String Type = Discount.discount_type == "PERCENTAGE"
      ? Application.Current!.FindResource("Receipt_Discount_Percentage")!.ToString()!.Replace("%1",
                                                                            Discount.discount_value.GetValueOrDefault().ToString("#.##") + "%")
      : Application.Current!.FindResource("Receipt_Discount_Amount")!.ToString()!.Replace("%1",
                                                                            Currencies.Format(Discount.discount_value.GetValueOrDefault()));
    AddLine(new ReceiptLine {
      rule_type = ReceiptLineType.ManualDiscount,
      rule_description = Application.Current!.FindResource("Receipt_ManualDiscount_Prefix")?.ToString() + " " + Discount.discount_description,
      rule_contents = Type,
      rule_sale = Currencies.Format(Discount.discount_discount ?? 0.0),
      rule_nett = Currencies.Format(Discount.discount_discount ?? 0.0),
      rule_total = Currencies.Format(Discount.discount_total ?? 0.0),
    });
  }

  private void GenerateTextRule(OrdersRulesDAO Rule, Boolean Selectable) {
    AddLine(new ReceiptLine {
      rule_guid = Rule.rule_guid,
      rule_type = ReceiptLineType.Text,
      rule_description = Rule.rule_description,
      rule_selectable = Selectable
    });
  }

  private void GenerateExtraDescriptionRule(OrdersRulesExtraDescriptionDAO Description) {
    AddLine(new ReceiptLine {
      rule_type = ReceiptLineType.ExtraDescription,
      rule_description = Description.description_description
    });
  }

  private void GenerateSerialRule(OrdersRulesSerialsDAO Serial) {
    AddLine(new ReceiptLine {
      rule_type = ReceiptLineType.Serial,
      rule_description = Application.Current!.FindResource("Receipt_Serial_Prefix")?.ToString() + ": " + Serial.serial_serial
    });
  }

  private void GenerateSubtotalRule(OrdersTotalsDAO Totals, Boolean Selectable) {
    AddLine(new ReceiptLine {
      rule_selectable = Selectable,
      rule_type = ReceiptLineType.Subtotal,
      rule_description = Application.Current!.FindResource("Receipt_Subtotal")!.ToString()!,
      rule_total = Currencies.Format(Totals.total_totalBeforeExtraDiscount ?? 0.0),
      rule_deposit = Currencies.Format(Totals.total_deposit ?? 0.0),
      rule_removalCost = Currencies.Format(Totals.total_removalCost ?? 0.0),
      rule_homeCopy = Currencies.Format(Totals.total_homecopy ?? 0.0)
    });
  }

  private void GenerateOrderDiscount(String DiscountType, Double DiscountValue, Double DiscountAmount) {
    String Type = DiscountType == "PERCENTAGE"
      ? Application.Current!.FindResource("Receipt_Discount_Percentage")!.ToString()!.Replace("%1",
                                                                            DiscountValue.ToString("#.##") + "%")
      : Application.Current!.FindResource("Receipt_Discount_Amount")!.ToString()!.Replace("%1",
                                                                            Currencies.Format(DiscountValue));
    AddLine(new ReceiptLine {
      rule_type = ReceiptLineType.OrderDiscount,
      rule_description = Application.Current!.FindResource("Receipt_OrderDiscount")!.ToString()!,
      rule_contents = Type,
      rule_total = Currencies.Format(DiscountAmount)
    });
  }

  private void GenerateTotalDeposit(Double Deposit) {
  }

  private void GenerateTotalRemovalCost(Double RemovalCost) {
    AddLine(new ReceiptLine {
      rule_type = ReceiptLineType.RemovalCost,
      rule_description = Application.Current!.FindResource("Receipt_RemovalCost")!.ToString()!,
      rule_total = Currencies.Format(RemovalCost)
    });
  }

  private void GenerateTotalHomeCopy(Double HomeCopy) {
    AddLine(new ReceiptLine {
      rule_type = ReceiptLineType.HomeCopy,
      rule_description = Application.Current!.FindResource("Receipt_HomeCopy")!.ToString()!,
      rule_total = Currencies.Format(HomeCopy)
    });
  }

  private void GenerateTotalVAT(Double VAT) {
    AddLine(new ReceiptLine {
      rule_type = ReceiptLineType.TotalVat,
      rule_description = Application.Current!.FindResource("Receipt_VAT")!.ToString()!,
      rule_total = Currencies.Format(VAT)
    });
  }

  private void GenerateTotal(String Text, Double Total, Boolean Selectable) {
    AddLine(new ReceiptLine {
      rule_selectable = Selectable,
      rule_type = ReceiptLineType.Total,
      rule_description = Text,
      rule_total = Currencies.Format(Total)
    });
  }

  private void GenerateTotalRounding(String Text, Double Total, Boolean Selectable) {
    AddLine(new ReceiptLine {
      rule_selectable = Selectable,
      rule_type = ReceiptLineType.TotalRounding,
      rule_description = Text,
      rule_total = Currencies.Format(Total)
    });
  }

  private void GeneratePayment(OrdersPaymentsDAO Payment) {
    AddLine(new ReceiptLine {
      rule_guid = Payment.payment_guid,
      rule_selectable = Payment.payment_response == null,
      rule_type = ReceiptLineType.Payment,
      rule_description = Payment.payment_method,
      rule_total = Currencies.Format(Payment.payment_amount ?? 0.0)
    });
  }

  private void GenerateCustomerDetails(OrdersDAO Order) {
    AddLine(new ReceiptLine {
      rule_type = ReceiptLineType.Text,
      rule_description = " "
    });
    AddLine(new ReceiptLine {
      rule_type = ReceiptLineType.Header,
      rule_description = Application.Current!.FindResource("Receipt_Customer")?.ToString() + ":"
    });
    if (Order.order_invoiceBusiness == "Y") {
      AddLine(new ReceiptLine {
        rule_type = ReceiptLineType.Text,
        rule_description = Order.order_invoiceCompanyname
      });
    } else {
      AddLine(new ReceiptLine {
        rule_type = ReceiptLineType.Text,
        rule_description = (Order.order_invoiceFirstname + " " + ((Order.order_invoiceInsertion ?? "").Length > 0 ? Order.order_invoiceInsertion + " " : "") + Order.order_invoiceLastname).Trim()
      });
    }
  }

  /// <summary>
  /// Returns the index of the last rule that can actually be selected
  /// </summary>
  /// <returns>Index of the rule, or -1 if there is none</returns>
  public Int32 GetLastSelectableRuleIndex() {
    AvaloniaList<ReceiptLine> Lines = (AvaloniaList<ReceiptLine>)ReceiptLines!.ItemsSource!;

    // Only Rule and Text rows are candidates. Subtotals, totals and the scroll-fix row are skipped
    // even when they are marked selectable.
    for (Int32 Idx = Lines.Count - 1; Idx >= 0; Idx--) { // Going to Zero
      if (Lines[Idx].rule_type == ReceiptLineType.Rule || Lines[Idx].rule_type == ReceiptLineType.Text) {
        if (Lines[Idx].rule_selectable) {
          return Idx;
        }
      }
    }
    return -1;
  }

  /// <summary>
  /// Clears all previous receipt lines and the totals
  /// </summary>
  private void Reset() {
    // A new list instance replaces the old items, so rows from the previous receipt never mix with
    // new ones.
    ReceiptLines!.ItemsSource = new AvaloniaList<ReceiptLine>();
    if (ReceiptTotals != null) {
      ReceiptTotals.Reset();
    }
  }

  /// <summary>
  /// Adds a receipt line to the listing
  /// </summary>
  /// <param name="Line">Receipt line</param>
  private void AddLine(ReceiptLine Line) {
    ((AvaloniaList<ReceiptLine>)ReceiptLines!.ItemsSource!).Add(Line);
  }

  #endregion
}
