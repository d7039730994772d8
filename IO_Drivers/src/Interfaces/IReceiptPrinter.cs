/*
 * Defines the receipt printer contract along with its font, alignment and colour options, each of
 * which also has an AUTO member. Styling calls such as font, alignment, emphasis, colour and
 * character size sit beside content calls such as text, barcode, image, logo and cut. Write and
 * Reset are separate parameterless calls.
 */
using System;

namespace IO_Drivers.Interfaces
{
    #region Enums
    public enum ReceiptFont
    {
        FONT_A,
        FONT_B,
        FONT_C,
        FONT_D,
        AUTO
    }

    public enum ReceiptTextAlign
    {
        LEFT,
        CENTER,
        RIGHT,
        AUTO
    }

    public enum ReceiptColor
    {
        BLACK,
        RED,
        AUTO
    }
    #endregion

    public interface IReceiptPrinter
    {
        #region Misc
        public void Reset();

        public void Logo();

        public void UploadLogo(string Path);
        #endregion

        #region Configuration
        public void Font(ReceiptFont Font);

        /// <summary>
        /// The width is looked up per font, so different fonts can report different widths.
        /// </summary>
        public int GetLineWidth(ReceiptFont Font);

        public void Align(ReceiptTextAlign Align);

        public void Bold(bool Enable);

        public void Underline(bool Enable);

        public void Italic(bool Enable);

        public void Inverse(bool Enable);

        public void Color(ReceiptColor Color);

        public void CharWidth(int Width);

        public void CharHeight(int Height);
        #endregion

        #region Page
        public void Barcode(BarcodeType Type, string Code, int Width, int Height);

        public void Image(string Path, int Width, int Height);
        #endregion

        #region Text functions
        public void Cut();

        public void Text(string Text);

        public void Write();
        #endregion
    }
}
