/*
 * Loads a stitch file whose command, x and y bytes are stored as three separately compressed
 * streams. LoadHUSFile reads the header offsets and hands each stream to HusExpand. It then walks
 * the three expanded arrays in step, turning each command byte into a point type and summing
 * signed x and y offsets into positions. HusExpand keeps its bit cursor, status and Huffman tables
 * in static fields, which it resets at its start. For each block, HusReadLengths and
 * HusReadCharLengths fill code lengths and call HusMakeTable, and HusDecodeSymbol then reads
 * tokens through those tables and the left and right trees.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Microsoft.Maui.Graphics;
using Color = Microsoft.Maui.Graphics.Color;
using BelvoFen.Classes.Drawing;

namespace BelvoFen.Classes.Import
{
    public class HUSImport
    {
        /// <summary>
        /// Point type codes stored on each StichPoint: NORMAL 1, COLORCHANGE 2, NEEDLEUP 9, TRIM
        /// 10.
        /// </summary>
        private const int CMD = 2;
        private const int COLORCHANGE = 2;
        private const int NEEDLEUP = 9;
        private const int NORMAL = 1;

        private const int YPOS = 0;
        private const int XPOS = 1;
        private const int TRIM = 10;

        /// <summary>
        /// Set to -1 by HusMakeTable when the code lengths cannot form a table. HusExpand checks it
        /// after reading each block's tables and stops decoding there.
        /// </summary>
        static int mStatus = 0; // 0 OK, -1 ERROR, -2 END OF BORDER
        private static ushort[] bitLengthMasks = new ushort[17]
        {
          (ushort) 3,
          (ushort) 3,
          (ushort) 7,
          (ushort) 7,
          (ushort) 7,
          (ushort) 7,
          (ushort) 7,
          (ushort) 7,
          (ushort) 7,
          (ushort) 7,
          byte.MaxValue,
          byte.MaxValue,
          byte.MaxValue,
          byte.MaxValue,
          byte.MaxValue,
          byte.MaxValue,
          byte.MaxValue
        };
        private static ushort[] symbolIndices = new ushort[17]
        {
          (ushort) 0,
          (ushort) 1,
          (ushort) 2,
          (ushort) 3,
          (ushort) 4,
          (ushort) 5,
          (ushort) 6,
          (ushort) 7,
          (ushort) 8,
          (ushort) 9,
          (ushort) 10,
          (ushort) 11,
          (ushort) 12,
          (ushort) 13,
          (ushort) 14,
          (ushort) 15,
          (ushort) 16
        };
        private static ushort[] decodeTable = new ushort[256]; // pre-table, then distance table
        /// <summary>
        /// Indexed by the top 12 bits of the stream, so 4096 = 2^12 entries, for the 511 char and
        /// length symbols.
        /// </summary>
        private static ushort[] charTable = new ushort[4096];
        /// <summary>
        /// Code lengths for either the pre-table (19 symbols) or the distance table (15 symbols).
        /// Both tables reuse this array and decodeTable.
        /// </summary>
        private static byte[] ptLengths = new byte[19];
        private static byte[] charLengths = new byte[511];
        /// <summary>
        /// Children of tree nodes for codes longer than a table's bits. Node numbers start at the
        /// table's symbol count, so a table value at or above nchar is a node, not a symbol.
        /// </summary>
        private static ushort[] leftTree = new ushort[2 * 511 - 1];
        private static ushort[] rightTree = new ushort[2 * 511 - 1];
        /// <summary>
        /// The stream being expanded, and the read position in bits counted from the most
        /// significant bit of byte 0.
        /// </summary>
        private static byte[] husData;
        private static int husBitPosition;

        /// <summary>
        /// Appends to the caller's lists and adds nothing for a missing path. Any exception ends
        /// the load quietly through the catch: a short header, a negative stream length passed to
        /// ReadBytes, or a back-reference before the output start. Entries appended before the
        /// exception stay.
        /// </summary>
        public static void LoadHUSFile(string filePath, ref List<StichPoint> stichPoints, ref List<Color> sections)
        {
            int stitchType = 0;
            float x = 0;
            float y = 0;
            int currentIndex = 1;
            int sectionIndex = 0;

            if (File.Exists(filePath))
            {
                FileStream fs = null;
                BinaryReader sr = null;

                try
                {
                    Color section = MakeRandomColor(currentIndex);
                    sections.Add(section);

                    fs = File.OpenRead(filePath);
                    FileInfo fi = new FileInfo(filePath);
                    sr = new BinaryReader(fs);
                    int filesize = 0;
                    int record_count, palettes, y_offset, command_offset, x_offset;

                    filesize = (int)new FileInfo(filePath).Length;

                    // Header fields are read in order so the reader reaches the offsets; the first
                    // value and the four 16-bit values are skipped.
                    sr.ReadInt32();
                    record_count = sr.ReadInt32();
                    palettes = sr.ReadInt32();
                    sr.ReadInt16();
                    sr.ReadInt16();
                    sr.ReadInt16();
                    sr.ReadInt16();
                    command_offset = sr.ReadInt32();
                    x_offset = sr.ReadInt32();                                
                    y_offset = sr.ReadInt32();
                    sr.ReadBytes(8);
                    sr.ReadInt16();
                    // One 16-bit entry per palette follows the header and is read past; point
                    // colors come from MakeRandomColor.
                    for (int i = 0; i < palettes; i++)
                    { 
                        sr.ReadInt16();
                    }
                    // Each stream expands to at most this many bytes; a record_count of 1,000,000
                    // is held to 800,000.
                    int records = Math.Min(record_count, 800000);
                    fs.Seek(command_offset, SeekOrigin.Begin);
                    // Each stream runs from its offset to the next one: commands up to x_offset, x
                    // values up to y_offset, y values to the end of the file.
                    byte[] commands = HusExpand(sr.ReadBytes(x_offset - command_offset), records);
                    byte[] xValues = HusExpand(sr.ReadBytes(y_offset - x_offset), records);
                    byte[] yValues = HusExpand(sr.ReadBytes(filesize - y_offset), records);
                    // All three arrays are read at the same index, so the shortest one decides the
                    // point count. For example, 998 x bytes against 1000 commands gives at most
                    // 998 points.
                    int count = Math.Min(commands.Length, Math.Min(xValues.Length, yValues.Length));
                    // Command byte 0x90 stops the walk before a point is made for it.
                    for (int i = 0; i < count && commands[i] != 0x90; i++)
                    {
                        stitchType = husDecodeStitchType(commands[i]);
                        // The new section is added before the point, so the color-change point
                        // already carries the new color.
                        if (stitchType == COLORCHANGE)
                        {
                            currentIndex++;
                            section = MakeRandomColor(currentIndex % 39);
                            sections.Add(section);
                            sectionIndex++;
                        }
                        x += husDecodeByte(xValues[i]);
                        y += husDecodeByte(yValues[i]);
                        stichPoints.Add(new StichPoint { pointType = stitchType, x = (int)x, y = (int)y, pointColor = section, colorMapIndex = sectionIndex });
                    }
                }
                catch (Exception e)
                {
                    return;
                }
                finally
                {
                    if (sr != null)
                    {
                        sr.Dispose();
                    }

                    if (fs != null)
                    {
                        fs.Dispose();
                    }
                }
            }
        }

        /// <summary>
        /// The local constants shadow the class constants with the same values, and TRIM comes from
        /// the class. Every byte other than 0x80, 0x81, 0x84 and 0x88 is treated as a normal
        /// stitch.
        /// </summary>
        public static int husDecodeStitchType(byte b)
        {
            int COLORCHANGE = 2;
            int NEEDLEUP = 9;
            int NORMAL = 1;
            switch (b)
            {
                case 0x80: return NORMAL;
                case 0x81: return NEEDLEUP;
                case 0x84: return COLORCHANGE;
                case 0x88: return TRIM;
                default: return NORMAL;
            };
        }
        /// <summary>
        /// Two's-complement reading of an offset byte: 0xFE gives -2 and 0x7F gives 127.
        /// </summary>
        public static int husDecodeByte(byte b)
        {
            return (sbyte)b;
        }

        // Expands one stream (LZH style, bits MSB first). Each block is a 16-bit token count, the
        // pre-table, the char table and the distance table, then the tokens: below 256 a literal
        // byte, 510 the end, else (token - 253) bytes copied from (distance + 1) bytes back.
        public static byte[] HusExpand(byte[] data, int size)
        {
            // Resets the shared cursor and status, so each stream decodes from bit 0 no matter
            // what the previous call left behind.
            husData = data;
            husBitPosition = 0;
            mStatus = 0;
            // The output is sized to the cap and trimmed at the end to the bytes actually written;
            // empty data returns an empty array.
            byte[] output = new byte[size];
            int length = 0;
            int blockLeft = 0;
            while (length < size && husBitPosition < data.Length * 8)
            {
                if (blockLeft <= 0)
                {
                    // A new block's tables must be read in this order. The pre-table in
                    // decodeTable decodes the char lengths, and only after that does the distance
                    // table overwrite decodeTable and ptLengths.
                    blockLeft = HusGetBits(16);
                    HusReadLengths(19, 3);
                    HusReadCharLengths();
                    // A special value of -1 never matches an index, so the distance lengths have
                    // no zero-run field.
                    HusReadLengths(15, -1);
                    // Stops at a block whose tables failed to build; bytes already written are
                    // kept.
                    if (mStatus < 0)
                    {
                        break;
                    }
                }
                blockLeft--;
                int token = HusDecodeSymbol(charTable, 12, 511, charLengths);
                if (token < 256)
                {
                    output[length++] = (byte)token;
                }
                else if (token == 510)
                {
                    break;
                }
                else
                {
                    // A distance symbol d above 0 means 2^(d-1) plus d-1 further bits. d = 4 gives
                    // 8 plus a 3-bit value, so 8 to 15, and d = 1 gives exactly 1.
                    int distance = HusDecodeSymbol(decodeTable, 8, 15, ptLengths);
                    if (distance != 0)
                    {
                        distance = (1 << (distance - 1)) + HusGetBits(distance - 1);
                    }
                    // Copies token - 253 bytes one at a time: 3 for token 256, 256 for token 509.
                    // Because the copy is byte by byte, an overlapping copy repeats data. With
                    // distance 0 it starts at the last byte written, so token 256 writes that byte
                    // three more times.
                    for (int from = length - distance - 1, n = token - 253; n > 0 && length < size; n--)
                    {
                        output[length++] = output[from++];
                    }
                }
            }
            Array.Resize(ref output, length);
            return output;
        }

        // Code lengths of the pre-table (19 entries, 2-bit zero run after the third) or of the
        // distance table (15 entries): 5-bit count (0: one value, every code 0 bits long), then
        // 3 bits each, where 7 is followed by one more per 1 bit.
        private static void HusReadLengths(int nchar, int special)
        {
            int count = HusGetBits(5);
            // Clearing first leaves every entry past count, and every skipped entry, at length 0,
            // which means the symbol gets no code.
            Array.Clear(ptLengths);
            if (count == 0)
            {
                // With count 0, every slot holds the one 5-bit value and all lengths stay 0, so
                // each decode returns that value and consumes no bits.
                Array.Fill(decodeTable, (ushort)HusGetBits(5));
                return;
            }
            for (int i = 0; i < count;)
            {
                // The top three bits hold the length. A value of 7 continues with one more per 1
                // bit, testing from bit 12, just after those three.
                int bitLength = HusPeekBits() >> 13;
                for (int mask = 1 << 12; bitLength >= 7 && (HusPeekBits() & mask) != 0; mask >>= 1)
                {
                    bitLength++;
                }
                // Lengths under 7 consume 3 bits. Longer ones consume the 3 bits plus one per 1
                // and the closing 0, which is length - 3; for example, 111 1 0 gives length 8 and
                // takes 5 bits.
                husBitPosition += bitLength < 7 ? 3 : bitLength - 3;
                ptLengths[i++] = (byte)bitLength;
                // For the pre-table (special 3), a 2-bit value after the third length skips 0 to 3
                // entries, which stay at 0.
                if (i == special)
                {
                    i += HusGetBits(2);
                }
            }
            // Builds an 8-bit, 256-entry lookup for the 19 or 15 symbols.
            HusMakeTable(nchar, ptLengths, 8, decodeTable, 256);
        }

        // Char code lengths, coded with the pre-table: 0 is one zero, 1 is 3 + 4 bits zeros,
        // 2 is 20 + 9 bits zeros, n > 2 is length n - 2. A 9-bit count of 0 means one value.
        private static void HusReadCharLengths()
        {
            int count = HusGetBits(9);
            Array.Clear(charLengths);
            if (count == 0)
            {
                // As in HusReadLengths, a count of 0 makes every char lookup return the 9-bit
                // value and consume no bits.
                Array.Fill(charTable, (ushort)HusGetBits(9));
                return;
            }
            for (int i = 0; i < count;)
            {
                // Symbols are decoded with the pre-table that was just built in decodeTable.
                int c = HusDecodeSymbol(decodeTable, 8, 19, ptLengths);
                if (c > 2)
                {
                    charLengths[i++] = (byte)(c - 2);
                }
                else
                {
                    // Examples: symbol 1 followed by the 4 bits 0101 skips 5 + 3 = 8 entries.
                    // Symbol 2 followed by 9 bits of value 10 skips 30 entries. Symbol 5 alone
                    // sets a length of 3.
                    i += c == 0 ? 1 : c == 1 ? HusGetBits(4) + 3 : HusGetBits(9) + 20;
                }
            }
            HusMakeTable(511, charLengths, 12, charTable, 4096);
        }

        // Codes longer than the table's bits continue in the left/right tree (one bit a node).
        private static int HusDecodeSymbol(ushort[] table, int tableBits, int nchar, byte[] lengths)
        {
            // Peeks without consuming. The position moves only by the decoded symbol's own length,
            // so a short code found through the wide table still takes just its length in bits.
            int bits = HusPeekBits();
            int symbol = table[bits >> (16 - tableBits)];
            // Entries at or above nchar are tree nodes. Each step tests the next bit after the
            // table's bits, bit 3 then bit 2 for a 12-bit table, going right on 1 and left on 0.
            for (int mask = 1 << (15 - tableBits); symbol >= nchar; mask >>= 1)
            {
                symbol = (bits & mask) != 0 ? rightTree[symbol] : leftTree[symbol];
            }
            husBitPosition += lengths[symbol];
            return symbol;
        }

        // The next 16 bits of the stream (zeros past its end).
        private static int HusPeekBits()
        {
            // Gathers three bytes from the current byte into 24 bits, then shifts so the 16 bits
            // starting at the bit offset land at the bottom. For example, position 12 takes bytes
            // 1 to 3 and shifts right by 4, giving stream bits 12 to 27.
            int index = husBitPosition >> 3;
            int value = 0;
            for (int i = 0; i < 3; i++)
            {
                value = (value << 8) | (index + i < husData.Length ? husData[index + i] : 0);
            }
            return (value >> (8 - (husBitPosition & 7))) & 0xFFFF;
        }

        private static int HusGetBits(int count)
        {
            // Takes the top count bits of the peek, so count runs from 0 to 16. A count of 0
            // returns 0 and moves nothing, which is how a distance symbol of 1 reads no extra
            // bits.
            int value = HusPeekBits() >> (16 - count);
            husBitPosition += count;
            return value;
        }

        /// <summary>
        /// Builds a canonical Huffman lookup from code lengths. Shorter lengths come first, and
        /// symbols of equal length get consecutive codes in increasing symbol order. Codes no
        /// longer than tableBits fill a run of slots, while longer ones hang a chain of tree nodes
        /// off one slot. Example with lengths {1, 2, 2} and tableBits 8: symbol 0 fills slots 0 to
        /// 127, symbol 1 fills 128 to 191 and symbol 2 fills 192 to 255.
        /// </summary>
        public static void HusMakeTable(int nchar, byte[] lengths, int tableBits, ushort[] table, ushort tableSize)
        {
            uint symbol;
            ushort[] lengthCounts = new ushort[17];
            ushort[] weights = new ushort[17];
            ushort[] starts = new ushort[18];

            starts[0] = 0;
            lengthCounts[0] = 0;
            weights[0] = 0;

            uint i = 1;

            /* zero cumulative on bits needed */
            while (i <= 16)
            {
                lengthCounts[i] = 0;
                i++;
            }

            i = 0;
            /* count how many need how many bits */
            while (i < nchar)
            {
                // Length-0 entries are counted in slot 0, but the totals below start at length 1,
                // so those symbols get no code.
                lengthCounts[lengths[i]] = (ushort)(lengthCounts[lengths[i]] + 1);
                i++;
            }

            /* generate cumulative totals and adjusted bits needed */
            starts[1] = 0;
            i = 1;
            while (i <= 16)
            {
                // starts[i] is the first code of length i in a 16-bit, left-aligned code space.
                // Lengths {1, 2, 2} give starts[2] = 32768 and starts[3] = 32768 + 2 × 16384 =
                // 65536, which wraps to 0.
                starts[i + 1] = (ushort)(starts[i] + ((uint)lengthCounts[i] << 16 - (int)i));
                i++;
            }

            /* complete code lengths fill the 16-bit code space, so the ushort total wraps to 0 */
            if ((uint)starts[17] != 0U)
            {
                // Lengths {1, 2} would leave starts[17] at 49152, an incomplete set, so no table
                // is built.
                mStatus = -1;
                return;
            }

            // For short codes, starts move to table-index scale and weights[i] is the number of
            // slots a code of length i covers, 128 for length 1 with tableBits 8. Longer lengths
            // keep the 16-bit scale.
            uint shift = (uint)(16 - tableBits);
            i = 1;
            while ((long)i <= tableBits)
            {
                starts[i] = (ushort)((uint)starts[i] >> (int)shift);
                weights[i] = (ushort)(1 << tableBits - (int)i);
                i++;
            }

            while (i <= 16)
            {
                weights[i] = (ushort)(1 << 16 - (int)i);
                i++;
            }

            // Slots past the last short code are zeroed because 0 marks a slot that has no tree
            // node yet.
            i = (uint)(starts[tableBits + 1] >> (int)(shift));
            if (i != 65536U)
            {
                uint tableEnd = 1U << tableBits;
                while (i != tableEnd)
                {
                    table[i] = 0;
                    i++;
                }
            }

            // Tree nodes are numbered from nchar, so any table value at or above nchar refers to a
            // node.
            uint nextNode = (uint)nchar;
            symbol = 0;
            while ((long)symbol < nchar)
            {
                uint bitLength = (uint)lengths[symbol];
                if (bitLength != 0U)
                {
                    uint nextStart = (uint)starts[bitLength] + (uint)weights[bitLength];
                    if ((long)bitLength <= tableBits)
                    {
                        // A run ending past tableSize means the lengths overflow the table, so the
                        // build stops with status -1.
                        if (nextStart > (uint)tableSize)
                        {
                            mStatus = -1;
                            return;
                        }
                        i = (uint)starts[bitLength];
                        while ((long)i < nextStart)
                        {
                            table[i] = (ushort)symbol;
                            i++;
                        }
                    }
                    else
                    {
                        /* longer codes: a tree below the table entry, one node per further bit */
                        uint code = (uint)starts[bitLength];
                        ushort[] node = table;
                        // The slot chosen by the code's top tableBits bits is the tree root. Each
                        // further bit of the code picks the right child on 1 or the left on 0,
                        // creating nodes as needed, and the last child slot receives the symbol.
                        uint nodeIndex = code >> (int)shift;
                        for (uint k = bitLength - (uint)tableBits; k != 0; k--)
                        {
                            if (node[nodeIndex] == 0)
                            {
                                leftTree[nextNode] = rightTree[nextNode] = 0;
                                node[nodeIndex] = (ushort)nextNode++;
                            }
                            nodeIndex = node[nodeIndex];
                            node = (code & (1U << (15 - tableBits))) != 0 ? rightTree : leftTree;
                            code <<= 1;
                        }
                        node[nodeIndex] = (ushort)symbol;
                    }
                    // Advancing the start gives the next symbol of this length the following code.
                    starts[bitLength] = (ushort)nextStart;
                }
                symbol++;
            }
        }

        /// <summary>
        /// Returns the entry at index from a fixed 40-color table that is rebuilt on every call. An
        /// index outside 0 to 39 throws IndexOutOfRangeException; callers pass 1 or currentIndex %
        /// 39.
        /// </summary>
        public static Color MakeRandomColor(int index)
        {
            Color[] colorArray = new Color[40]
            {
                 Color.FromRgb(255, 0, 0),   // Bright Red
                 Color.FromRgb(0, 255, 0),   // Bright Green
                 Color.FromRgb(0, 0, 255),   // Bright Blue
                 Color.FromRgb(255, 255, 0), // Bright Yellow
                 Color.FromRgb(255, 0, 255), // Bright Magenta
                 Color.FromRgb(0, 255, 255), // Bright Cyan
                 Color.FromRgb(255, 128, 0), // Bright Orange
                 Color.FromRgb(128, 0, 255), // Bright Violet
                 Color.FromRgb(255, 204, 0), // Bright Gold
                 Color.FromRgb(204, 0, 255), // Bright Purple
                 Color.FromRgb(255, 0, 204), // Bright Pink
                 Color.FromRgb(0, 255, 128), // Bright Spring Green
                 Color.FromRgb(0, 128, 255), // Bright Azure
                 Color.FromRgb(255, 76, 0),  // Bright Vermilion
                 Color.FromRgb(255, 0, 76),  // Bright Crimson
                 Color.FromRgb(0, 179, 255), // Bright Cerulean
                 Color.FromRgb(179, 255, 0), // Bright Chartreuse
                 Color.FromRgb(255, 153, 153), // Light Red
                 Color.FromRgb(153, 255, 153), // Light Green
                 Color.FromRgb(153, 153, 255), // Light Blue
                 Color.FromRgb(255, 102, 204), // Light Pink
                 Color.FromRgb(204, 255, 102), // Light Yellow
                 Color.FromRgb(102, 204, 255), // Light Sky Blue
                 Color.FromRgb(255, 51, 127), // Vivid Pink
                 Color.FromRgb(127, 255, 51), // Vivid Lime
                 Color.FromRgb(51, 127, 255), // Vivid Blue
                 Color.FromRgb(255, 25, 179), // Electric Pink
                 Color.FromRgb(179, 255, 25), // Electric Lime
                 Color.FromRgb(25, 179, 255), // Electric Blue
                 Color.FromRgb(230, 230, 0), // Medium Yellow
                 Color.FromRgb(0, 230, 230), // Medium Cyan
                 Color.FromRgb(230, 0, 230), // Medium Magenta
                 Color.FromRgb(230, 153, 0), // Medium Gold
                 Color.FromRgb(0, 153, 230), // Medium Azure
                 Color.FromRgb(230, 0, 153), // Medium Hot Pink
                 Color.FromRgb(153, 230, 0), // Medium Spring Green
                 Color.FromRgb(0, 230, 153), // Medium Teal
                 Color.FromRgb(230, 102, 102), // Deep Red
                 Color.FromRgb(102, 230, 102), // Deep Green
                 Color.FromRgb(102, 102, 230), // Deep Blue
            };

            return colorArray[index];
        }
    }
}
