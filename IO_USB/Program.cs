using System;

internal class Program
{
    /*
     * USB console tool
     *
     * This application opens a USB HID device node, sends whatever it receives on STDIN
     * to it (converting from HexString to byte format prior to sending) and prints the data the
     * device sends to STDOUT.
     *
     */

    public static void Main(string[] args)
    {
        try
        {
            CLAP.Parser.Run<Implementation>(args);
        }
        catch (Exception ExceptionInfo)
        {
            Console.WriteLine("PROC 15 " + ExceptionInfo.Message);
            Environment.Exit(0);
        }
    }
}
