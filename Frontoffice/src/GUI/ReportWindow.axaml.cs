/*
 * Shows a department sales report with one currency column per sale zone. InitializeForSaleZones
 * must run first: it stores the zone ids that LoadReport sends with the "fetchReport" request, and
 * it adds a column bound to the key "zone_<id>" for each zone. LoadReport waits on a modal
 * AwaitAPIWindow, maps each department into a ReportRecord, and appends one totals row. It then
 * polls the visual tree until rows are realized and adds the EmptyCurrency and ReportTotal style
 * classes to their cells.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using System.Collections.Generic;
using Avalonia.Controls;
using Avalonia.Data;
using Avalonia.Interactivity;
using Avalonia.VisualTree;
using AvaloniaTools;
using Platform;
using Platform.GUI;
using Newtonsoft.Json.Linq;
using CheckoutCore;
using CheckoutCore.DAO;
using Frontoffice.GUI;
using Frontoffice.Converters;
using Avalonia.Controls.Templates;

namespace Frontoffice.GUI
{
  /// <summary>
  /// One grid row. department_totalRecord is set only on the appended totals row, and the zone
  /// columns index department_saleZones as "zone_&lt;id&gt;".
  /// </summary>
  public class ReportRecord
  {
    public Boolean department_totalRecord { get; set; }
    public String department_description { get; set; }
    public Double department_total { get; set; }
    public Dictionary<String, Double> department_saleZones { get; set; }
  }
  
  public partial class ReportWindow : WindowHelper
  {
    private DataGrid Report;
    /// <summary>
    /// Set by InitializeForSaleZones and sent as the single fetchReport parameter; it stays null
    /// until that call.
    /// </summary>
    private Int32[] RequestSaleZoneIds;
    
    public ReportWindow()
    {
      this.InitializeComponent();
      Report = this.FindElement<DataGrid>("Report");
    }
    
    public ReportWindow InitializeForSaleZones(Int32[] SaleZoneIds)
    {
      RequestSaleZoneIds = SaleZoneIds;
      SaleZonesDAO[] SaleZones = CheckoutCore.SaleZones.FetchSaleZones(SaleZoneIds).ToArray();
      // Each zone becomes a 150-wide column. For example, zone id 3 binds to
      // department_saleZones[zone_3], formatted by Currency.
      foreach (SaleZonesDAO SaleZone in SaleZones)
        Report.Columns.Add(
          new DataGridTextColumn() { Header = SaleZone.zone_description, Width = new(150), Binding = new Binding("department_saleZones[zone_" + SaleZone.zone_zoneId + "]") { Converter = new Currency(), Mode = BindingMode.OneWay }}
        );
      // The grand total column is added only when more than one zone was fetched.
      if (SaleZones.Length > 1)
        Report.Columns.Add(
          new DataGridTextColumn() { Header = this.FindResource("Report_Total").ToString(), Width = new(200), CellStyleClasses = { "ReportTotal" }, Binding = new Binding("department_total") { Converter = new Currency(), Mode = BindingMode.OneWay } }
        );
      return this;
    }
    
    private void Close(Object Sender, RoutedEventArgs Args)
    {
      base.Close();
    }
    
    /// <summary>
    /// Uses async void because it is an event handler; anything after the await runs once the
    /// request dialog closes.
    /// </summary>
    public async void LoadReport(Object Sender, EventArgs Args)
    {
      // Pull and display the report
      JToken Response = await WindowHelper.CreateWindow<AwaitAPIWindow>()
        .WithRequest("fetchReport", new APIParameters { JArray.FromObject(RequestSaleZoneIds) })
        .WithRequestMessage(this.FindResource("Report_Loading").ToString())
        .WithExceptionMessage(this.FindResource("Report_Exception").ToString())
        .ShowDialog<JToken>(this);
      // An integer -1 from the dialog is handled as an aborted load, and the window closes without
      // building rows.
      if (Response.Type == JTokenType.Integer && Response.ToObject<Int32>() == -1)
      {
        base.Close();
        return;
      }
      
      // Transform the JSON to our report model
      List<ReportRecord> Records = new List<ReportRecord>();
      // Each department object supplies its description, its per-zone totals and its overall
      // total.
      foreach (JObject Record in Response["report_departments"] as JArray)
        Records.Add(
          new ReportRecord() { department_description = Record["department_description"].ToString(), department_saleZones = ExtractSaleZones(Record, "department_saleZones"), department_total = Record["department_total"].ToObject<Double>() }
        );
      // The totals row goes last, so its index equals Records.Count. It takes its zones from
      // report_totals.total_saleZones and its total from total_total.
      Records.Add(
        new ReportRecord() { department_totalRecord = true, department_description = this.FindResource("Report_Total").ToString(), department_saleZones = ExtractSaleZones(Response["report_totals"] as JObject, "total_saleZones"), department_total = Response["report_totals"]["total_total"].ToObject<Double>() }
      );
      Report.ItemsSource = Records;
      
      // Wait until the report is loaded, then add Empty Currency class to empty currency cells and the Report Total class to the total row
      while (true)
      {
        // Cells whose text equals the currency format of zero are the ones marked as empty.
        String Empty = Currencies.Format(0d);
        DataGridRow[] Rows = Report.GetVisualDescendants().OfType<DataGridRow>().ToArray();
        // Only the rows that fit are realized, from the first one on, so the styling starts once
        // any row is shown; the totals row is the last one only when every row fits.
        if (Rows.Length > 0)
        {
          // RowId counts from 1, so it reaches Records.Count on the last record. With 4
          // departments plus the totals row, only the fifth realized row gets ReportTotal.
          Int32 RowId = 1;
          foreach (DataGridRow Row in Rows)
          {
            foreach (DataGridCell Cell in Row.GetVisualDescendants().OfType<DataGridCell>().ToArray())
            {
              if (Cell.Content is TextBlock CellTextBlock && CellTextBlock.Text == Empty)
                Cell.Classes.Add("EmptyCurrency");
              if (RowId == Records.Count())
                Cell.Classes.Add("ReportTotal");
            }
            RowId++;
          }
          break;
        }
        // Polls every 25 ms, with no upper limit, until at least one row has been realized.
        await Task.Delay(25);
      }
    }
    
    /// <summary>
    /// Any failure returns an empty dictionary instead of throwing: a missing key, a value that is
    /// not a string-to-number map, or a null Record (when report_totals is not an object).
    /// </summary>
    private Dictionary<String, Double> ExtractSaleZones(JObject Record, String Key)
    {
      Dictionary<String, Double> SaleZones = new Dictionary<String, Double>();
      try
      {
        SaleZones = Record[Key].ToObject<Dictionary<String, Double>>();
      }
      catch (Exception) { }
      return SaleZones;
    }
  }
}
