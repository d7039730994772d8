using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Threading.Tasks;
using AvaloniaTools;
using CheckoutCore.Hardware;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Platform
{
    /// <summary>
    /// The till's local settings: its name, the POS configuration and sale zone it works with, the
    /// screen options and its hardware.
    /// </summary>
    public class SettingsObject
    {
        public string DeviceDescription { get; set; } = "";
        /// <summary>0 = no configuration chosen yet (the initial settings are asked at start-up).</summary>
        public int ConfigurationId { get; set; }
        public int SaleZoneId { get; set; }
        public string StartOnBoot { get; set; } = "N";
        public string Fullscreen { get; set; } = "N";
        public string OnScreenKeyBoard { get; set; } = "N";
        /// <summary>OFF, ON or AUTO.</summary>
        public string DarkMode { get; set; } = "OFF";
        public List<HardwareDeviceObject> Hardware { get; set; } = new List<HardwareDeviceObject>();
    }

    /// <summary>
    /// Keeps the settings in Settings.json in the application's data folder.
    /// </summary>
    public static class Settings
    {
        static readonly object FileLock = new object();

        static string SettingsFile()
        {
            return Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), AppDomain.CurrentDomain.FriendlyName, "Settings.json");
        }

        /// <summary>A fresh copy on every call; without a file the defaults.</summary>
        public static SettingsObject FetchSettings()
        {
            lock (FileLock)
            {
                return File.Exists(SettingsFile()) ? JsonConvert.DeserializeObject<SettingsObject>(File.ReadAllText(SettingsFile())) ?? new SettingsObject() : new SettingsObject();
            }
        }

        public static void SaveSettings(SettingsObject Settings)
        {
            lock (FileLock)
            {
                SafeFileWrite.SafeFileWrite.WriteAllText(SettingsFile(), JsonConvert.SerializeObject(Settings, Formatting.Indented));
            }
        }

        public static void UpdateDeviceDescription(string Description)
        {
            SettingsObject Current = FetchSettings();
            Current.DeviceDescription = Description;
            SaveSettings(Current);
        }

        /// <summary>
        /// Asks the platform for the device's XAML package (replacement views and styles); a
        /// package that comes back (base64 of a zip) replaces the local XAML folder, none leaves it.
        /// </summary>
        public static async Task DownloadXamlPackage()
        {
            JToken Package = await PlatformAPI.Request("fetchXamlPackage", new APIParameters(), 30);
            if (Package == null || Package.Type != JTokenType.String)
            {
                return;
            }

            using ZipArchive Archive = new ZipArchive(new MemoryStream(Convert.FromBase64String((string)Package)));
            WindowHelper.ExtractXamlPackage(Archive);
        }
    }
}
