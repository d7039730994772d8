/*
 * Lists hardware devices and closes with the id of the device the cashier picks.
 */
using CheckoutCore;
using CheckoutCore.DAO;
using Avalonia.Interactivity;
using Avalonia.Controls;
using Avalonia.Markup.Xaml;
using AvaloniaTools;
using CheckoutCore.Hardware;
using System.Collections.Generic;
using System;
using Platform.GUI;

namespace Frontoffice.GUI
{
    public class HardwareSelectWindow : WindowHelper
    {
        private DataGrid Devices;

        public HardwareSelectWindow()
        {
            AvaloniaXamlLoader.Load(this);

            Devices = FindElement<DataGrid>("Devices");
        }

        public HardwareSelectWindow WithDeviceList(HardwareDeviceObject[] List)
        {
            Devices.ItemsSource = List;

            return this;
        }

        public void SelectDevice(object Sender, RoutedEventArgs Args)
        {
            try
            {
                HardwareDeviceObject Selected = (HardwareDeviceObject)Devices.SelectedItem;

                // With no row selected, Selected is null and reading DeviceId throws; the catch
                // then keeps the window open so the cashier can pick again.
                Close(Selected.DeviceId);
            }
            catch (Exception)
            {

            }
        }
    }
}
