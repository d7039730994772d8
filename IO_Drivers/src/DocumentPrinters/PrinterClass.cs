/*
 * Prints PDF files by running an external PDFPrint command against the printer named in a Printing
 * connection. PrintPDFDocument builds the command line and routes both output streams to
 * HandleConsoleResponse, which echoes each line to the console. It then blocks the caller until
 * the command exits.
 */
#nullable disable
using System.Diagnostics;
using IO_Drivers.Interfaces;
using IO_Tools;
using IO_Tools.ConnectionTypes;

namespace IO_Drivers.DocumentPrinters;

public class PrinterClass : DocumentPrinter, IDocumentPrinter
{
    public PrinterClass()
    {
        Drivername = "Generic System Printer";
        AvailableConnections = new ()
        {
            ConnectionType.Printing
        };
        HasOwnProcess = true;
    }
    
    public void PrintPDFDocument(string File)
    {
        // With any other connection type the method returns without printing or reporting
        // anything.
        if (Connection is Printing PrintingConnection)
        {
            ProcessStartInfo StartInfo = new ProcessStartInfo();
            StartInfo.RedirectStandardError = true; 
            StartInfo.RedirectStandardOutput = true;
            StartInfo.WindowStyle = ProcessWindowStyle.Hidden;
            StartInfo.FileName = "PDFPrint";
            StartInfo.ArgumentList.Add("print");
            // Each option is a separate ArgumentList entry, so a printer name or path containing
            // spaces needs no extra quoting.
            StartInfo.ArgumentList.Add("-p=" + PrintingConnection.Printer);
            StartInfo.ArgumentList.Add("-f=" + File);
            StartInfo.RedirectStandardError = true; 
            StartInfo.RedirectStandardOutput = true;
            
            System.Diagnostics.Process PdfPrintProcess = new System.Diagnostics.Process { StartInfo = StartInfo };
            PdfPrintProcess.ErrorDataReceived += HandleConsoleResponse;
            PdfPrintProcess.OutputDataReceived += HandleConsoleResponse;
            PdfPrintProcess.Start();
            // Asynchronous line reading may only begin after Start. Draining both redirected
            // streams keeps the child from stalling on a full pipe before WaitForExit can return.
            PdfPrintProcess.BeginErrorReadLine();
            PdfPrintProcess.BeginOutputReadLine();
            PdfPrintProcess.WaitForExit();
        }
    }

    private void HandleConsoleResponse(object Sender, DataReceivedEventArgs Args)
    {
        // Args.Data is null when a stream closes, which writes an empty line.
        Console.WriteLine(Args.Data);
    }
}
