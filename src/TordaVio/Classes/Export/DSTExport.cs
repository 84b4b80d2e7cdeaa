/*
 * Turns a list of stitch points and a color list into a Tajima DST byte image written into a
 * caller-supplied MemoryStream. SaveDSTFile drives everything. It copies the points and splits any
 * move longer than 121 units in x or y through LimitStitchLength. It then writes a text header
 * built from the counts and from the extents around the first point, and pads the header to 512
 * bytes. Finally it rounds every point to whole units and writes each one as a 3-byte relative
 * move from EncodeTajimaXY, ending with the stop code.
 */
using BelvoFen.Classes.Drawing;
using Microsoft.Maui.Graphics;
using System;
using System.Collections.Generic;
using System.Linq;

namespace TordaVio.Classes.Export
{
    public class DSTExport
    {
        /// <summary>
        /// Point type codes compared against StichPoint.pointType. The writer distinguishes only
        /// NORMAL, COLORCHANGE, NEEDLEUP and END, and every other code is written with the same
        /// bytes as NORMAL.
        /// </summary>
        const int NONE = 0;
        const int NORMAL = 1;
        const int COLORCHANGE = 2;
        const int COLUMNSIDEA = 3;
        const int COLUMNSIDEB = 4;
        const int NEEDLEUP = 9;
        const int TRIM = 10;
        const int ARCNORMAL = 11;
        const int COLUMNARCSIDEA = 12;
        const int COLUMNARCSIDEB = 13;
        const int END = 14;
        const int STONE = 15;
        const int NEWCOLUMN = 16;
        const int NEWARCCOLUMN = 17;
        const int COLUMNPOINT = 18;
        const int ALL = 19;
        const int CONNECTOR = 20;
        const int ARCFILLPOINT = 21;
        const int ONECLICKCOLUMN = 22;
        const int FILLPOINT = 23;
        const int VOIDFILLPOINT = 24;
        const int FIRSTVOIDFILLPOINT = 25;
        const int NEWFILLPOINT = 26;
        const int LOCKSTART = 27;
        const int LOCKEND = 28;
        const int FLOODFILL = 29;
        const int OUTLINE = 30;
        const int COLUMNOUTLINE = 31;
        const int NORMALOUTLINE = 32;
        const int CHAIN = 33;
        const int ARCCHAIN = 34;
        const int COLUMNCONTSIDE1 = 35;
        const int COLUMNCONTSIDE2 = 36;
        const int MAGICWAND = 37;
        const int COLUMNCONTADVSIDE1 = 38;
        const int COLUMNCONTADVSIDE2 = 39;

        /// <summary>
        /// Rebuilds newPoints from originalPoints so that no step between consecutive points
        /// exceeds 121 in x or in y, inserting evenly spaced points where needed. Every output
        /// point is a new StichPoint, and the first point is copied unchanged.
        /// </summary>
        public static void LimitStitchLength(
            List<StichPoint> originalPoints, ref List<StichPoint> newPoints)
        {
            // Clearing first makes the output depend only on originalPoints even when the caller
            // reuses a list; an empty input leaves it empty.
            newPoints.Clear();

            if (originalPoints.Count == 0)
                return;

            double pitchThreshold = 0.0F;
            double maxPitch = 121.0F;

            newPoints.Add(new StichPoint(
                originalPoints[0].x,
                originalPoints[0].y,
                originalPoints[0].pointType,
                originalPoints[0].pointColor,
                originalPoints[0].colorMapIndex));

            for (int i = 1; i < originalPoints.Count; i++)
            {
                double prevX = originalPoints[i - 1].x;
                double prevY = originalPoints[i - 1].y;
                double deltaX = originalPoints[i].x - prevX;
                double deltaY = originalPoints[i].y - prevY;

                // Example: from (0,0) to (300,50) the larger change is 300, so pitchNum =
                // ceil(300/121) = 3 and the pitch is (100, 16.67). Points at (100,16.67) and
                // (200,33.33) go in before the original (300,50) is appended.
                if (Math.Abs(deltaX) > maxPitch || Math.Abs(deltaY) > maxPitch)
                {
                    double changeX = Math.Abs(deltaX);
                    double changeY = Math.Abs(deltaY);
                    double changeMaxLength = Math.Max(changeX, changeY);

                    pitchThreshold = maxPitch;

                    double pitchNum = (int)Math.Ceiling(changeMaxLength / pitchThreshold);

                    if (pitchNum > 1.0F)
                    {
                        double pitchX = deltaX / pitchNum;
                        double pitchY = deltaY / pitchNum;

                        // Inserted points take the target's type, except that a color change
                        // becomes NEEDLEUP, so the change is written once, on the real point at
                        // the end of the span.
                        int pointType = originalPoints[i].pointType;
                        if (originalPoints[i].pointType == COLORCHANGE)
                            pointType = NEEDLEUP;

                        for (int j = 1; j < pitchNum; j++)
                        {
                            StichPoint newStitchPoint = new StichPoint(
                                originalPoints[i].x,
                                originalPoints[i].y,
                                originalPoints[i].pointType,
                                originalPoints[i].pointColor,
                                originalPoints[i].colorMapIndex
                            );

                            newStitchPoint.x = (float)(prevX + pitchX * j);
                            newStitchPoint.y = (float)(prevY + pitchY * j);
                            newStitchPoint.pointType = pointType;

                            newPoints.Add(newStitchPoint);

                        }
                    }
                }
                // Each original point is appended after its inserted points, so order is preserved
                // and original coordinates are never moved.
                newPoints.Add(new StichPoint(
                    originalPoints[i].x,
                    originalPoints[i].y,
                    originalPoints[i].pointType,
                    originalPoints[i].pointColor,
                    originalPoints[i].colorMapIndex));
            }
        }

        /// <summary>
        /// Appends each source point to filteredPoints in order with no condition. The target is
        /// not cleared, so a non-empty list keeps its old entries ahead of the new ones.
        /// </summary>
        public static void FilterPointsForExport(
            List<StichPoint> srcPoints,
            ref List<StichPoint> filteredPoints)
        {
            for (int pointIndex = 0; pointIndex < srcPoints.Count; ++pointIndex)
            {
                filteredPoints.Add(srcPoints[pointIndex]);
            }
        }

        /// <summary>
        /// Same pattern for colors: each entry is appended unchanged and the target isn't cleared.
        /// </summary>
        public static void FilterColorsForExport(
            List<Microsoft.Maui.Graphics.Color> srcColors,
            ref List<Microsoft.Maui.Graphics.Color> filteredColors)
        {
            for (int colorIndex = 0; colorIndex < srcColors.Count; ++colorIndex)
            {
                filteredColors.Add(srcColors[colorIndex]);
            }
        }

        /// <summary>
        /// Finds the smallest x and y independently, so the result need not be an actual point;
        /// 1e10 is a start larger than any expected coordinate. An empty list gives (0,0). The
        /// (long) casts truncate toward zero, so -3.7 becomes -3 and 3.7 becomes 3.
        /// </summary>
        public static CPoint GetMinPoint(List<StichPoint> ListStichPoint)
        {
            if (ListStichPoint.Count == 0)
                return new CPoint(0, 0);

            float min_x = 1e10F;
            float min_y = 1e10F;

            for (int i = 0; i < ListStichPoint.Count; i++)
            {
                StichPoint s = ListStichPoint[i];

                if (min_x > s.x)
                    min_x = s.x;
                if (min_y > s.y)
                    min_y = s.y;
            }

            return new CPoint((long)min_x, (long)min_y);
        }

        /// <summary>
        /// Mirror of GetMinPoint for the largest x and y, starting from -1e10. An empty list gives
        /// (0,0), and the casts truncate the same way.
        /// </summary>
        public static CPoint GetMaxPoint(List<StichPoint> ListStichPoint)
        {
            if (ListStichPoint.Count() == 0)
                return new CPoint(0, 0);

            float max_x = -1e10F;
            float max_y = -1e10F;

            for (int i = 0; i < ListStichPoint.Count; i++)
            {
                StichPoint s = ListStichPoint[i];

                if (max_x < s.x)
                    max_x = s.x;
                if (max_y < s.y)
                    max_y = s.y;
            }

            return new CPoint((long)max_x, (long)max_y);
        }

        /// <summary>
        /// Writes one 3-byte record into encodedBytes[0..2] for a move of (x, y), so the array
        /// needs at least three elements. Each axis is split into balanced ternary digits of weight
        /// 81, 27, 9, 3 and 1, each digit +1, -1 or 0 and marked by one bit. Any value from -121 to
        /// 121 (the sum of the weights) fits; anything outside leaves a residual and throws
        /// ArgumentException.
        /// </summary>
        public static void EncodeTajimaXY(int x, int y, int cmd, ref byte[] encodedBytes)
        {
            byte SetBit(int position) => (byte)(1 << position);
            byte b0 = 0;
            byte b1 = 0;
            byte b2 = 0;

            // Trace for x = 50: 50 >= 41 sets +81 and leaves -31; -31 <= -14 sets -27 and leaves
            // -4; -4 skips 9; -4 <= -2 sets -3 and leaves -1; -1 sets -1 and leaves 0, so 50 = 81
            // - 27 - 3 - 1. Each threshold is half its weight rounded up (41, 14, 5, 2, 1), which
            // keeps every remainder within what the smaller weights can reach.
            if (x >= 41)
            {
                b2 = (byte)(b2 + SetBit(2));
                x = x - 81;
            }
            if (x <= -41)
            {
                b2 = (byte)(b2 + SetBit(3));
                x = x + 81;
            }
            if (x >= 14)
            {
                b1 = (byte)(b1 + SetBit(2));
                x = x - 27;
            }
            if (x <= -14)
            {
                b1 = (byte)(b1 + SetBit(3));
                x = x + 27;
            }
            if (x >= 5)
            {
                b0 = (byte)(b0 + SetBit(2));
                x = x - 9;
            }
            if (x <= -5)
            {
                b0 = (byte)(b0 + SetBit(3));
                x = x + 9;
            }
            if (x >= 2)
            {
                b1 = (byte)(b1 + SetBit(0));
                x = x - 3;
            }
            if (x <= -2)
            {
                b1 = (byte)(b1 + SetBit(1));
                x = x + 3;
            }
            if (x >= 1)
            {
                b0 = (byte)(b0 + SetBit(0));
                x = x - 1;
            }
            if (x <= -1)
            {
                b0 = (byte)(b0 + SetBit(1));
                x = x + 1;
            }
            if (x != 0)
            {
                throw new ArgumentException("X-coordinate encoding error: residual value non-zero.");
            }

            // The y digits use the same weights and thresholds, but their bits sit at positions 4
            // to 7 of b0 and b1 and at 4 and 5 of b2, apart from the x bits, with the same 121
            // limit.
            if (y >= 41)
            {
                b2 = (byte)(b2 + SetBit(5));
                y = y - 81;
            }
            if (y <= -41)
            {
                b2 = (byte)(b2 + SetBit(4));
                y = y + 81;
            }
            if (y >= 14)
            {
                b1 = (byte)(b1 + SetBit(5));
                y = y - 27;
            }
            if (y <= -14)
            {
                b1 = (byte)(b1 + SetBit(4));
                y = y + 27;
            }
            if (y >= 5)
            {
                b0 = (byte)(b0 + SetBit(5));
                y = y - 9;
            }
            if (y <= -5)
            {
                b0 = (byte)(b0 + SetBit(4));
                y = y + 9;
            }
            if (y >= 2)
            {
                b1 = (byte)(b1 + SetBit(7));
                y = y - 3;
            }
            if (y <= -2)
            {
                b1 = (byte)(b1 + SetBit(6));
                y = y + 3;
            }
            if (y >= 1)
            {
                b0 = (byte)(b0 + SetBit(7));
                y = y - 1;
            }
            if (y <= -1)
            {
                b0 = (byte)(b0 + SetBit(6));
                y = y + 1;
            }
            if (y != 0)
            {
                throw new ArgumentException("Y-coordinate encoding error: residual value non-zero.");
            }

            // The command goes into b2's bits 0, 1, 6 and 7, which the coordinate digits never
            // use, so these additions set bits without carrying. Adding 3 sets bits 0 and 1, 131
            // also sets bit 7, and 195 also sets bits 6 and 7. END replaces all three bytes with
            // 0, 0, 243 and drops the move.
            switch (cmd)
            {
                case NORMAL:
                    b2 = (byte)(b2 + 3);
                    break;

                case END:
                    b2 = 243;
                    b1 = 0;
                    b0 = 0;
                    break;

                case NEEDLEUP:
                    b2 = (byte)(b2 + 131);
                    break;

                case COLORCHANGE:
                    b2 = (byte)(b2 + 195);
                    break;

                // Any code not matched above, such as TRIM or STONE, is written as a normal
                // stitch.
                default:
                    b2 = (byte)(b2 + 3);
                    break;
            }

            // Assign computed bytes to the output array
            encodedBytes[0] = b0;
            encodedBytes[1] = b1;
            encodedBytes[2] = b2;
        }

        /// <summary>
        /// Writes the whole file image into fileStream, which should be empty, because header
        /// padding runs until the stream's total Length reaches 512. The rounding below writes into
        /// the new points LimitStitchLength built, not into the entries of stichPoints.
        /// </summary>
        public static void SaveDSTFile(string filePath, ref System.IO.MemoryStream fileStream, List<StichPoint> stichPoints, List<Microsoft.Maui.Graphics.Color> stichColors)
        {
            try
            {
                // The label is the file name without its extension, cut or space-padded to exactly
                // 16 characters; for example, "rose" becomes "rose" followed by 12 spaces.
                string fileName = System.IO.Path.GetFileNameWithoutExtension(filePath);
                if (fileName.Length > 16)
                    fileName = fileName.Substring(0, 16);
                while (fileName.Length < 16)
                    fileName += " ";

                List<StichPoint> filteredStichPoints = new List<StichPoint>();
                FilterPointsForExport(stichPoints, ref filteredStichPoints);


                List<StichPoint> newStichPoints = new List<StichPoint>();
                LimitStitchLength(filteredStichPoints, ref newStichPoints);


                // One more than the number of point records, matching the extra 0, 0, 243 record
                // that WriteStopCode appends. Numbers are left-aligned and space-padded to 7
                // characters, and longer numbers are not cut.
                string stitchCountString = (newStichPoints.Count + 1).ToString();
                while (stitchCountString.Length < 7)
                    stitchCountString += " ";

                List<Microsoft.Maui.Graphics.Color> filteredStichColors = new List<Microsoft.Maui.Graphics.Color>();
                FilterColorsForExport(stichColors, ref filteredStichColors);

                // Written as the color count minus one, so three colors give "2  " and an empty
                // color list gives "-1 ".
                string colorCountString = (filteredStichColors.Count - 1).ToString();
                while (colorCountString.Length < 3)
                    colorCountString += " ";

                // Extents come from the split points before the rounding loop below, using the
                // truncating casts of GetMaxPoint and GetMinPoint.
                CPoint maxPoint = GetMaxPoint(newStichPoints);
                CPoint minPoint = GetMinPoint(newStichPoints);
                // The stitches are written as moves from the first one, the machine's origin, so the extents are measured from it.
                CPoint firstPoint = newStichPoints.Count > 0 ? new CPoint((long)newStichPoints[0].x, (long)newStichPoints[0].y) : new CPoint(0, 0);

                // Each extent is a distance, so the sign is dropped: with a first x of 10, a max x
                // of 60 and a min x of -20, +X is "50   " and -X is "30   ".
                string maxPointX = Math.Abs(maxPoint.x - firstPoint.x).ToString();
                while (maxPointX.Length < 5)
                    maxPointX += " ";

                string minPointX = Math.Abs(minPoint.x - firstPoint.x).ToString();
                while (minPointX.Length < 5)
                    minPointX += " ";

                string maxPointY = Math.Abs(maxPoint.y - firstPoint.y).ToString();
                while (maxPointY.Length < 5)
                    maxPointY += " ";

                string minPointY = Math.Abs(minPoint.y - firstPoint.y).ToString();
                while (minPointY.Length < 5)
                    minPointY += " ";

                // Each header field is its 3-character tag, then its text, then a carriage return;
                // the AX through PD values are fixed strings written as given.
                WriteFormattedData(fileStream, "LA:", fileName);
                WriteFormattedData(fileStream, "ST:", stitchCountString);
                WriteFormattedData(fileStream, "CO:", colorCountString);
                WriteFormattedData(fileStream, "+X:", maxPointX);
                WriteFormattedData(fileStream, "-X:", minPointX);
                WriteFormattedData(fileStream, "+Y:", maxPointY);
                WriteFormattedData(fileStream, "-Y:", minPointY);
                WriteFormattedData(fileStream, "AX:", "+    0");
                WriteFormattedData(fileStream, "AY:", "+    0");
                WriteFormattedData(fileStream, "MX:", "+     ");
                WriteFormattedData(fileStream, "MY:", "+     ");
                WriteFormattedData(fileStream, "PD:", "      ");

                // Byte 26 closes the text header, then spaces (32) fill the stream to 512 bytes,
                // so the stitch records start at offset 512.
                byte headerEnd = 26;
                fileStream.WriteByte(headerEnd);

                byte headerPadding = 32;
                while (fileStream.Length < 512)
                    fileStream.WriteByte(headerPadding);

                StichPoint programmingStitchPoint = new StichPoint();
                float previousPointX = 0;
                float previousPointY = 0;

                // The rounding pass scales by 10000 and rounds first, which snaps float noise
                // before the halves-up step: 2.49999 becomes 25000, then 2.5, then 3 rather than
                // 2.
                for (int i = 0; i < newStichPoints.Count; i++)
                {
                    previousPointX = newStichPoints.ElementAt(i).x;
                    previousPointY = newStichPoints.ElementAt(i).y;
                    previousPointX = previousPointX * 10000;
                    previousPointY = previousPointY * 10000;
                    int roundedX = (int)Math.Round(previousPointX);
                    int roundedY = (int)Math.Round(previousPointY);
                    // Nearest whole unit, halves up, so no step grows past the 121 that LimitStitchLength keeps.
                    roundedX = (int)Math.Floor(roundedX / 10000.0 + 0.5);
                    roundedY = (int)Math.Floor(roundedY / 10000.0 + 0.5);
                    newStichPoints.ElementAt(i).x = roundedX;
                    newStichPoints.ElementAt(i).y = roundedY;
                }

                // Seeding the previous position with the first point makes the first record a
                // (0,0) move carrying that point's type, so every later record is an offset along
                // the path from it.
                if (newStichPoints.Count > 0)
                {
                    previousPointX = newStichPoints.ElementAt(0).x;
                    previousPointY = newStichPoints.ElementAt(0).y;
                }

                // One buffer is reused for every record, since EncodeTajimaXY overwrites all three
                // bytes on each call.
                byte[] encodedBytes = new byte[3];

                for (int i = 0; i < newStichPoints.Count; i++)
                {
                    // Access the current stitch point
                    programmingStitchPoint = newStichPoints.ElementAt(i);

                    // Calculate relative x and y coordinates
                    previousPointX = programmingStitchPoint.x - previousPointX;
                    previousPointY = programmingStitchPoint.y - previousPointY;

                    // Convert float values to integers
                    int relativeX = (int)previousPointX;
                    // Both values are whole after the rounding pass, so the casts lose nothing; a
                    // difference outside -121..121 makes EncodeTajimaXY throw.
                    int relativeY = (int)previousPointY;

                    // Encode x and y coordinates with the command for the stitch point
                    EncodeTajimaXY(relativeX, relativeY, programmingStitchPoint.pointType, ref encodedBytes);

                    // Write the encoded bytes to the file stream
                    fileStream.Write(encodedBytes, 0, encodedBytes.Length);

                    // Update the previous point values
                    previousPointX = programmingStitchPoint.x;
                    previousPointY = programmingStitchPoint.y;
                }

                // The stop record follows the last point and is the extra record counted in the ST
                // field.
                WriteStopCode(fileStream);
            }
            catch (Exception ex)
            {
                // The error is logged and rethrown, so callers still see the failure, and whatever
                // was already written stays in fileStream.
                Console.WriteLine("Error saving file: " + ex.Message);
                throw;
            }
        }

        /// <summary>
        /// Encodes the tag and the text as ASCII, where characters outside ASCII become '?', and
        /// ends the field with a carriage return (13), not a line feed.
        /// </summary>
        public static void WriteFormattedData(System.IO.MemoryStream fileStream, string _prefix, string _data)
        {
            byte[] ascii_prefix = System.Text.Encoding.ASCII.GetBytes(_prefix);
            byte[] ascii_data = System.Text.Encoding.ASCII.GetBytes(_data);
            byte ascill_lineBreak = 13;

            fileStream.Write(ascii_prefix, 0, ascii_prefix.Length);
            fileStream.Write(ascii_data);
            fileStream.WriteByte(ascill_lineBreak);
        }

        /// <summary>
        /// Writes the end record 0, 0, 243, the same bytes EncodeTajimaXY produces for END,
        /// followed by a 26 byte after the stitch data.
        /// </summary>
        public static void WriteStopCode(System.IO.MemoryStream fileStream)
        {
            fileStream.WriteByte(0);
            fileStream.WriteByte(0);
            fileStream.WriteByte(243);
            fileStream.WriteByte(26);
        }
    }
}
