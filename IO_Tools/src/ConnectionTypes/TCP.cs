/*
 * Describes the TCP helper, which IO_TCP runs with host, port and relay flags. There is no device
 * list, so GetDevices returns an empty list.
 */
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;

namespace IO_Tools.ConnectionTypes {
	public class TCP : IConnectionType {
		public string Hostname = "";
		public int Port = 1234;
		public int TCPRelay = 0;
		public IEnumerable GetDevices() {
			return new List<ConnectionDevice>();
		}

		private string GetExecutablePath() {
			return "IO_TCP";
		}

		public ProcessStartInfo GetProcess() {
			var StartProcessInfo = new ProcessStartInfo();
			StartProcessInfo.FileName = GetExecutablePath();
			StartProcessInfo.ArgumentList.Add($"-h={Hostname}");
			StartProcessInfo.ArgumentList.Add($"-p={Port}");
			StartProcessInfo.ArgumentList.Add($"-t={TCPRelay}");
			return StartProcessInfo;
		}
		public string GetIdentifier() {
			// The identifier joins host and port, so the defaults give :1234.
			return $"{Hostname}:{Port}";
		}
	}
}
