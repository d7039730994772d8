/*
 * Callback carrying an alive flag. MarshalAs U1 passes the bool as one byte in native interop.
 */
using System.Runtime.InteropServices;

namespace CTEPDotNetLib
{
    public delegate void IsAliveResultDelegate([MarshalAs(UnmanagedType.U1)] bool alive);
}
