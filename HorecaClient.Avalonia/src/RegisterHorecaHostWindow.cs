using Newtonsoft.Json.Linq;
using HorecaClient.GUI;
using System;
using System.Net.WebSockets;
using Avalonia.Controls;
using Avalonia.Interactivity;
using Avalonia.Markup.Xaml.MarkupExtensions;
using Avalonia.Markup.Xaml;
using AvaloniaTools;
using Moment;
using Newtonsoft.Json;
using Platform;

namespace HorecaClient.GUI;

/// <summary>
///  A Dialog to register a device with a destination HORECA host.
/// </summary>
public class RegisterHorecaHostWindow : WindowHelper
{

  /// <summary>
  ///  Visual elements of the dialog.
  /// </summary>
  TextBox DeviceDescription;

  /// <summary>
  ///  Host Details used for the request.
  /// </summary>
  HorecaHostDetails RegisterHostDetails;


  /// <summary>
  ///  Builds the dialog components.
  /// </summary>
  public RegisterHorecaHostWindow()
  {
    // Loading the XAML must precede FindElement, or the named TextBox does not exist yet.
    AvaloniaXamlLoader.Load(this);

    // Find the named components
    DeviceDescription = FindElement<TextBox>("DeviceDescription");
  }

  /// <summary>
  ///  Registers the host that needs to be registered.
  /// </summary>
  /// <param name="HostDetails">Details about the destination host.</param>
  /// <returns>This.</returns>
  public RegisterHorecaHostWindow ForHost(HorecaHostDetails HostDetails)
  {
    // Must be called before the register button is used, since the request targets these details.
    RegisterHostDetails = HostDetails;

    return this;
  }

	/// <summary>
	///  Attemps to register the device with a destination host.
	/// </summary>
	/// <param name="Sender">Parmaeter not used.</param>
	/// <param name="Args">Parmaeter not used.</param>
	async void RegisterHorecaHost(object Sender, RoutedEventArgs Args)
  {
    // Check if any device description has been specified.
    if (DeviceDescription.Text == null || DeviceDescription.Text.Length == 0)
    {
      // An empty or null description is rejected before any request is sent; the alert is not
      // awaited, so the handler returns at once.
      WindowHelper.CreateWindow<Platform.GUI.Messages.Alert>()
        .WithMessage(this.FindResource("HorecaHost_Register_Exception").ToString()).ShowDialog(this);

      return;
    }

    try
    {
      // The payload pairs this device's customer number and token with the typed description;
      // Close only runs if HostRequest completes without throwing, so a failed request leaves the
      // dialog open for another try.
      await HorecaHostConnection.HostRequest(RegisterHostDetails, "HorecaHost/Application/RegisterDevice",
        HostRequestMethod.POST, new JObject(
          new JProperty("CustomerNumber", PlatformAPI.CustomerNumber()),
          new JProperty("Token", PlatformAPI.DeviceToken()),
          new JProperty("Description", DeviceDescription.Text)
        )
      );

      // Close the dialog with the registered description as result.
      Close(DeviceDescription.Text);
    }
    catch (Exception Exception)
    {
      // Any failure, network or host-side, is reported in an alert owned by this dialog, and the
      // user can retry or cancel.
      await WindowHelper.CreateWindow<Platform.GUI.Messages.Alert>().WithException(Exception).ShowDialog(this);
    }
  }

  /// <summary>
  ///  Cancels the registration of the device.
  /// </summary>
  /// <param name="Sender">Parmaeter not used.</param>
  /// <param name="Args">Parmaeter not used.</param>
  void CancelRegistration(object Sender, RoutedEventArgs Args) => Close();
}
