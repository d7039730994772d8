/*
 * Document printer contract with one call that prints a PDF named by a string.
 */
namespace IO_Drivers.Interfaces
{
    public interface IDocumentPrinter
    {
        #region Print functions
        public void PrintPDFDocument(string File);
        #endregion
    }
}
