/*
 * Converts between bytes, spaced hex text and ASCII text; the two text-to-text methods chain
 * through bytes.
 */
using System;
using System.Linq;
using System.Text;

namespace IO_Tools {
	public class Convert {
		public static byte[] HexStringToBytes(string Input) {
			Input = Input.Replace(" ", "");
			// Spaces are dropped and pairs are read from even offsets, so "1B 06" gives 1B, 06; an
			// odd digit count throws at the last pair.
			return Enumerable.Range(0, Input.Length).Where(x => x % 2 == 0).Select(x => System.Convert.ToByte(Input.Substring(x, 2), 16)).ToArray();
		}

		public static string BytesToHexString(byte[] Input) {
			return BitConverter.ToString(Input).Replace("-", " ");
		}

		public static byte[] PlainTextToBytes(string Input) {
			return Encoding.ASCII.GetBytes(Input);
		}

		public static string BytesToPlainText(byte[] Input) {
			return Encoding.ASCII.GetString(Input);
		}

		public static string PlainTextToHexString(string Input) {
			return BytesToHexString(PlainTextToBytes(Input));
		}

		public static string HexStringToPlainText(string Input) {
			return BytesToPlainText(HexStringToBytes(Input));
		}
	}
}
