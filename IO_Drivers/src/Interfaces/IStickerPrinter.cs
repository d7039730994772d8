/*
 * Sticker printer contract that asynchronously prints a sticker string with a copy count.
 */
using System.Threading.Tasks;

namespace IO_Drivers.Interfaces
{
    public interface IStickerPrinter
    {
        #region Print functions
        public Task PrintSticker(string Sticker, int Copies);
        #endregion
    }
}
