/*
 * Describes the USB helper. GetDevices runs IO_USB with list and makes a device from each
 * non-empty output line, and GetProcess launches the same executable for the chosen device node.
 * Process.Start adds redirection and a -w flag to that start info.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;

namespace IO_Tools.ConnectionTypes {
	public class USB : IConnectionType {
		/// <summary>
		/// The device node chosen from the list, e.g. /dev/hidraw0.
		/// </summary>
		public string Device = "";
		public int TCPRelay = 0;
		private string GetExecutablePath() {
			return "IO_USB";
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
			// Any stderr text is thrown as the exception message, and whatever stdout listed is
			// discarded.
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

		/// <summary>
		/// The flags are -d device node and -t relay port, where 0 means no relay.
		/// </summary>
		public ProcessStartInfo GetProcess() {
			// The file name matches what GetExecutablePath returns, written out directly.
			var StartProcessInfo = new ProcessStartInfo() {
				FileName = "IO_USB"
			};
			StartProcessInfo.ArgumentList.Add($"-d={Device}");
			StartProcessInfo.ArgumentList.Add($"-t={TCPRelay}");
			return StartProcessInfo;
		}

		public string GetIdentifier() {
			// The device node alone identifies the connection, so an unset device gives an empty
			// identifier.
			return $"{Device}";
		}
	}
}
