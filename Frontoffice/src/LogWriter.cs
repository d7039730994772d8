/*
 * Writes each WriteLine(string) line to the file with a local timestamp, and echoes the bare text
 * to standard output.
 */
using System;
using System.IO;
using System.Security;
using System.Text;

namespace Frontoffice
{
    public class LogWriter : StreamWriter
    {
        public LogWriter(string path) : base(path) { }
        public LogWriter(string path, bool append) : base(path, append) { }
        public LogWriter(Stream stream) : base(stream) { }
        public LogWriter(Stream stream, Encoding encoding) : base(stream, encoding) { }

        public override void WriteLine(string value)
        {
            base.WriteLine(DateTime.Now.ToString("yyyy-MM-dd_HH:mm:ss") + " " + value);

            // Uses the raw stdout stream because Console.Out is this writer once Program installs
            // it.
            Stream Out = Console.OpenStandardOutput();
            Out.Write(Encoding.UTF8.GetBytes(value + base.NewLine));
            Out.Close();
        }
    }
}
