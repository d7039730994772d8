/*
 * Describes the printing helper. It launches IO_Printing with the open subcommand, the chosen
 * printer and a relay port, and it lists printers by running the same executable with list.
 * Process.Start adds the redirection and the -w flag to the start info built here.
 */
using IO_Tools.ConnectionTypes;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;

namespace IO_Tools.ConnectionTypes {
	public class Printing : IConnectionType {
		public string Printer = "";
		public int TCPRelay = 0;
		private string GetExecutablePath() {
			return $"IO_Printing";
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
			// Any stderr text is thrown, even when stdout holds printers; otherwise each non-empty
			// stdout line becomes a device with equal value and label.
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
			// The open subcommand comes before the flags; with the defaults the arguments are open
			// -p= -t=0.
			StartProcessInfo.ArgumentList.Add("open");
			StartProcessInfo.ArgumentList.Add($"-p={Printer}");
			StartProcessInfo.ArgumentList.Add($"-t={TCPRelay}");
			return StartProcessInfo;
		}
		public string GetIdentifier() {
			return $"{Printer}";
		}
	}
}
