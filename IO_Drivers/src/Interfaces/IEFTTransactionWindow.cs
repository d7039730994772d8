/*
 * Contract for a window initialized with an amount and an EFT terminal.
 */
namespace IO_Drivers.Interfaces
{
    public interface IEFTTransactionWindow
    {
        public void Initialize(double Amount, IEFTTerminal Terminal);
    }
}
