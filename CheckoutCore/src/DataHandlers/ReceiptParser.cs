/*
 * Turns a receipt dataset into calls on an IReceiptPrinter. Parse resets the printer and the
 * cached style first, then runs the base parse; ParseChildNode maps logo, cut, barcode, text and
 * line elements to printer calls. Styles are sent only when they differ from the Current* fields,
 * which mirror what was last sent, so these fields must change along with every style call. Text
 * elements are word-wrapped to the printer's line width and may hold inline [b]-style tags. Line
 * elements are laid out as padded columns of fixed or auto width, and rows repeat until the
 * multiline cells run out.
 */
using IO_Drivers;
using IO_Drivers.Interfaces;
using System;
using System.Linq;
using System.Text.RegularExpressions;
using System.Xml;

namespace CheckoutCore.DataHandlers
{
    public class ReceiptParser : DatasetParser
    {
        /// <summary>
        /// Set once in the constructor; every printer command in this class goes through it.
        /// </summary>
        private IReceiptPrinter Printer;

        /// <summary>
        /// Each handler compares against these cached values and sends a command only on a change.
        /// A printer style call made without updating its field would leave the cache wrong, and a
        /// later node could then skip a command it needs.
        /// </summary>
        private ReceiptFont CurrentFont;
        private ReceiptTextAlign CurrentAlign;
        private bool CurrentBold;
        private bool CurrentUnderLine;
        private bool CurrentItalic;
        private bool CurrentInverse;
        private ReceiptColor CurrentColor;
        /// <summary>
        /// Both sizes start at the normal size 1, and HandleReset sets them back to 1.
        /// </summary>
        private int CurrentCharWidth = 1;
        private int CurrentCharHeight = 1;
        public ReceiptParser(int DocumentId, IReceiptPrinter ReceiptPrinter) : base(DocumentId)
        {
            Printer = ReceiptPrinter;
        }
        /// <summary>
        /// The reset must come first so the cache and the printer agree before any node; otherwise
        /// a parser reused for a second receipt would start from the previous receipt's cached
        /// style.
        /// </summary>
        public void Parse(Dataset Receipt)
        {
            HandleReset();
            base.Parse(Receipt);
        }
        /// <summary>
        /// Names are compared after ToLower, so &lt;Text&gt; and &lt;text&gt; are treated the same.
        /// The method returns false after handling any of the five names here and true for every
        /// other name.
        /// </summary>
        public override bool ParseChildNode(XmlNode Node)
        {
            switch (Node.Name.ToLower())
            {
                case "logo":
                    AddLogo(Node);
                    return false;
                case "cut":
                    Printer.Cut();
                    return false;
                case "barcode":
                    AddBarcode(Node);
                    return false;
                case "text":
                    AddText(Node);
                    return false;
                case "line":
                    AddLine(Node);
                    return false;
            }
            return true;
        }

        public override void PassedIfStatement(XmlNode Node)
        {
            
        }

        public override void StartedRepeat(XmlNode Node)
        {

        }

        private ReceiptFont FetchFontFromAttribute(XmlNode Node)
        {
            // "a", and any value other than b, c or d, fall through the shared case to FONT_A.
            // HandleFont differs here: it keeps a default chosen by its caller.
            switch (GetXmlNodeAttribute(Node, "font").ToLower())
            {
                case "a":
                default:
                    return ReceiptFont.FONT_A;
                case "b":
                    return ReceiptFont.FONT_B;
                case "c":
                    return ReceiptFont.FONT_C;
                case "d":
                    return ReceiptFont.FONT_D;
            }
        }

        private void AddLogo(XmlNode Node)
        {
            // Logo and barcode default to center, but only alignment is set; font, bold and other
            // styles stay as the previous node left them.
            HandleAlign(Node, ReceiptTextAlign.CENTER);
            Printer.Logo();
        }
        private void AddBarcode(XmlNode Node)
        {
            HandleAlign(Node, ReceiptTextAlign.CENTER);
            // Parameters in the element text are replaced first, and the result is printed as
            // Code128 with fixed size arguments.
            Printer.Barcode(BarcodeType.Code128, ReplaceParameters(Node.InnerText), 100, 30);
        }
        private void AddText(XmlNode Node)
        {
            // Applies the node's own style, with FONT_A and left alignment as defaults, before any
            // text is sent.
            HandleDisplay(Node, false);

            // Matches a bracketed tag, optionally closed with /, whose name starts with one of
            // these lowercase or uppercase names. The lazy .*? lets any text follow up to the
            // first ], so [bold] is matched as well.
            Regex TagHelper = new Regex(@"\[\/?(?:b|i|u|r|dw|dh|red|B|I|U|R|DW|DH|RED).*?\]");

            ReceiptFont rFont = FetchFontFromAttribute(Node);

            // The wrap width uses the node's font attribute with the same FONT_A default that
            // HandleDisplay just applied, so text is measured in the font it is printed in.
            int MaxLength = Printer.GetLineWidth(rFont);
            string Text = ReplaceParameters(Node.InnerText);

            // Only uppercase and lowercase change the text; any other value leaves it as it is.
            string transform = GetXmlNodeAttribute(Node, "transform").ToLower();
            switch (transform)
            {
                case "uppercase":
                    Text = Text.ToUpper();
                    break;
                case "lowercase":
                    Text = Text.ToLower();
                    break;
                default:
                    break;
            }

            // Each source line is wrapped on its own and ends with a newline, the last one
            // included.
            foreach(string line in Text.Split('\n'))
            {
                // Counts printed characters, tags excluded and trailing spaces included. With
                // MaxLength 10 and "abc defgh ijk": "abc " reaches 4 and "defgh " reaches 10.
                // "ijk" would make 13 > 10, and 3 < 10, so a newline is sent and "ijk" starts the
                // next line at 3.
                int CurrentLineLength = 0;
                string[] Words = line.Split(' ');
                for(int i = 0; i < Words.Length; i++)
                {
                    int CleanLength = TagHelper.Replace(Words[i], "").Length;
                    // A break is sent only when the word is shorter than what is already on the
                    // line. A word at the start of a line, or one longer than the text before it,
                    // stays on the current line even if it runs past MaxLength.
                    if(CleanLength + CurrentLineLength > MaxLength && CleanLength < CurrentLineLength)
                    {
                        Printer.Text("\n");
                        CurrentLineLength = 0;
                    }
                    // Runs only for a word containing tags. "[b]Total[/b]" splits into "", "Total"
                    // and "" with the matches [b] and [/b], so bold goes on, Total is printed,
                    // then bold goes off; only the 5 letters count toward the line.
                    if(CleanLength != Words[i].Length)
                    {
                        // Regex.Split gives the text before each tag, then the text after the
                        // last one, so tag N is applied after piece N.
                        MatchCollection Matches = TagHelper.Matches(Words[i]);
                        string[] Pieces = TagHelper.Split(Words[i]);
                        for (int MatchIndex = 0; MatchIndex < Pieces.Length; MatchIndex++)
                        {
                            string word = Pieces[MatchIndex];
                            // Empty pieces, from a tag at either end of the word or two tags in a
                            // row, print nothing.
                            if (word.Length > 0)
                            {
                                Printer.Text(word);
                                CurrentLineLength += word.Length;
                            }
                            // There is always one more piece than there are matches, so the final
                            // piece has no tag after it.
                            if (MatchIndex < Matches.Count)
                            {
                                // Unknown tags such as one with extra text inside the brackets do
                                // nothing. The cached state follows each tag, so the next node
                                // sends what it needs.
                                switch(Matches[MatchIndex].Value.ToLower())
                                {
                                    case "[b]":
                                        Printer.Bold(true);
                                        CurrentBold = true;
                                        break;
                                    case "[/b]":
                                        Printer.Bold(false);
                                        CurrentBold = false;
                                        break;
                                    case "[i]":
                                        Printer.Italic(true);
                                        CurrentItalic = true;
                                        break;
                                    case "[/i]":
                                        Printer.Italic(false);
                                        CurrentItalic = false;
                                        break;
                                    case "[u]":
                                        Printer.Underline(true);
                                        CurrentUnderLine = true;
                                        break;
                                    case "[/u]":
                                        Printer.Underline(false);
                                        CurrentUnderLine = false;
                                        break;
                                    case "[r]":
                                        Printer.Inverse(true);
                                        CurrentInverse = true;
                                        break;
                                    case "[/r]":
                                        Printer.Inverse(false);
                                        CurrentInverse = false;
                                        break;
                                    case "[dw]":
                                        Printer.CharWidth(2);
                                        CurrentCharWidth = 2;
                                        break;
                                    case "[/dw]":
                                        Printer.CharWidth(1);
                                        CurrentCharWidth = 1;
                                        break;
                                    case "[dh]":
                                        Printer.CharHeight(2);
                                        CurrentCharHeight = 2;
                                        break;
                                    case "[/dh]":
                                        Printer.CharHeight(1);
                                        CurrentCharHeight = 1;
                                        break;
                                    case "[red]":
                                        Printer.Color(ReceiptColor.RED);
                                        CurrentColor = ReceiptColor.RED;
                                        break;
                                    case "[/red]":
                                        Printer.Color(ReceiptColor.BLACK);
                                        CurrentColor = ReceiptColor.BLACK;
                                        break;
                                }
                            }
                        }
                        // The space is sent after all of the word's tags have run, so a closing
                        // tag at the end of the word leaves the space unstyled. No space follows
                        // the last word.
                        if(i != Words.Length - 1)
                        {
                            CurrentLineLength++;
                            Printer.Text(" ");
                        }
                    }
                    else
                    {
                        // Adds the word plus one for its trailing space, except for the last word
                        // of the line.
                        CurrentLineLength += CleanLength + ((i == Words.Length - 1) ? 0 : 1);
                        Printer.Text($"{Words[i]}{((i == Words.Length - 1) ? "" : " ")}");
                    }
                }
                Printer.Text("\n");
            }
        }

        /// <summary>
        /// Sets every cached field to the value the handlers compare against after Printer.Reset; a
        /// field left out here would keep a stale value and suppress a command.
        /// </summary>
        public void HandleReset()
        {
            Printer.Reset();
            CurrentFont = ReceiptFont.FONT_A;
            CurrentAlign = ReceiptTextAlign.LEFT;
            CurrentBold = false;
            CurrentUnderLine = false;
            CurrentItalic = false;
            CurrentInverse = false;
            CurrentColor = ReceiptColor.BLACK;
            CurrentCharWidth = 1;
            CurrentCharHeight = 1;
        }

        /// <summary>
        /// Cell is true inside a line, where alignment is done by padding, so the printer alignment
        /// is left alone, and a cell without a font keeps the line's font its width was measured in.
        /// </summary>
        private void HandleDisplay(XmlNode Node, bool Cell)
        {
            HandleFont(Node, Cell ? FetchFontFromAttribute(Node.ParentNode) : ReceiptFont.FONT_A);
            if (!Cell)
            {
                HandleAlign(Node, ReceiptTextAlign.LEFT);
            }
            // A style attribute that is missing or not "true" counts as off, so a node switches
            // off any style it does not ask for instead of inheriting it from the previous node.
            bool bold = GetXmlNodeAttribute(Node, "bold").ToLower() == "true";
            if (bold != CurrentBold)
            {
                Printer.Bold(bold);
                CurrentBold = bold;
            }
            bool underline = GetXmlNodeAttribute(Node, "underline").ToLower() == "true";
            if (underline != CurrentUnderLine)
            {
                Printer.Underline(underline);
                CurrentUnderLine = underline;
            }
            bool italic = GetXmlNodeAttribute(Node, "italic").ToLower() == "true";
            if (italic != CurrentItalic)
            {
                Printer.Italic(italic);
                CurrentItalic = italic;
            }
            bool inverse = GetXmlNodeAttribute(Node, "inverse").ToLower() == "true";
            if (inverse != CurrentInverse)
            {
                Printer.Inverse(inverse);
                CurrentInverse = inverse;
            }
            // Only "red" is recognized; any other value means black.
            ReceiptColor color = (GetXmlNodeAttribute(Node, "color").ToLower() == "red") ? ReceiptColor.RED : ReceiptColor.BLACK;
            if (color != CurrentColor)
            {
                Printer.Color(color);
                CurrentColor = color;
            }
            // Locals shadow the fields; the fields are compared and updated only below.
            // A missing or invalid value keeps the normal size 1.
            int CurrentCharWidth;
            if (!int.TryParse(GetXmlNodeAttribute(Node, "char-width"), out CurrentCharWidth))
                CurrentCharWidth = 1;
            int CurrentCharHeight;
            if (!int.TryParse(GetXmlNodeAttribute(Node, "char-height"), out CurrentCharHeight))
                CurrentCharHeight = 1;
            // double-width and double-height override char-width and char-height, so
            // char-width="3" together with double-width="true" sends width 2.
            if (GetXmlNodeAttribute(Node, "double-width").ToLower() == "true")
            {
                CurrentCharWidth = 2;
            }
            if (GetXmlNodeAttribute(Node, "double-height").ToLower() == "true")
            {
                CurrentCharHeight = 2;
            }
            if (CurrentCharWidth != this.CurrentCharWidth)
            {
                Printer.CharWidth(CurrentCharWidth);
                this.CurrentCharWidth = CurrentCharWidth;
            }
            if (CurrentCharHeight != this.CurrentCharHeight)
            {
                Printer.CharHeight(CurrentCharHeight);
                this.CurrentCharHeight = CurrentCharHeight;
            }
        }

        private void HandleFont(XmlNode Node, ReceiptFont Default)
        {
            // Falls back to Default when font is missing or not a to d. For a cell, Default is the
            // parent line's font; for a text node it is FONT_A.
            ReceiptFont font = Default;

            switch (GetXmlNodeAttribute(Node, "font").ToLower())
            {
                case "a":
                    font = ReceiptFont.FONT_A;
                    break;
                case "b":
                    font = ReceiptFont.FONT_B;
                    break;
                case "c":
                    font = ReceiptFont.FONT_C;
                    break;
                case "d":
                    font = ReceiptFont.FONT_D;
                    break;

            }
            if (font != CurrentFont)
            {
                Printer.Font(font);
                CurrentFont = font;
            }
        }

        private void HandleAlign(XmlNode Node, ReceiptTextAlign Default)
        {
            // Follows the same change-only pattern as HandleFont; any align value other than left,
            // center or right takes the caller's default (center for logo and barcode, left for
            // text).
            ReceiptTextAlign align = Default;
            switch (GetXmlNodeAttribute(Node, "align").ToLower())
            {
                case "left":
                    align = ReceiptTextAlign.LEFT;
                    break;
                case "center":
                    align = ReceiptTextAlign.CENTER;
                    break;
                case "right":
                    align = ReceiptTextAlign.RIGHT;
                    break;
            }
            if (align != CurrentAlign)
            {
                Printer.Align(align);
                CurrentAlign = align;
            }
        }

        private void AddLine(XmlNode Node)
        {
            // The line's own font serves as both value and default, so HandleFont ends on that
            // font, and the width is measured in it.
            ReceiptFont font = FetchFontFromAttribute(Node);
            HandleFont(Node, font);
            int MaxLineLength = Printer.GetLineWidth(font);

            // The first pass sums fixed widths and all left and right margins into InsertionLength
            // and counts auto cells in Columns. For example, with width 42 and cells width=10,
            // width=auto left=2 and width=auto, the fixed part is 12 and Columns is 2, giving
            // AutoLength = floor(30/2) = 15.
            int InsertionLength = 0;
            int Columns = 0;

            foreach (XmlNode Cell in Node.ChildNodes)
            {
                string CellWidth = GetXmlNodeAttribute(Cell, "width");
                if(CellWidth == "auto")
                {
                    Columns++;
                }
                else
                {
                    // Any width other than auto, and any non-empty left or right, goes through
                    // int.Parse, which throws FormatException on text that is not an integer.
                    InsertionLength += int.Parse(CellWidth);
                }
                string Left = GetXmlNodeAttribute(Cell, "left");
                string Right = GetXmlNodeAttribute(Cell, "right");
                if (Left != "")
                {
                    InsertionLength += int.Parse(Left);
                }
                if (Right != "")
                {
                    InsertionLength += int.Parse(Right);
                }
            }

            // Only auto cells use this value. The result is rounded down, so 31 spare characters
            // over 2 auto cells gives 15 each, with 1 left unused at the end of the line.
            int AutoLength = (int)Math.Floor((MaxLineLength - InsertionLength) / (double)Columns);

            // Each pass prints one row. LongerText becomes true when a multiline cell still has
            // words left over, and that forces another pass.
            bool LongerText;
            do
            {
                LongerText = false;
                foreach (XmlNode Cell in Node.ChildNodes)
                {
                    // Read again on every pass because InnerText is rewritten below to hold only
                    // what is still to be printed; once the line finishes, every cell node in the
                    // XML is empty.
                    string CellContents = ReplaceParameters(Cell.InnerText);

                    // Compared exactly with "true", without ToLower, unlike the style attributes
                    // that HandleDisplay reads.
                    bool MultiLine = GetXmlNodeAttribute(Cell, "multiline") == "true";

                    string CellWidth = GetXmlNodeAttribute(Cell, "width");
                    int CellLength = (CellWidth == "auto") ? AutoLength : int.Parse(CellWidth);

                    string CellEllipsis = GetXmlNodeAttribute(Cell, "ellipsis");

                    string CellFinal = "";
                    if (!MultiLine)
                    {
                        CellFinal = CellContents;
                        // With width 8 and ellipsis "..", "Chocolate bar" becomes "Chocol..",
                        // which is the first 8 - 2 characters plus the ellipsis; without an
                        // ellipsis the text is simply cut to the width.
                        if (CellFinal.Length > CellLength)
                        {
                            CellFinal = CellFinal.Substring(0, CellLength - CellEllipsis.Length) + CellEllipsis;
                        }
                        // Cleared after the first row, so any later rows print this cell as
                        // padding only.
                        Cell.InnerText = "";
                    }
                    else
                    {
                        string[] Words = CellContents.Split(' ');
                        // Emptied once placed, so later rows print it blank.
                        Cell.InnerText = "";
                        // Words are added while the result stays strictly below CellLength, each
                        // followed by a space if there is room. With width 10 and "red apple pie":
                        // first "red ", then "red apple" (9, and no space, since 10 is not below
                        // 10); "pie" does not fit and is kept for the next row.
                        for (int i = 0; i < Words.Length; i++)
                        {
                            if (CellFinal.Length + Words[i].Length < CellLength)
                            {
                                CellFinal += Words[i];
                                if (CellFinal.Length + 1 < CellLength)
                                {
                                    CellFinal += " ";
                                }
                            }
                            else
                            {
                                // A word longer than the whole cell is cut, so every row takes
                                // some of it.
                                if (CellFinal.Length == 0)
                                {
                                    CellFinal = Words[i].Substring(0, CellLength);
                                    Words[i] = Words[i].Substring(CellLength);
                                }
                                CellFinal = CellFinal.Trim(); //Remove already added spaces as the algorith will add them.
                                // The unplaced words, including the rest of a word that was cut,
                                // become the cell's text for the next pass; LongerText becomes
                                // true only if something is left.
                                Cell.InnerText = String.Join(' ', Words.Skip(i)).Trim();
                                LongerText |= Cell.InnerText != "";
                                break;
                            }
                        }
                    }

                    // An empty pad would never make CellFinal longer, and the while loop below
                    // would not end.
                    string CellPadding = GetXmlNodeAttribute(Cell, "padding-char");
                    CellPadding = (CellPadding != "") ? CellPadding : " "; // If it is empty then default it to a space
                    while (CellFinal.Length < CellLength) // Make the final content the right size
                    {
                        // Compared as written, without ToLower; any value other than right or
                        // center pads on the right.
                        switch (GetXmlNodeAttribute(Cell, "align"))
                        {
                            case "right":
                                CellFinal = CellPadding + CellFinal;
                                break;
                            case "center":
                                // Center pads both sides, and the Substring below trims the excess
                                // from the right. For example, "abc" in width 6 with "_" grows to
                                // "__abc__" and is then cut to "__abc_"; longer padding strings
                                // are cut the same way.
                                CellFinal = CellPadding + CellFinal + CellPadding;
                                break;
                            default:
                            case "left":
                                CellFinal = CellFinal + CellPadding;
                                break;
                        }
                    }
                    CellFinal = CellFinal.Substring(0, CellLength); // Remove padding characters

                    string CellLeft = GetXmlNodeAttribute(Cell, "left");
                    string CellRight = GetXmlNodeAttribute(Cell, "right");

                    // Margins are added as spaces outside the cell width, matching the amounts
                    // counted into InsertionLength in the first pass. Because HandleDisplay runs
                    // before the text is printed, they take the cell's styles, such as inverse or
                    // underline.
                    if (CellLeft != "")
                    {
                        CellFinal = new string(' ', int.Parse(CellLeft)) + CellFinal;
                    }

                    if (CellRight != "")
                    {
                        CellFinal = CellFinal + new string(' ', int.Parse(CellRight));
                    }

                    // The style is applied just before each cell's text, and nothing resets it
                    // between cells, so a cell without a style attribute switches that style off.
                    HandleDisplay(Cell, true);
                    Printer.Text(CellFinal);
                }
                Printer.Text("\n");
            } while (LongerText);
        }

        /// <summary>
        /// Only this method calls Printer.Write; every other method in this class uses the other
        /// printer calls.
        /// </summary>
        public void Print()
        {
            Printer.Write();
        }
    }
}
