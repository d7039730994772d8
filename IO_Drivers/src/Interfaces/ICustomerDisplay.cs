/*
 * Customer display contract that reports a line width and accepts two text lines.
 */
namespace IO_Drivers.Interfaces
{
    public interface ICustomerDisplay
    {
        public int GetLineWidth();

        public void Update(string Line1, string Line2);
    }
}
