/*
 * Mirrors the spooler's DOC_INFO_1 layout, marshalling each field as a wide-character string for
 * StartDocPrinter.
 */
using System.Runtime.InteropServices;

// Structure declaration:
[StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
public struct DOCINFO
{
    [MarshalAs(UnmanagedType.LPWStr)]
    public string pDocName;
    [MarshalAs(UnmanagedType.LPWStr)]
    public string pOutputFile;
    [MarshalAs(UnmanagedType.LPWStr)]
    public string pDataType;
}
