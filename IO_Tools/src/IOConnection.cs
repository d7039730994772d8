/*
 * Declares IOConnection, a class with no members of its own.
 */
namespace IO_Tools {
	public class IOConnection {
	}
}
