/*
 * Holds one listed device as a value and a label text.
 */
namespace IO_Tools.ConnectionTypes {
	public class ConnectionDevice {
		public string Value { get; set; } = "";
		public string Label { get; set; } = "";
	}
}
