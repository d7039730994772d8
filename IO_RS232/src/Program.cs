using System;

internal class Program
{
    /*
     * RS232 console tool
     * 
     * This application watches for STDIN and attempts to send whatever 
     * it receives to the opened COM port (converting from HexString to byte format prior to sending).
     * It also watches for incoming data on the COM port and prints the data to STDOUT.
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
            // Any failure escaping the verb is printed to stdout as PROC 15, and the process still
            // exits with code 0.
            Console.WriteLine("PROC 15 " + ExceptionInfo.Message);
            Environment.Exit(0);
        }
    }
}
