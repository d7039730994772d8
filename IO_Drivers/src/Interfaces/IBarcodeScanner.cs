/*
 * Scanner contract with parameterless enable, disable and beep operations.
 */
namespace IO_Drivers.Interfaces
{
    public interface IBarcodeScanner
    {
        public void EnableScanner();

        public void DisableScanner();

        public void Beep();
    }
}
