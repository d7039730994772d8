/*
 * Carries an error message together with three numeric result codes, for the PED, the PSP and the
 * library, and turns each nonzero code into readable text through the given PosHelper when the
 * exception is built.
 */
using System;


namespace EFTServer.Comm.Adyen
{
    public class AdyenException : Exception
    {
        public AdyenException(string message, int pedResult, int pspResult, int libResult, PosHelper posHelper) : base(message)
        {
            PedResultCode = pedResult;
            PspResultCode = pspResult;
            LibResultCode = libResult;
            //error code to readable descritpion
            PedResult = PedResultCode != 0 ? posHelper.GetPEDresultStr(PedResultCode) : "";
            PspResult = PspResultCode != 0 ? posHelper.GetPSPresultStr(PspResultCode) : "";
            LibResult = LibResultCode != 0 ? posHelper.GetLIBresultStr(LibResultCode) : "";
        }

        public int PedResultCode;
        public int PspResultCode;
        public int LibResultCode;

        public string PedResult;
        public string PspResult;
        public string LibResult;
    }
}
