/*
 * Describes the CTEP helper. Its settings become command-line flags for the IO_CTEP executable,
 * which Process.Start launches after adding redirection and a -w process-id flag. GetDevices runs
 * the same executable once with list and turns its output lines into devices.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;

namespace IO_Tools.ConnectionTypes {
	public class CTEP : IConnectionType {
		public string ConnectionType = "TCP";
		public string Port = "9000";
		public string CertificationFile = "";
		public int TCPRelay = 0;

		private string GetExecutablePath() {
			return "IO_CTEP";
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
			// Streams are read only after the helper exits. Any stderr text at all is thrown as
			// the exception message, so a helper that writes a warning while listing yields no
			// devices.
			var Error = ListProcess.StandardError.ReadToEnd();
			if (Error.Length > 0) {
				throw new Exception(Error);
			}
			var DataOut = ListProcess.StandardOutput.ReadToEnd();
			// Each non-empty output line becomes one device whose value and label are the same
			// text.
			var PortMatch = DataOut.Split(Environment.NewLine, StringSplitOptions.RemoveEmptyEntries);
			foreach (var Item in PortMatch) {
				Results.Add(new ConnectionDevice() { Value = Item, Label = Item });
			}
			return Results;
		}

		public ProcessStartInfo GetProcess() {
			var StartProcessInfo = new ProcessStartInfo();
			StartProcessInfo.FileName = GetExecutablePath();
			StartProcessInfo.ArgumentList.Add($"-c={ConnectionType}");
			StartProcessInfo.ArgumentList.Add($"-p={Port}");
			StartProcessInfo.ArgumentList.Add($"-f={CertificationFile}");
			StartProcessInfo.ArgumentList.Add($"-t={TCPRelay}");
			return StartProcessInfo;
		}
		public string GetIdentifier() {
			return $"{Port}";
		}
	}
}
