/*
 * Converts between this wrapper's types and the payment library's objects. The helpers map enums
 * to the strings and option names the library expects and flatten receipt lines into fixed-width
 * text. They also turn a response header into a TransactionProgressInfo and copy additional data
 * both ways between the library's 1-indexed key/value store and a Dictionary. AdyenPosReceipt,
 * AdyenPosReceipts and AdyenPosTransaction build their results through these helpers.
 */
using System;
using System.Collections.Generic;
using System.Text;
using Adyen;

namespace EFTServer.Comm.Adyen
{
    public static class Extentions
    {
        /// <summary>
        /// Any type other than GoodsServices or Refund maps to "UNKNOWN".
        /// </summary>
        public static string GetTransactionType(this TransactionTypeEnum type)
        {
            switch (type)
            {
                case TransactionTypeEnum.GoodsServices:
                    return "GOODS_SERVICES";
                case TransactionTypeEnum.Refund:
                    return "REFUND";
            }

            return "UNKNOWN";
        }

        /// <summary>
        /// Adds the name of every GiftcardOptions member whose bits are all set in the input, in
        /// the order Enum.GetValues returns them. A zero-valued member, if the enum defines one,
        /// always passes HasFlag and is always added.
        /// </summary>
        public static TenderOption SetTenderOption (this TenderOption comTenderOptions, GiftcardOptions tenderOptions)
        {
            foreach (GiftcardOptions tenderOption in Enum.GetValues(typeof(GiftcardOptions)))
            {
                var tenderOptionStr = Enum.GetName(typeof(GiftcardOptions), tenderOption);
                if (tenderOptions.HasFlag(tenderOption))
                {
                    comTenderOptions.AddOption(tenderOptionStr ?? "");
                }
            }
            return comTenderOptions;
        }

        /// <summary>
        /// Works like the GiftcardOptions overload, using TransactionOptions member names.
        /// </summary>
        public static TenderOption SetTenderOption(this TenderOption comTenderOptions, TransactionOptions tenderOptions)
        {
            foreach (TransactionOptions tenderOption in Enum.GetValues(typeof(TransactionOptions)))
            {
                var tenderOptionStr = Enum.GetName(typeof(TransactionOptions), tenderOption);
                if (tenderOptions.HasFlag(tenderOption))
                {
                    comTenderOptions.AddOption(tenderOptionStr ?? "");
                }
            }
            return comTenderOptions;
        }


        public static List<string> ToLinesList(this ReceiptLines receiptLines, int lineCharacters = 40)
        {
            var result = new List<string>();

            var nlines = receiptLines.GetLineCount();
            // Lines are indexed from 1, matching the library.
            for (var i = 1; i <= nlines; i++)
            {
                object indent = null, lineText = null, lineValue = null, lineStyle = null;
                receiptLines.GetReceiptLine(i, ref indent, ref lineText, ref lineValue, ref lineStyle);
                var lineTextStr = lineText != null ? lineText.ToString() : "";
                var lineValueStr = lineValue != null ? lineValue.ToString() : "";

                lineTextStr = FixUTF8(lineTextStr);
                lineValueStr = FixUTF8(lineValueStr);

                // The text is padded so that text plus value fill the width. With width 40, text
                // Total and value 12.50 (5 characters), the text is padded to 35 characters,
                // giving a 40-character line.
                var lineString = lineTextStr.PadRight(lineCharacters - lineValueStr.Length, ' ') + lineValueStr;
                // The line is wrapped in the two marker strings only when it has both text and
                // value and its style is Emphasis; other lines are added plain.
                if (lineStyle != null && lineTextStr.Length > 0 && lineValueStr.Length > 0 && lineStyle.ToString() == "Emphasis") //Ne folosim de acest <B>
                    lineString = "<B>" + lineString + "<N>";
                result.Add(lineString);
            }
            return result;
        }

        private static string FixUTF8(string brokenUTF8)
        {
            // The string becomes bytes through Encoding.Default and those bytes are read back as
            // UTF-8, so the result depends on the process default encoding; where that is UTF-8,
            // the text comes back unchanged.
            var data = Encoding.Default.GetBytes(brokenUTF8);
            return Encoding.UTF8.GetString(data);
        }

        public static TransactionProgressInfo ToProgressInfo(this ResponseHdr headerObj, string refusalReasonToStr = null)
        {
            object tenderState = null, hasSignatureData = null, hasReceiptData = null, tenderReceiptType = null;
            headerObj.GetTenderState(ref tenderState, ref hasSignatureData, ref hasReceiptData, ref tenderReceiptType);
            // Payload receives every key/value pair of the header's additional data.
            var dict = headerObj.GetAdditionalData().ToDictionary();

            var progressInfo = new TransactionProgressInfo
            {
                RefusalReason = refusalReasonToStr,
                Payload = dict
            };

            try
            {
                // A null state maps to ERROR, and a name the enum does not define maps to
                // UNKNOWN.
                progressInfo.TenderState = tenderState != null ? (TenderState)Enum.Parse(typeof(TenderState), tenderState.ToString()) : TenderState.ERROR;
            }
            catch (Exception)
            {
                progressInfo.TenderState = TenderState.UNKNOWN;
            }

            return progressInfo;
        }
        
        public static Dictionary<string, string> ToDictionary(this AdditionalData additionalDataCom)
        {
            // Capacity is preset to the count, and positions 1 through count are read. A repeated
            // key makes Dictionary.Add throw ArgumentException.
            var count = additionalDataCom.Count();
            var additionalData = new Dictionary<string, string>(count);

            for (int i = 1; i <= count; i++)
            {
                object key = null;
                object value = null;
                additionalDataCom.GetData(i, ref key, ref value);
                additionalData.Add((string)key, (string)value);
            }

            return additionalData;
        }

        public static AdditionalData SetData(this AdditionalData additionalDataCom, Dictionary<string, string> additionalDataDict)
        {
            // Positions start at 1 and follow the dictionary's enumeration order, matching the
            // 1-based reads in ToDictionary.
            int position = 1;
            foreach (var keyValuePair in additionalDataDict)
            {
                object key = keyValuePair.Key;
                object value = keyValuePair.Value;
                additionalDataCom.SetData(position++, ref key, ref value);
            }
            return additionalDataCom;
        }
        
    }
}
