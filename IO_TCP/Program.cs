using System;

internal class Program
{
    /*
     * TCP console tool
     *
     * This application connects to a device on the network, sends whatever it receives on STDIN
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
