using System;
using Avalonia.Controls;
using Avalonia.Interactivity;
using Avalonia.Markup.Xaml;
using AvaloniaTools;
using Platform.GUI.Messages;

namespace Platform.GUI
{
    /// <summary>
    /// Registers this device with the platform: asks the customer number, the registration code
    /// and a description of the device, and closes once the platform has accepted them.
    /// </summary>
    public class RegisterWindow : WindowHelper
    {
        TextBox CustomerNumber;
        TextBox RegistrationCode;
        TextBox DeviceDescription;

        public RegisterWindow()
        {
            AvaloniaXamlLoader.Load(this);
            CustomerNumber = FindElement<TextBox>("CustomerNumber");
            RegistrationCode = FindElement<TextBox>("RegistrationCode");
            DeviceDescription = FindElement<TextBox>("DeviceDescription");
        }

        async void RegisterDevice(object Sender, RoutedEventArgs Args)
        {
            if (string.IsNullOrWhiteSpace(CustomerNumber.Text) || string.IsNullOrWhiteSpace(RegistrationCode.Text) || string.IsNullOrWhiteSpace(DeviceDescription.Text))
            {
                await CreateWindow<Alert>().WithMessage(this.FindResource("Register_Exception").ToString()).ShowDialog(this);
                return;
            }

            try
            {
                await PlatformAPI.RegisterDevice(CustomerNumber.Text.Trim(), RegistrationCode.Text.Trim(), DeviceDescription.Text.Trim());
                Close();
            }
            catch (Exception Exception)
            {
                // The platform's message tells why; the window stays open for another try.
                await CreateWindow<Alert>().WithException(Exception).ShowDialog(this);
            }
        }
    }
}
