/*
 * Collects serial numbers. RequestSerials adds one labeled text box per serial and resizes the
 * window. ContinueSerials gathers the non-empty entries and closes with them once at least
 * RequiredAmount are filled. Otherwise it shows an alert and keeps the window open, and cancel
 * closes with null.
 */
using System;
using System.Linq;
using Avalonia.Controls;
using Avalonia.Interactivity;
using Avalonia.VisualTree;
using AvaloniaTools;
using Platform.GUI.Messages;

namespace Frontoffice.GUI
{
  public partial class SerialsWindow : WindowHelper
  {
    private StackPanel SerialsLayer;
    /// <summary>
    /// The minimum number of non-empty boxes ContinueSerials accepts, which may be lower than the
    /// number of boxes.
    /// </summary>
    private Int32 RequiredAmount;
    
    public SerialsWindow()
    {
      InitializeComponent();
      SerialsLayer = this.FindElement<StackPanel>("SerialsLayer");
    }
    
    /// <summary>
    /// Amount must be at least 1, because First() needs a box to focus. For example, Amount 3 gives
    /// a height of 200 + 3 × 60 = 380 and moves the window up by 190.
    /// </summary>
    public SerialsWindow RequestSerials(Int32 Amount, Int32 Required)
    {
      RequiredAmount = Required;
      for (Int32 Serial = 1; Serial <= Amount; Serial++)
      {
        SerialsLayer.Children.Add(new TextBlock() { Classes = { "Caption", "FormLabel" }, Text = this.FindResource("Serials_Serial") + " " + Serial + ":" });
        SerialsLayer.Children.Add(new OnScreenKeyBoardTextBox() { TextTransform = OnScreenKeyBoardTextBoxTextTransform.None });
      }
      this.Height = 200 + Amount * 60;
      this.Position = new(this.Position.X, this.Position.Y - (Int32)(this.Height / 2));
      SerialsLayer.GetVisualDescendants().OfType<OnScreenKeyBoardTextBox>().First().Focus();
      return this;
    }
    
    public void ContinueSerials(Object Sender, RoutedEventArgs Args)
    {
      // Build a verified list of Serials from the grid
      System.Collections.Generic.List<String> Serials = new System.Collections.Generic.List<String>();
      // Empty boxes are skipped, so filled boxes count wherever they sit, and the serials keep
      // their visual order.
      foreach (OnScreenKeyBoardTextBox Box in SerialsLayer.GetVisualDescendants().OfType<OnScreenKeyBoardTextBox>())
        if (Box.Text != null && Box.Text.Length > 0)
          Serials.Add(Box.Text);
      if (Serials.Count < RequiredAmount)
      {
        WindowHelper.CreateWindow<Alert>().WithMessage(this.FindResource("Serials_Exception").ToString()).ShowDialog(this);
        return;
      }
      this.Close(Serials.ToArray());
    }
    
    public void CancelSerials(Object Sender = null, RoutedEventArgs Args = null)
    {
      this.Close(null);
    }
    
    /// <summary>
    /// Sizes the on-screen keyboard to 250 + 60 per box, so 3 boxes give a maximum height of 430.
    /// </summary>
    public void FocusFirstTextBox(Object Sender = null, EventArgs Args = null)
    {
      OnScreenKeyBoardTextBox[] Boxes = SerialsLayer.GetVisualDescendants().OfType<OnScreenKeyBoardTextBox>().ToArray();
      Boxes.First().Focus();
      this.Find<OnScreenKeyBoard>("OnScreenKeyBoard").MaxHeight = 250 + Boxes.Length * 60d;
    }
    
    /// <summary>
    /// Keyboard setup runs before the focus and sizing of FocusFirstTextBox.
    /// </summary>
    private void WindowInitialized(Object Sender, EventArgs Args)
    {
      this.HandleOnScreenKeyboardInitialization(Sender, Args);
      FocusFirstTextBox(Sender, Args);
    }
  }
}
