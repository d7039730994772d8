using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.Primitives;
using Avalonia.Input;
using Avalonia.Interactivity;
using Avalonia.Styling;
using System;

namespace Platform
{
    public partial class CalendarDatePicker : Avalonia.Controls.CalendarDatePicker
    {
        /// <summary>
        /// The style key points at the base picker so the base control's theme and template still
        /// apply to this subclass.
        /// </summary>
        protected override Type StyleKeyOverride => typeof(Avalonia.Controls.CalendarDatePicker);

        public static readonly StyledProperty<bool> SelectNoneProperty =
            AvaloniaProperty.Register<CalendarDatePicker, bool>(
                nameof(SelectNone),
                defaultValue: true
            );

        public bool SelectNone
        {
            get => GetValue(SelectNoneProperty);
            set => SetValue(SelectNoneProperty, value);
        }

        Popup DatePickerPopup;

        TextBox PART_TextBox;

        Button NoneButton;

        protected override async void OnApplyTemplate(TemplateAppliedEventArgs Args)
        {
            base.OnApplyTemplate(Args);

            DatePickerPopup = Args.NameScope.Find<Popup>("PART_Popup");

            DatePickerPopup.Opened += PrepareCalendar;

            PART_TextBox = Args.NameScope.Find<TextBox>("PART_TextBox");

            // The text box is read-only, so input comes only through the popup and a typed date is
            // never parsed.
            PART_TextBox.Watermark = "";

            PART_TextBox.IsReadOnly = true;

            PART_TextBox.PointerReleased += ShowDatePicker;

            PART_TextBox.GotFocus += ShowDatePicker;

            PART_TextBox.LostFocus += HideDatePicker;

            // The base button is hidden because clicking or focusing the text box already opens
            // the popup.
            Args.NameScope.Find<Button>("PART_Button").IsVisible = false;
        }

        /// <summary>
        /// With SelectNone, the popup gets a button under the calendar that clears the date; it is
        /// added the first time the popup opens.
        /// </summary>
        void PrepareCalendar(object Sender, EventArgs Args)
        {
            if (!SelectNone || NoneButton != null)
            {
                return;
            }

            // The open popup shows its child through its host, so the host lets go of the calendar
            // before it moves into a panel with the button.
            Control Calendar = DatePickerPopup.Child;
            DatePickerPopup.Host?.SetChild(null);
            DatePickerPopup.Child = null;
            // The button takes no focus: the text box losing it would close the popup before the
            // click completes.
            NoneButton = new Button { Content = this.FindResource("CalendarDatePicker_None"), HorizontalAlignment = Avalonia.Layout.HorizontalAlignment.Stretch, Focusable = false };
            NoneButton.Click += SelectNoneDate;
            DatePickerPopup.Child = new StackPanel { Children = { Calendar, NoneButton } };
            DatePickerPopup.Host?.SetChild(DatePickerPopup.Child);
        }

        void ShowDatePicker(object Sender, PointerReleasedEventArgs Args)
        {
            // Only the pointer path checks IsEnabled; the focus handler opens the popup without
            // that check.
            if ((Sender as TextBox).IsEnabled)
            {
                DatePickerPopup.Open();
            }
        }

        /// <summary>
        /// Clears the selection and closes the popup, for use by a none button.
        /// </summary>
        void SelectNoneDate(object Sender, RoutedEventArgs Args)
        {
            SelectedDate = null;

            PART_TextBox.Watermark = "";

            DatePickerPopup.Close();
        }

        void ShowDatePicker(object Sender, GotFocusEventArgs Args)
        {
            DatePickerPopup.Open();
        }

        void HideDatePicker(object Sender, RoutedEventArgs Args)
        {
            DatePickerPopup.Close();
        }
    }
}
