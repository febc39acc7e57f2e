using System.Collections.Generic;
using System.Drawing;
using System.Xml;
using ZXing;
using ZXing.Common;
using ZXing.QrCode;

namespace QRCode.Tests
{
    /// <summary>
    /// Liest QR-Codes mit ZXing.Net zurück (Byte-Modus als ISO-8859-1).
    /// </summary>
    internal static class QRReader
    {
        /// <summary>
        /// Liest den Text aus der Modulmatrix (ein Luminanzbyte je Modul).
        /// </summary>
        internal static string Decode(byte[,] matrix)
        {
            int size = matrix.GetLength(0);
            byte[] luminance = new byte[size * size];
            for (int row = 0; row < size; row++)
            {
                for (int column = 0; column < size; column++)
                {
                    // A dark module (1) becomes black (0) and every other value becomes white
                    // (255), one pixel per module.
                    luminance[row * size + column] = (byte)(matrix[row, column] == 1 ? 0 : 255);
                }
            }
            // PURE_BARCODE suits an unrotated image holding only the code and its quiet zone.
            // ISO-8859-1 makes byte-mode umlauts decode as single bytes.
            var hints = new Dictionary<DecodeHintType, object> { { DecodeHintType.PURE_BARCODE, true }, { DecodeHintType.CHARACTER_SET, "ISO-8859-1" } };
            var image = new BinaryBitmap(new HybridBinarizer(new RGBLuminanceSource(luminance, size, size, RGBLuminanceSource.BitmapFormat.Gray8)));
            // A null result returns null, so a failed decode shows up as an unequal assertion.
            return new QRCodeReader().decode(image, hints)?.Text;
        }

        /// <summary>
        /// Liest den Text aus einem Bild (JPEG-Datei oder -Bytes).
        /// </summary>
        internal static string Decode(Bitmap bitmap)
        {
            var reader = new BarcodeReader();
            reader.Options.CharacterSet = "ISO-8859-1";
            reader.Options.PossibleFormats = new[] { BarcodeFormat.QR_CODE };
            return reader.Decode(bitmap)?.Text;
        }

        /// <summary>
        /// Baut die Modulmatrix aus den rect-Elementen einer SVG-Datei wieder auf (5 Pixel je Modul).
        /// </summary>
        internal static byte[,] ReadSvgMatrix(string path, out int rectCount)
        {
            XmlDocument svg = new XmlDocument();
            svg.Load(path);
            XmlNodeList rects = svg.GetElementsByTagName("rect");
            rectCount = rects.Count;
            // There are 5 pixels per module. width / 5 gives the side, and x and y divided by 5
            // give the column and row. Any fill other than black counts as 0.
            int size = int.Parse(svg.DocumentElement.GetAttribute("width")) / 5;
            byte[,] matrix = new byte[size, size];
            foreach (XmlElement rect in rects)
            {
                matrix[int.Parse(rect.GetAttribute("y")) / 5, int.Parse(rect.GetAttribute("x")) / 5] = (byte)(rect.GetAttribute("fill") == "black" ? 1 : 0);
            }
            return matrix;
        }
    }
}
