/*
 * Describes one payment terminal, with a registration flag, its identity, its model and its
 * software versions; outside code can read each value, but only code in this assembly can set it,
 * either through the internal setters or through the full constructor.
 */
namespace EFTServer.Comm.Adyen
{
    public class PaymentDeviceData
    {
        public bool Registered { get; internal set; }
        public string TerminalId { get; internal set; }
        public string TerminalMacAddress { get; internal set; }
        public string TerminalConfiguredName { get; internal set; }
        public string TerminalBrand { get; internal set; }
        public string TerminalType { get; internal set; }
        public string TerminalSerialNumber { get; internal set; }
        public string TerminalApiVersion { get; internal set; }
        public string TerminalOsVersion { get; internal set; }
        public string TerminalHardwareVersion { get; internal set; }

        /// <summary>
        /// Leaves every property at its default (false or null) so code in this assembly can fill
        /// the properties one by one.
        /// </summary>
        public PaymentDeviceData() { }

        /// <summary>
        /// Copies each argument into the property of the same name without any checks, so a null
        /// string stays null.
        /// </summary>
        public PaymentDeviceData(bool registered, string terminalId, string terminalMacAddress, string terminalConfiguredName, string terminalBrand, string terminalType, string terminalSerialNumber, string terminalApiVersion, string terminalOsVersion, string terminalHardwareVersion)
        {
            Registered = registered;
            TerminalId = terminalId;
            TerminalMacAddress = terminalMacAddress;
            TerminalConfiguredName = terminalConfiguredName;
            TerminalBrand = terminalBrand;
            TerminalType = terminalType;
            TerminalSerialNumber = terminalSerialNumber;
            TerminalApiVersion = terminalApiVersion;
            TerminalOsVersion = terminalOsVersion;
            TerminalHardwareVersion = terminalHardwareVersion;
        }


    }
}
