// Stand-in for the SafeFileWrite package (not served): writes a file atomically by writing a
// temporary file beside it and moving that over the target. Missing folders are created.
using System.IO;

namespace SafeFileWrite
{
    public static class SafeFileWrite
    {
        public static void WriteAllText(string path, string contents) => Write(path, temp => File.WriteAllText(temp, contents));

        public static void WriteAllBytes(string path, byte[] bytes) => Write(path, temp => File.WriteAllBytes(temp, bytes));

        static void Write(string path, System.Action<string> write)
        {
            var folder = Path.GetDirectoryName(Path.GetFullPath(path))!;
            Directory.CreateDirectory(folder);
            var temp = Path.Combine(folder, "." + Path.GetFileName(path) + "." + System.Guid.NewGuid().ToString("N") + ".tmp");
            write(temp);
            File.Move(temp, path, true);
        }
    }
}
