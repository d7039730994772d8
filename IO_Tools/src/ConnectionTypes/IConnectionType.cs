/*
 * Sets what a helper kind provides: its device list, its launch settings and its identifier.
 */
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;

namespace IO_Tools.ConnectionTypes {
	public interface IConnectionType {
		public IEnumerable GetDevices();
		public ProcessStartInfo GetProcess();
		public string GetIdentifier();
	}
}
