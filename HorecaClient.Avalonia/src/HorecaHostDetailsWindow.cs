/*
 * Shows one host's details, fetched from that host by POST requests, and lets the user edit the
 * host's description and start a normal or forced database sync. ForHost must be called before the
 * window opens, because it stores the host that every later request uses and hooks the Opened
 * event that loads the details. After each sync dialog closes, the last-sync text is fetched again
 * by a separate request. The window closes with true only when a changed description was saved,
 * and with false otherwise.
 */
using System;
using System.Threading.Tasks;
using Avalonia.Data;
using Avalonia.Media;
using Avalonia.Controls;
using Avalonia.Markup.Xaml;
using AvaloniaTools;
using Platform;
using Platform.GUI.Messages;
using Newtonsoft.Json.Linq;
using Moment;

namespace HorecaClient.GUI{

    public class HorecaHostDetailsWindow : WindowHelper{

        TextBox HostDescription;

        TextBox HostOSVersion;

        TextBox HostIPAddress;

        TextBox HostPhysicalAddress;

        TextBlock LastDatabaseSync;

        HorecaHostDetails WindowHostDetails;

        public HorecaHostDetailsWindow(){
            InitializeComponent();
            HostDescription=FindElement<TextBox>("HostDescription");
            HostOSVersion=FindElement<TextBox>("HostOSVersion");
            HostIPAddress=FindElement<TextBox>("HostIPAddress");
            HostPhysicalAddress=FindElement<TextBox>("HostPhysicalAddress");
            LastDatabaseSync=FindElement<TextBlock>("LastSyncText");
        }

        private void InitializeComponent(){
            AvaloniaXamlLoader.Load(this);
        }

        /// <summary>
        /// Returns the same window so the call can be chained before showing it; each call adds
        /// another Opened handler.
        /// </summary>
        public HorecaHostDetailsWindow ForHost(HorecaHostDetails HostDetails){
            WindowHostDetails=HostDetails;
            // The details load once the window is shown; a failure shows as an alert over it.
            Opened+=async(Sender,Args)=>await LoadHostInformation();
            return this;
        }

        /// <summary>
        /// A failed request or a missing key lands in the catch and shows an alert; any fields
        /// filled before the failure keep their new text.
        /// </summary>
        public async Task LoadHostInformation(){
            try{
                dynamic? Response=await HorecaHostConnection.HostRequest(WindowHostDetails,"HorecaHost/Application/HostDetails",HostRequestMethod.POST);
                HostDescription.Text=Response["device_description"].ToString();
                HostOSVersion.Text=Response["device_operatingSystem"].ToString();
                HostIPAddress.Text=Response["device_ipaddress"].ToString();
                HostPhysicalAddress.Text=Response["device_physicalAddress"].ToString();
                UpdateLastDatabaseSync(Response["device_lastDatabaseSync"].ToString());
            }
            catch(Exception Error){
                await CreateWindow<Alert>().WithException(Error).ShowDialog(this);
            }
        }

        /// <summary>
        /// A failure here is only written to the console, so the previous last-sync text stays on
        /// screen.
        /// </summary>
        private async Task UpdateLastDatabaseSync(){
            try{
                string Timestamp=await HorecaHostConnection.HostRequest(WindowHostDetails,"HorecaHost/Application/LastDatabaseSync",HostRequestMethod.POST);
                UpdateLastDatabaseSync(Timestamp);
            }
            catch(Exception Error){
                Console.Write(Error.Message);
            }
        }

        /// <summary>
        /// Parses the timestamp in year-month-day hour:minute:second form and puts the reformatted
        /// value in place of {0} in the localized resource text.
        /// </summary>
        private void UpdateLastDatabaseSync(string Timestamp){
            LastDatabaseSync.Text=this.FindResource("HorecaHosts_Details_Database_LastSync").ToString().Replace("{0}",new Moment.Moment(Timestamp,"YYYY-MM-DD HH:mm:ss").ToString("LL HH:mm:ss"));
        }

        public async void SyncDatabase(object Sender, Avalonia.Interactivity.RoutedEventArgs Args){
            await CreateWindow<DatabaseSyncWindow>().Sync(WindowHostDetails,false).ShowDialog(this);
            await UpdateLastDatabaseSync();
        }

        public async void ForceSyncDatabase(object Sender, Avalonia.Interactivity.RoutedEventArgs Args){
            // The forced sync runs only after the user confirms; declining leaves everything
            // unchanged.
            if(await CreateWindow<Confirm>().WithMessage(this.FindResource("HorecaHosts_Details_Database_ForceSync_Confirm").ToString()).ShowDialog<bool>(this)){
                await CreateWindow<DatabaseSyncWindow>().Sync(WindowHostDetails,true).ShowDialog(this);
                await UpdateLastDatabaseSync();
            }
        }

        public async void Save(object Sender, Avalonia.Interactivity.RoutedEventArgs Args){
            // An empty or null description is rejected with an alert, and the window stays open.
            if(HostDescription.Text==null || HostDescription.Text.Length==0){
                CreateWindow<Alert>().WithMessage(this.FindResource("HorecaHost_Register_Exception").ToString()).ShowDialog(this);
                return;
            }
            // An unchanged description closes the window with false and sends no request.
            if(HostDescription.Text==WindowHostDetails.Description){
                Close(false);
                return;
            }
            try{
                await HorecaHostConnection.HostRequest(WindowHostDetails,"HorecaHost/Application/UpdateHostDescription",HostRequestMethod.POST,new JObject(new JProperty("Description",HostDescription.Text)));
                // True tells the caller that the new description was stored on the host.
                Close(true);
            } 
            catch (Exception Exception){
                await CreateWindow<Alert>().WithException(Exception).ShowDialog(this);
            }
        }

        /// <summary>
        /// Closing through this handler always reports false, the same as closing with no change.
        /// </summary>
        private void Close(object Sender, Avalonia.Interactivity.RoutedEventArgs Args){
            Close(false);
        }

    }

}
