/*
 * Describes the serial helper. Its port and line settings become flags for IO_RS232, and
 * GetDevices lists ports by running the same executable with list and reading one port per output
 * line. Process.Start completes the start info with redirection and a -w flag.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;

namespace IO_Tools.ConnectionTypes {
	public class RS232 : IConnectionType {
		public string Port = "";
		/// <summary>
		/// The defaults give 9600 baud, 8 data bits, 1 stop bit and no parity.
		/// </summary>
		public int Baudrate = 9600;
		public int Databits = 8;
		public int Stopbits = 1;
		public string Parity = "NONE";
		public int TCPRelay = 0;

		private string GetExecutablePath() {
			return "IO_RS232";
		}

		public IEnumerable GetDevices() {
			List<ConnectionDevice> Results = [];
			var ListProcessStartInfo = new ProcessStartInfo();
			ListProcessStartInfo.RedirectStandardError = true;
			ListProcessStartInfo.RedirectStandardOutput = true;
			ListProcessStartInfo.WindowStyle = ProcessWindowStyle.Hidden;
			ListProcessStartInfo.FileName = GetExecutablePath();
			ListProcessStartInfo.Arguments = "list";

			var ListProcess = new System.Diagnostics.Process();
			ListProcess.StartInfo = ListProcessStartInfo;
			ListProcess.Start();
			ListProcess.WaitForExit();
			// Any stderr output is thrown whole, so listing fails even if stdout held ports.
			var Error = ListProcess.StandardError.ReadToEnd();
			if (Error.Length > 0) {
				throw new Exception(Error);
			}
			var DataOut = ListProcess.StandardOutput.ReadToEnd();
			var PortMatch = DataOut.Split(Environment.NewLine, StringSplitOptions.RemoveEmptyEntries);
			foreach (var Item in PortMatch) {
				Results.Add(new ConnectionDevice() { Value = Item, Label = Item });
			}
			return Results;
		}

		public ProcessStartInfo GetProcess() {
			var StartProcessInfo = new ProcessStartInfo();
			StartProcessInfo.FileName = GetExecutablePath();
			// With the defaults and an empty port, the arguments are -p= -b=9600 -a=8 -s=1 -r=NONE
			// -t=0.
			StartProcessInfo.ArgumentList.Add($"-p={Port}");
			StartProcessInfo.ArgumentList.Add($"-b={Baudrate}");
			StartProcessInfo.ArgumentList.Add($"-a={Databits}");
			StartProcessInfo.ArgumentList.Add($"-s={Stopbits}");
			StartProcessInfo.ArgumentList.Add($"-r={Parity}");
			StartProcessInfo.ArgumentList.Add($"-t={TCPRelay}");
			return StartProcessInfo;
		}
		public string GetIdentifier() {
			return $"{Port}";
		}
	}
}
