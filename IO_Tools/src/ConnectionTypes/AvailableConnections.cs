/*
 * Names the five helper kinds and offers a plain list type for holding them.
 */
using System.Collections.Generic;

namespace IO_Tools.ConnectionTypes {
	public enum ConnectionType {
		CTEP,
		Printing,
		RS232,
		TCP,
		USB
	}

	public class AvailableConnections : List<ConnectionType> {
		public AvailableConnections() {}
	}
}
