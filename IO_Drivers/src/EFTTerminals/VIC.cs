/*
 * Drives an EFT terminal over a framed byte protocol. Transaction and CancelCurrentTransaction
 * build a header, a 24-byte field bitmap and field values. SendVICMessage escapes that message,
 * adds a block number, an end byte and a two-byte checksum, and starts the frame with 0x02.
 * HandleTerminalResponse treats two-byte replies as acknowledgements, verifies longer frames,
 * answers each with 0x06 or 0x15 plus its block number, and forwards transaction responses.
 * HandleTransactionResponse walks the bitmap for the status code and receipt and reports them
 * through the stored callback. A watchdog thread reports ConnectionFailure if no acknowledgement
 * arrives.
 */
#nullable disable
using System.Collections;
using IO_Drivers.Interfaces;
using IO_Tools;
using IO_Tools.ConnectionTypes;

namespace IO_Drivers.EFTTerminals;

public class VIC : Driver, IEFTTerminal
{
    /// <summary>
    /// Counter behind the four-byte identifier in each transaction message. It is incremented
    /// before use, so the first transaction sends 1.
    /// </summary>
    private int TransactionId;
    /// <summary>
    /// Set by a two-byte 0x06 reply and read by the watchdog thread one second after Transaction
    /// sends its frame.
    /// </summary>
    private bool TransactionStarted;
    /// <summary>
    /// Callback from the latest Transaction call; both HandleTransactionResponse and
    /// AwaitTransactionAck report through it. It is null until Transaction has been called once.
    /// </summary>
    private TransactionResponse CurrentTransactionResponse;
    private TransactionEvent CurrentTransactionEvent;

    /// <summary>
    /// -1 means no frame has been sent yet; GetSequenceByte then starts from 255.
    /// </summary>
    private int CurrentSequence = -1;

    public VIC()
    {
        Drivername = "VIC 1.07/13";
        AvailableConnections = new()
        {
            ConnectionType.RS232,
            ConnectionType.TCP
        };
        DataReceived += HandleTerminalResponse;
    }
    
    public void HandleTerminalResponse(object Sender, ProcessDataReceivedEventArgs Args)
    {
        if (Args.Buffer.Length == 0) return;
        
        // Buffers that start with anything other than 0x02, 0x06 or 0x15 are dropped without any
        // reply, as is an empty buffer.
        if (Args.Buffer[0] != 0x02 && Args.Buffer[0] != 0x06 && Args.Buffer[0] != 0x15) return;
        // A two-byte buffer is the terminal's answer to a frame this driver sent. 0x06 marks the
        // transaction as started for AwaitTransactionAck. 0x15 is ignored, and the frame is not
        // sent again.
        if (Args.Buffer.Length == 2)
        {
            if (Args.Buffer[0] == 0x06 )
            {
                TransactionStarted = true;
                return;
            }
            if (Args.Buffer[0] == 0x15)
            {
                return;
            }
        }
        
        // Drops the leading byte and the two trailing checksum bytes. What remains is the block
        // number, the escaped body and the end byte, the same span SendVICMessage checksums. A
        // 10-byte buffer gives a 7-byte Message.
        byte[] Message = Args.Buffer.Skip(1).Take(Args.Buffer.Length - 3).ToArray();
        byte[] CRC = CalculateCRC(Message);

        // The two checksum bytes are compared in the order CalculateCRC returns them, low byte
        // first and high byte second.
        if (CRC[0] != Args.Buffer[^2] || CRC[1] != Args.Buffer[^1])
        {
            // A mismatched frame is answered with 0x15 and its block number and is not parsed.
            WriteBuffer(new byte[] { 0x15, Message[0] });
            return;
        }
            
        // The positive reply goes out before parsing, so the terminal is acknowledged even when
        // the content is not a transaction response.
        WriteBuffer(new byte[] { 0x06, Message[0] });
        // The block number is removed before un-escaping; DlMessage still ends with the end byte.
        byte[] DlMessage = StripDLEFromMessage(Message.Skip(1).ToArray());
        // Bytes 2 and 3 select the message type, the same offsets where Transaction writes 0x56
        // 0x44. Only 0x50 followed by 0x44 or 0x45 is parsed further, and its bitmap starts at
        // byte 4.
        if (DlMessage[2] == 0x50)
        {
            if (DlMessage[3] == 0x44 || DlMessage[3] == 0x45)
            {
                HandleTransactionResponse(DlMessage.Skip(4).ToArray());
            }
        }
    }

    /// <summary>
    /// Response begins with a 24-byte bitmap. Its bits, numbered from 1, mark which fields follow,
    /// in ascending field order. Each present field is skipped by its length; only field 4 (the
    /// status code) and field 145 (the receipt) are read.
    /// </summary>
    private void HandleTransactionResponse(byte[] Response)
    {
        BitArray Bitmap = ConvertBitmap(Response.Take(24).ToArray());
        // From here on, Response always starts at the next unread field, so each block below must
        // run in ascending field order.
        Response = Response.Skip(24).ToArray();
        
        // These defaults are reported when field 4 or field 145 is absent.
        int ResponseCode = -1;
        String Receipt = "";
        
        #region Data Parsing

        // Field numbers are 1-based, hence the "- 1" on every index. If any skip length here is
        // wrong, every later field, including the receipt, is read from the wrong offset.
        if (Bitmap[2 - 1]) Response = Response.Skip(8).ToArray();
        if (Bitmap[3 - 1]) Response = Response.Skip(3).ToArray();
        if (Bitmap[4 - 1])
        {
            // The code is BCD: it is read as hex digits, so bytes 0x40 0x05 give the text "4005"
            // and the number 4005. If it does not parse, ResponseCode is -1, which GetStatusCode
            // maps to UnexpectedMessage.
            if (!Int32.TryParse(BitConverter.ToString(Response.Take(2).ToArray()).Replace("-",""), out ResponseCode))
                ResponseCode = -1;
            Response = Response.Skip(2).ToArray();
        } 
        if (Bitmap[6 - 1]) Response = Response.Skip(1).ToArray();
        if (Bitmap[9 - 1]) Response = Response.Skip(4).ToArray();
        if (Bitmap[11 - 1]) Response = Response.Skip(24).ToArray();
        if (Bitmap[21 - 1]) Response = Response.Skip(4).ToArray();
        if (Bitmap[22 - 1]) Response = Response.Skip(1).ToArray();
        if (Bitmap[23 - 1]) Response = Response.Skip(2).ToArray();
        // Field 36 starts with a two-byte BCD length. Bytes 0x00 0x15 read as "0015", so 2 + 15
        // bytes are skipped.
        if (Bitmap[36 - 1])
        {
            int Length = Int32.Parse(BitConverter.ToString(Response.Take(2).ToArray()).Replace("-",""));
            Response = Response.Skip(2 + Length).ToArray();
        } 
        if (Bitmap[125 - 1])
        {
            Response = Response.Skip(3).ToArray();
        } 
        if (Bitmap[126 - 1]) Response = Response.Skip(2).ToArray();
        // The receipt is the last field read. Its BCD length counts text bytes: 0x01 0x20 means
        // 120 bytes of text after the two length bytes.
        if (Bitmap[145 - 1])
        {
            int Length = Int32.Parse(BitConverter.ToString(Response.Take(2).ToArray()).Replace("-",""));
            Receipt = IO_Tools.Convert.BytesToPlainText(Response.Skip(2).Take(Length).ToArray());
        }
        #endregion
        
        try
        {
            // Only StatusCode and Receipt are filled; the other EFTResponseDetails fields keep
            // their defaults. Wrapping the call keeps a callback exception, or a null callback
            // before any Transaction, from escaping the data handler.
            CurrentTransactionResponse(new EFTResponseDetails()
            {
                StatusCode = GetStatusCode(ResponseCode),
                Receipt = Receipt
            });
        }
        catch (Exception e)
        {
            // There was no response I can catch, just drop the response I think.
        }
    }
    
    public string CustomWindow()
    {
        return null;
    }

    public int Timeout()
    {
        return 100;
    }

    /// <summary>
    /// Matches Transaction, which sends nothing for amounts of zero or below.
    /// </summary>
    public bool SupportNegativeTransactions()
    {
        return false;
    }

    /// <summary>
    /// Stores the callbacks first, so a zero or negative amount replaces them and then returns
    /// without sending anything or calling Response.
    /// </summary>
    public void Transaction(Double Amount, TransactionResponse Response, TransactionEvent Event)
    {
        CurrentTransactionResponse = Response;
        CurrentTransactionEvent = Event;
        if (!(Amount > 0)) return;
        // Layout: two header bytes, message type 0x56 0x44, then a bitmap. CreateBitmap's first
        // argument is the bitmap length in bytes and the rest are field numbers to flag. The value
        // bytes follow the bitmap in the order listed.
        byte[] Message = Combine(new byte[] { 0x01, 0x07 },
            new byte[] { 0x56, 0x44 },
            CreateBitmap(24, 3, 12, 16, 20, 21, 23, 25, 143, 179, 1, 65, 129),
            ConvertCurrencyAmount(Amount),
            new byte[] { 0x04 },
            new byte[] { 0x01 },
            new byte[] { 0x00, 0x1E },
            GetTransactionIdentifier(),
            new byte[] { 0x09, 0x78 },
            new byte[] { 0x01 },
            new byte[] { 0x00, 0x01 },
            new byte[] { 0x13 }
        );
        // Cleared before the watchdog starts and the frame is sent, so an early ACK still counts.
        TransactionStarted = false;
        // The watchdog gets its own thread so Transaction returns as soon as the frame is written.
        new Thread(AwaitTransactionAck).Start();
        SendVICMessage(Message);
    }
    
    // This is called on a basic thread
    private void AwaitTransactionAck()
    {
        // After one second with no two-byte 0x06 reply, ConnectionFailure is reported. An
        // acknowledged transaction gets its result later through HandleTransactionResponse
        // instead.
        Thread.Sleep(1000);
        if (!TransactionStarted)
        {
            CurrentTransactionResponse(new EFTResponseDetails()
            {
                StatusCode = EFTStatusCode.ConnectionFailure
            });
        }
    }

    /// <summary>
    /// Builds a cancel request the same way, with type 0x56 0x43 and a three-byte zero value. It
    /// leaves TransactionStarted and the stored callbacks unchanged, and any reply arrives through
    /// HandleTerminalResponse.
    /// </summary>
    public void CancelCurrentTransaction()
    {
        byte[] Message = Combine(new byte[] { 0x01, 0x07 },
            new byte[] { 0x56, 0x43 },
            CreateBitmap(24, 31, 179, 1, 65, 129),
            new byte[] { 0x00, 0x00, 0x00 },
            new byte[] { 0x13 }
        );
        SendVICMessage(Message);
    }
    
    /// <summary>
    /// Returns the block number for the next frame. The first call returns 255 and resets the
    /// counter to 0. Later calls return 0, 1, … 254 and then wrap to 0, so 255 is used only for the
    /// very first frame.
    /// </summary>
    private byte GetSequenceByte()
    {
        if (CurrentSequence == -1)
        {
            CurrentSequence = 255;
        }
        Byte Old = System.Convert.ToByte(CurrentSequence);
        CurrentSequence++;
        if (CurrentSequence >= 255)
        {
            CurrentSequence = 0;
        }
        return Old;
    }

    private byte[] ConvertCurrencyAmount(Double Amount)
    {
        // Converts to hundredths, so 12.34 becomes 1234. The cast drops any fraction the
        // two-decimal rounding leaves, so 12.345 gives 1234.
        int IntAmount = (int)Math.Round(Amount * 100, 2);
        // Only the low three bytes are sent, most significant first: 1234 = 0x0004D2 becomes 0x00
        // 0x04 0xD2.
        return new byte[] {(byte) ((IntAmount >> 16) & 0xFF), (byte) ((IntAmount >> 8) & 0xFF), (byte) ((IntAmount >> 0) & 0xFF)};
    }
    
    private byte[] GetTransactionIdentifier()
    {
        this.TransactionId += 1;
        // Four bytes, most significant first: identifier 1 becomes 0x00 0x00 0x00 0x01.
        return new byte[] {(byte) ((this.TransactionId >> 24) & 0xFF), (byte) ((this.TransactionId >> 16) & 0xFF), (byte) ((this.TransactionId >> 8) & 0xFF), (byte) ((this.TransactionId) & 0xFF)};
    }

    /// <summary>
    /// Sets 1-based field numbers in a bitmap Bytes long, most significant bit first.
    /// CreateBitmap(24, 3) gives a first byte of 0x20 followed by 23 zero bytes. Field numbers
    /// below 1 or above Bytes*8 make BitArray throw.
    /// </summary>
    private byte[] CreateBitmap(int Bytes, params int[] Indexes)
    {
        BitArray BytesArray = new BitArray(Bytes * 8);
        foreach (int Index in Indexes)
        {
            BytesArray[Index - 1] = true;
        }

        byte[] BitmapBytes = new byte[Bytes];
        int BytePos = 0, BitPos = 0;
        foreach (bool Bit in BytesArray)
        {
            // Bit 0 of each group of eight maps to mask 0x80 and bit 7 to mask 0x01.
            if (Bit) BitmapBytes[BytePos] |= (byte) (1 << (7 - BitPos));
            BitPos++;
            if (BitPos == 8)
            {
                BitPos = 0;
                BytePos++;
            }
        }

        return BitmapBytes;
    }

    /// <summary>
    /// Reverses CreateBitmap's bit order. A BitArray built from one byte holds that byte's least
    /// significant bit at index 0, so walking j from 7 down to 0 puts the most significant bit
    /// first. First byte 0x40 therefore sets index 1, which is field 2.
    /// </summary>
    private BitArray ConvertBitmap(byte[] Bytes)
    {
        BitArray Bitmap = new (Bytes.Length * 8);

        int Pos = 0;
        foreach (var b in Bytes)
        {
            BitArray ByteBitmap = new (new byte[] {b});
            for (int j = 7; j >= 0; j--)
            {
                Bitmap[Pos] = ByteBitmap[j];
                Pos++;
            }
        }

        return Bitmap;
    }
    
    /// <summary>
    /// The frame is 0x02, the block number, the escaped message, 0x03, then two checksum bytes over
    /// everything between the 0x02 and the checksum. Only the message itself passes through
    /// AddDLEToMessage; the block number, end byte and checksum do not.
    /// </summary>
    public void SendVICMessage(byte[] Message)
    {
        byte[] BlockNumber = new[] {GetSequenceByte()};
        byte[] FrameMessage = Combine(BlockNumber, AddDLEToMessage(Message), new byte[]{0x03});
        byte[] Buffer = Combine(new byte[] { 0x02 }, FrameMessage, CalculateCRC(FrameMessage));
        WriteBuffer(Buffer);
    }
    
    /// <summary>
    /// Table-driven checksum kept as a low half (wCrc) and a high half (wTemp), both starting at 0.
    /// Each byte is XORed into the low half to pick a table entry. The old high half moves down
    /// into the low half, XORed with the entry's low byte, and the entry's high byte becomes the
    /// new high half.
    /// </summary>
    private byte[] CalculateCRC(byte[] Message)
    {
        int wCrc = 0;
        int wTemp = 0;
        for (int i = 0; i < Message.Length; i++)
        {
            // Both operands are byte values, so the index always stays within 0–255 and the
            // table's default case is not reached from here.
            int Value = GetTableValue(wCrc ^ Message[i]);
            wCrc = wTemp ^ GetLsb(Value);
            wTemp = 0 ^ GetMsb(Value);
        }
        // Returned as the low byte then the high byte, the order the frame carries and
        // HandleTerminalResponse checks.
        return new byte[]{(byte) wCrc, (byte) wTemp};
    }
    
    /// <summary>
    /// Puts 0x10 before every 0x02, 0x03 and 0x10 in the message, so [0x01, 0x03] becomes [0x01,
    /// 0x10, 0x03].
    /// </summary>
    private byte[] AddDLEToMessage(byte[] Message)
    {
        byte[] DLEChars = new byte[] { 0x02, 0x03, 0x10 };
        int EscapeCount = Message.Sum(Byte => DLEChars.Contains(Byte) ? 1 : 0);
        // With nothing to escape, the input array itself is returned rather than a copy.
        if (EscapeCount == 0) return Message;
        byte[] NewMessage = new byte[Message.Length + EscapeCount];
        int BytePos = 0;
        foreach (byte Byte in Message)
        {
            if (DLEChars.Contains(Byte))
            {
                NewMessage[BytePos] = 0x10;
                BytePos++;
            }
            NewMessage[BytePos] = Byte;
            BytePos++;
        }

        return NewMessage;
    }
    
    /// <summary>
    /// Reverses AddDLEToMessage: a 0x10 is dropped and the byte after it is kept whatever its
    /// value. [0x10, 0x10, 0x05] becomes [0x10, 0x05].
    /// </summary>
    private byte[] StripDLEFromMessage(byte[] Message)
    {
        byte[] TempMessage = new byte[Message.Length];
        bool WasDLE = false;
        int PosIndex = 0;
        foreach (byte Byte in Message)
        {
            if (Byte != 0x10 || WasDLE)
            {
                TempMessage[PosIndex] = Byte;
                WasDLE = false;
                PosIndex++;
            }
            else
            {
                WasDLE = true;
            }
        }
        return TempMessage.Take(PosIndex + 1).ToArray();
    }

    /// <summary>
    /// Concatenates the buffers in argument order into one new array sized to their total length.
    /// </summary>
    private byte[] Combine(params byte[][] Buffers)
    {
        byte[] Message = new byte[Buffers.Sum(Buffer => Buffer.Length)];
        int index = 0;
        foreach (byte[] Buffer in Buffers)
        {
            Buffer.CopyTo(Message, index);
            index += Buffer.Length;
        }
        return Message;
    }

    /// <summary>
    /// Lookup table for CalculateCRC; any index outside 0–255 throws.
    /// </summary>
    private int GetTableValue(int TableIndex)
    {
        switch (TableIndex)
        {
            case 0:
                return 0;
            case 1:
                return 49345;
            case 2:
                return 49537;
            case 3:
                return 320;
            case 4:
                return 49921;
            case 5:
                return 960;
            case 6:
                return 640;
            case 7:
                return 49729;
            case 8:
                return 50689;
            case 9:
                return 1728;
            case 10:
                return 1920;
            case 11:
                return 51009;
            case 12:
                return 1280;
            case 13:
                return 50625;
            case 14:
                return 50305;
            case 15:
                return 1088;
            case 16:
                return 52225;
            case 17:
                return 3264;
            case 18:
                return 3456;
            case 19:
                return 52545;
            case 20:
                return 3840;
            case 21:
                return 53185;
            case 22:
                return 52865;
            case 23:
                return 3648;
            case 24:
                return 2560;
            case 25:
                return 51905;
            case 26:
                return 52097;
            case 27:
                return 2880;
            case 28:
                return 51457;
            case 29:
                return 2496;
            case 30:
                return 2176;
            case 31:
                return 51265;
            case 32:
                return 55297;
            case 33:
                return 6336;
            case 34:
                return 6528;
            case 35:
                return 55617;
            case 36:
                return 6912;
            case 37:
                return 56257;
            case 38:
                return 55937;
            case 39:
                return 6720;
            case 40:
                return 7680;
            case 41:
                return 57025;
            case 42:
                return 57217;
            case 43:
                return 8000;
            case 44:
                return 56577;
            case 45:
                return 7616;
            case 46:
                return 7296;
            case 47:
                return 56385;
            case 48:
                return 5120;
            case 49:
                return 54465;
            case 50:
                return 54657;
            case 51:
                return 5440;
            case 52:
                return 55041;
            case 53:
                return 6080;
            case 54:
                return 5760;
            case 55:
                return 54849;
            case 56:
                return 53761;
            case 57:
                return 4800;
            case 58:
                return 4992;
            case 59:
                return 54081;
            case 60:
                return 4352;
            case 61:
                return 53697;
            case 62:
                return 53377;
            case 63:
                return 4160;
            case 64:
                return 61441;
            case 65:
                return 12480;
            case 66:
                return 12672;
            case 67:
                return 61761;
            case 68:
                return 13056;
            case 69:
                return 62401;
            case 70:
                return 62081;
            case 71:
                return 12864;
            case 72:
                return 13824;
            case 73:
                return 63169;
            case 74:
                return 63361;
            case 75:
                return 14144;
            case 76:
                return 62721;
            case 77:
                return 13760;
            case 78:
                return 13440;
            case 79:
                return 62529;
            case 80:
                return 15360;
            case 81:
                return 64705;
            case 82:
                return 64897;
            case 83:
                return 15680;
            case 84:
                return 65281;
            case 85:
                return 16320;
            case 86:
                return 16000;
            case 87:
                return 65089;
            case 88:
                return 64001;
            case 89:
                return 15040;
            case 90:
                return 15232;
            case 91:
                return 64321;
            case 92:
                return 14592;
            case 93:
                return 63937;
            case 94:
                return 63617;
            case 95:
                return 14400;
            case 96:
                return 10240;
            case 97:
                return 59585;
            case 98:
                return 59777;
            case 99:
                return 10560;
            case 100:
                return 60161;
            case 101:
                return 11200;
            case 102:
                return 10880;
            case 103:
                return 59969;
            case 104:
                return 60929;

            case 105:
                return 11968;
            case 106:
                return 12160;
            case 107:
                return 61249;
            case 108:
                return 11520;
            case 109:
                return 60865;
            case 110:
                return 60545;
            case 111:
                return 11328;
            case 112:
                return 58369;
            case 113:
                return 9408;
            case 114:
                return 9600;
            case 115:
                return 58689;
            case 116:
                return 9984;
            case 117:
                return 59329;
            case 118:
                return 59009;
            case 119:
                return 9792;
            case 120:
                return 8704;
            case 121:
                return 58049;
            case 122:
                return 58241;
            case 123:
                return 9024;
            case 124:
                return 57601;
            case 125:
                return 8640;
            case 126:
                return 8320;
            case 127:
                return 57409;
            case 128:
                return 40961;
            case 129:
                return 24768;
            case 130:
                return 24960;
            case 131:
                return 41281;
            case 132:
                return 25344;
            case 133:
                return 41921;
            case 134:
                return 41601;
            case 135:
                return 25152;
            case 136:
                return 26112;
            case 137:
                return 42689;
            case 138:
                return 42881;
            case 139:
                return 26432;
            case 140:
                return 42241;
            case 141:
                return 26048;
            case 142:
                return 25728;
            case 143:
                return 42049;
            case 144:
                return 27648;
            case 145:
                return 44225;
            case 146:
                return 44417;
            case 147:
                return 27968;
            case 148:
                return 44801;
            case 149:
                return 28608;
            case 150:
                return 28288;
            case 151:
                return 44609;
            case 152:
                return 43521;
            case 153:
                return 27328;
            case 154:
                return 27520;
            case 155:
                return 43841;
            case 156:
                return 26880;
            case 157:
                return 43457;
            case 158:
                return 43137;
            case 159:
                return 26688;
            case 160:
                return 30720;
            case 161:
                return 47297;
            case 162:
                return 47489;
            case 163:
                return 31040;
            case 164:
                return 47873;
            case 165:
                return 31680;
            case 166:
                return 31360;
            case 167:
                return 47681;
            case 168:
                return 48641;
            case 169:
                return 32448;
            case 170:
                return 32640;
            case 171:
                return 48961;
            case 172:
                return 32000;
            case 173:
                return 48577;
            case 174:
                return 48257;
            case 175:
                return 31808;
            case 176:
                return 46081;
            case 177:
                return 29888;
            case 178:
                return 30080;
            case 179:
                return 46401;
            case 180:
                return 30464;
            case 181:
                return 47041;
            case 182:
                return 46721;
            case 183:
                return 30272;
            case 184:
                return 29184;
            case 185:
                return 45761;
            case 186:
                return 45953;
            case 187:
                return 29504;
            case 188:
                return 45313;
            case 189:
                return 29120;
            case 190:
                return 28800;
            case 191:
                return 45121;
            case 192:
                return 20480;
            case 193:
                return 37057;
            case 194:
                return 37249;
            case 195:
                return 20800;
            case 196:
                return 37633;
            case 197:
                return 21440;
            case 198:
                return 21120;
            case 199:
                return 37441;
            case 200:
                return 38401;
            case 201:
                return 22208;
            case 202:
                return 22400;
            case 203:
                return 38721;
            case 204:
                return 21760;
            case 205:
                return 38337;
            case 206:
                return 38017;
            case 207:
                return 21568;
            case 208:
                return 39937;
            case 209:
                return 23744;
            case 210:
                return 23936;
            case 211:
                return 40257;
            case 212:
                return 24320;
            case 213:
                return 40897;
            case 214:
                return 40577;
            case 215:
                return 24128;
            case 216:
                return 23040;
            case 217:
                return 39617;
            case 218:
                return 39809;
            case 219:
                return 23360;
            case 220:
                return 39169;
            case 221:
                return 22976;
            case 222:
                return 22656;
            case 223:
                return 38977;
            case 224:
                return 34817;
            case 225:
                return 18624;
            case 226:
                return 18816;
            case 227:
                return 35137;
            case 228:
                return 19200;
            case 229:
                return 35777;
            case 230:
                return 35457;
            case 231:
                return 19008;
            case 232:
                return 19968;
            case 233:
                return 36545;
            case 234:
                return 36737;
            case 235:
                return 20288;
            case 236:
                return 36097;
            case 237:
                return 19904;
            case 238:
                return 19584;
            case 239:
                return 35905;
            case 240:
                return 17408;
            case 241:
                return 33985;
            case 242:
                return 34177;
            case 243:
                return 17728;
            case 244:
                return 34561;
            case 245:
                return 18368;
            case 246:
                return 18048;
            case 247:
                return 34369;
            case 248:
                return 33281;
            case 249:
                return 17088;
            case 250:
                return 17280;
            case 251:
                return 33601;
            case 252:
                return 16640;
            case 253:
                return 33217;
            case 254:
                return 32897;
            case 255:
                return 16448;
            default:
                throw new Exception("Unknown table index provided");
        }
    }
    
    /// <summary>
    /// Low byte of a table value, XORed into the checksum's low half.
    /// </summary>
    private byte GetLsb(int Byte)
    {
        return (byte)(Byte & 0xFF);
    }
    
    /// <summary>
    /// High byte of a table value, which becomes the checksum's high half.
    /// </summary>
    private byte GetMsb(int Byte)
    {
        return (byte)((Byte>>8) & 0xFF);
    }

    /// <summary>
    /// Maps the terminal's decimal status codes to EFTStatusCode: 0 is the approval. Several codes
    /// share one status, and any unlisted code, including -1 (absent or unreadable), gives
    /// UnexpectedMessage.
    /// </summary>
    private EFTStatusCode GetStatusCode(int Number)
    {
        switch (Number)
        {
            case 0:
                return EFTStatusCode.PositiveMessage;
            case 2001:
                return EFTStatusCode.NoPaper;
            case 2002:
                return EFTStatusCode.RemovePreviousTicket;
            case 4001:
                return EFTStatusCode.TimeoutExpiration;
            case 4002:
                return EFTStatusCode.NoPinFault;
            case 4004:
                return EFTStatusCode.HostCancellation;
            case 4005:
                return EFTStatusCode.InsufficientPurseBalance;
            case 4006:
                return EFTStatusCode.BadValue;
            case 4008:
                return EFTStatusCode.CorruptedMessage;
            case 4009:
                return EFTStatusCode.ConnectionFailure;
            case 4011:
                return EFTStatusCode.TimeoutOnFallbackCardReading;
            case 5001:
                return EFTStatusCode.TechnicalProblem;
            case 5002:
                return EFTStatusCode.DeviceCancellation;
            case 5003:
                return EFTStatusCode.DoubleOperation;
            case 5004:
                return EFTStatusCode.TechnicalProblem;
            case 5006:
                return EFTStatusCode.UserCancellation;
            case 5008:
                return EFTStatusCode.InvalidCurrency;
            case 5009:
                return EFTStatusCode.DeviceCancellation;
            case 5010:
                return EFTStatusCode.ConnectionFailure;
            case 5012:
                return EFTStatusCode.FloorLimitExceededInEmvMode;
            case 5013:
                return EFTStatusCode.DeviceCancellation;
            case 5014:
                return EFTStatusCode.ProblemLinkedToCard;
            case 5024:
                return EFTStatusCode.ProblemLinkedToCard;
            case 5025:
                return EFTStatusCode.ProblemLinkedToCard;
            case 5026:
                return EFTStatusCode.NotAllowed;
            case 5027:
                return EFTStatusCode.NoPinFault;
            case 2028:
                return EFTStatusCode.ProductNotAllowed;
            case 5029:
                return EFTStatusCode.ProductNotAvailable;
            case 5030:
                return EFTStatusCode.CardInformationNotAvailable;
            default:
                return EFTStatusCode.UnexpectedMessage;
        }
    }
}
