/*
 * Collects a set number of free-text descriptions through upper-casing on-screen-keyboard text
 * boxes. RequestDescriptions builds one labelled box per description and stores how many must be
 * filled. ContinueDescriptions closes the window with the non-empty texts, or shows an alert if
 * too few were entered. CancelDescriptions closes it with null.
 */
using System.Collections.Generic;
using System.Linq;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Interactivity;
using Avalonia.Markup.Xaml;
using Avalonia.VisualTree;
using AvaloniaTools;
using Platform.GUI;
using Platform.GUI.Messages;

namespace Frontoffice.GUI
{
    public partial class DescriptionsWindow : WindowHelper
    {
        private StackPanel DescriptionsLayer;
        
        /// <summary>
        /// Minimum number of non-empty inputs ContinueDescriptions accepts before closing.
        /// </summary>
        private int RequiredAmount;
        
        public DescriptionsWindow()
        {
            InitializeComponent();
            
            DescriptionsLayer = FindElement<StackPanel>("DescriptionsLayer");
        }

        /// <summary>
        /// Amount must be at least 1, because First() throws when no text box exists. Returns this
        /// so the call can be chained.
        /// </summary>
        public DescriptionsWindow RequestDescriptions(int Amount, int Required)
        {
            RequiredAmount = Required;

            for (var i = 1; i <= Amount; i++)
            {
                // The label is the localized description word plus the 1-based index, e.g. "… 2:".
                DescriptionsLayer.Children.Add(new TextBlock
                    { Classes = { "Caption", "FormLabel" }, Text = this.FindResource("Descriptions_Description")?.ToString() + " " + i + ":" });
                
                DescriptionsLayer.Children.Add(new OnScreenKeyBoardTextBox{TextTransform = OnScreenKeyBoardTextBoxTextTransform.UpperCase});
            }
            
            DescriptionsLayer.GetVisualDescendants().OfType<OnScreenKeyBoardTextBox>().First().Focus();
            
            return this;
        }

        public void ContinueDescriptions(object Sender, RoutedEventArgs Args)
        {
            var Descriptions = new List<string>();
            
            // Blank boxes are skipped, so with Required 2, filling only boxes 1 and 3 still
            // passes. Texts are kept in visual order.
            foreach (var Input in DescriptionsLayer.GetVisualDescendants().OfType<OnScreenKeyBoardTextBox>())
                if (Input.Text != null && Input.Text.Length > 0)
                    Descriptions.Add(Input.Text);

            if (Descriptions.Count < RequiredAmount)
            {
                CreateWindow<Alert>()
                    .WithMessage(this.FindResource("Descriptions_Exception").ToString()).ShowDialog(this);
                
                // The window stays open after the alert so the user can keep typing.
                return;
            }
            
            Close(Descriptions.ToArray());
        }

        public void CancelDescriptions(object Sender, RoutedEventArgs Args) => Close(null);

        public void FocusFirstTextBox(object Sender, System.EventArgs Args)
        {
            var Inputs = DescriptionsLayer.GetVisualDescendants().OfType<OnScreenKeyBoardTextBox>().ToArray();
            
            Inputs.First().Focus();

            // The keyboard's height cap grows with the input count, e.g. 3 inputs give 250 + 180 =
            // 430.
            this.Find<OnScreenKeyBoard>("OnScreenKeyBoard").MaxHeight = 0 + 250 + ((Inputs.Length) * 60);
        }

        private void WindowInitialized(object Sender, System.EventArgs Args)
        {
            HandleOnScreenKeyboardInitialization(Sender, Args);
            
            FocusFirstTextBox(Sender, Args);
        }
    }
}
