using System;

internal class Program
{
    /*
     * CTEP console tool
     *
     * Opens the CTEP library on a port for the payment terminal to connect to, takes the till's
     * EasyCTEP requests on STDIN (as HexString) and prints the terminal's answers on STDOUT.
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
