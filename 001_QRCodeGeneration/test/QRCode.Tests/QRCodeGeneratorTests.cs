/*
 * Checks QRCodeGenerator by round trips: each test builds a code from text and a level, decodes
 * the matrix, SVG file, JPEG file or JPEG bytes with QRReader, and compares the result with the
 * input. Sizes are checked with 21 + 4 × (version − 1) + 8, which pins both the chosen version and
 * the quiet zone. Other tests pin rejected input, the longest text that still fits, and the exact
 * bit string of QRCodeErrorCodeWordsGenerator.
 */
using System;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Xunit;

namespace QRCode.Tests
{
    public class QRCodeGeneratorTests
    {
        /// <summary>
        /// Umlauts lie outside ASCII, and QRReader reads byte mode as ISO-8859-1, so a round trip
        /// only matches if each one is written as a single Latin-1 byte.
        /// </summary>
        private const string Umlauts = "Grüße aus Köln: Übung macht den Meister!";

        [Theory]
        [InlineData("l")]
        [InlineData("M")]
        [InlineData("q")]
        [InlineData("H")]
        public void TextAndLevelLetterGiveCodeThatReadsBack(string level)
        {
            // Lowercase l and q are included to show that the level letter is accepted in either
            // case.
            Assert.Equal(Umlauts, QRReader.Decode(new QRCodeGenerator(Umlauts, level).GetQRCodeMatrix()));
        }

        [Fact]
        public void UnknownLevelLetterAndEmptyTextThrow()
        {
            // ThrowsAny leaves the exception type open; only the message must name the rejected
            // letter.
            Exception unknownLevel = Assert.ThrowsAny<Exception>(() => new QRCodeGenerator("Text", "X"));
            Assert.Contains("Fehlerkorrekturlevel X", unknownLevel.Message);
            Assert.Throws<ArgumentException>(() => new QRCodeGenerator("", "L"));
        }

        [Fact]
        public void TextAndLevelValueGiveCodeThatReadsBack()
        {
            Assert.Equal("QRErrorCorrectionLevel", QRReader.Decode(new QRCodeGenerator("QRErrorCorrectionLevel", QRErrorCorrectionLevel.Q).GetQRCodeMatrix()));
            Assert.Throws<ArgumentException>(() => new QRCodeGenerator("Text", (QRErrorCorrectionLevel)4));
        }

        [Fact]
        public void MatrixHoldsOnlyZerosAndOnesInsideALightQuietZone()
        {
            byte[,] matrix = new QRCodeGenerator("Version 2", "H").GetQRCodeMatrix();
            int size = matrix.GetLength(0);
            // Nine bytes at level H are expected to need version 2: 21 + 4 × 1 = 25 modules, plus
            // 4 light modules on each side, gives 33.
            Assert.Equal(21 + 4 * (2 - 1) + 8, size);
            for (int row = 0; row < size; row++)
            {
                for (int column = 0; column < size; column++)
                {
                    // The outer 4 rows and columns must be 0, and every module inside them may
                    // only be 0 or 1.
                    bool quietZone = row < 4 || column < 4 || row >= size - 4 || column >= size - 4;
                    Assert.True(quietZone ? matrix[row, column] == 0 : matrix[row, column] <= 1);
                }
            }
        }

        [Fact]
        public void SvgHoldsOneRectAModuleBlackWhereTheMatrixHoldsOne()
        {
            QRCodeGenerator generator = new QRCodeGenerator(Umlauts, "M");
            string path = Path.GetTempFileName();
            generator.SaveAsSVG(path);
            // ReadSvgMatrix maps each rect back to a cell by dividing x and y by 5. A rectCount
            // equal to matrix.Length means there is one rect for every module, including light
            // modules and the quiet zone.
            byte[,] svgMatrix = QRReader.ReadSvgMatrix(path, out int rectCount);
            byte[,] matrix = generator.GetQRCodeMatrix();
            Assert.Equal(matrix.Length, rectCount);
            // Cast flattens both arrays in row-major order, so the cells are compared one by one.
            Assert.Equal(matrix.Cast<byte>(), svgMatrix.Cast<byte>());
        }

        [Fact]
        public void JpegFileReadsBack()
        {
            string path = Path.GetTempFileName();
            new QRCodeGenerator(Umlauts, "Q").SaveAsJpeg(path);
            using (Bitmap bitmap = new Bitmap(path))
            {
                Assert.Equal(Umlauts, QRReader.Decode(bitmap));
            }
        }

        [Fact]
        public void JpegBytesAreAJpegThatReadsBack()
        {
            byte[] jpeg = new QRCodeGenerator(Umlauts, "H").GetJpegAsByteArray();
            // Every JPEG stream begins with the start-of-image marker FF D8.
            Assert.Equal(new byte[] { 0xFF, 0xD8 }, jpeg.Take(2));
            using (Bitmap bitmap = new Bitmap(new MemoryStream(jpeg)))
            {
                Assert.Equal(Umlauts, QRReader.Decode(bitmap));
            }
        }

        /// <summary>
        /// Nur Ziffern wählen den numerischen Modus, sonst den Byte-Modus; gewählt wird die kleinste passende Version.
        /// </summary>
        [Theory]
        [InlineData("41 Ziffern: Version 1", "12345678901234567890123456789012345678901", 1)]
        [InlineData("40 Ziffern und ein Buchstabe: Version 3", "A1234567890123456789012345678901234567890", 3)]
        [InlineData("17 Bytes: Version 1", "ABCDEFGHIJKLMNOPQ", 1)]
        [InlineData("18 Bytes: Version 2", "ABCDEFGHIJKLMNOPQR", 2)]
        public void ModeAndLengthChooseTheSmallestVersion(string description, string text, int version)
        {
            byte[,] matrix = new QRCodeGenerator(text, "L").GetQRCodeMatrix();
            // For example, version 3 gives 21 + 8 + 8 = 37 modules; description names the case
            // that failed.
            Assert.True(21 + 4 * (version - 1) + 8 == matrix.GetLength(0), description);
            Assert.Equal(text, QRReader.Decode(matrix));
        }

        [Fact]
        public void LargestTextFitsVersion40AndOneMoreCharacterThrows()
        {
            // 2953 one-byte characters is the byte-mode capacity of version 40 at level L.
            string text = new string('a', 2953);
            byte[,] matrix = new QRCodeGenerator(text, "L").GetQRCodeMatrix();
            Assert.Equal(21 + 4 * 39 + 8, matrix.GetLength(0));
            Assert.Equal(text, QRReader.Decode(matrix));
            // One more character finds no matching settings; the test pins both the exception type
            // and the part of the message that names the XML configuration file.
            NullReferenceException tooLong = Assert.Throws<NullReferenceException>(() => new QRCodeGenerator(text + "a", "L"));
            Assert.Contains("wurden keine Einstellungen in der XML-Konfigdatei gefunden", tooLong.Message);
        }

        /// <summary>
        /// Mehrere Blöcke zweier Größen, Versionsinformation und Ausrichtungsmuster werden zurückgelesen.
        /// </summary>
        [Theory]
        [InlineData("Version 5-Q: zwei Gruppen, Blöcke aus 15 und 16 Codewörtern", "Q")]
        [InlineData("Version 7-L: Versionsinformation und sechs Ausrichtungsmuster, eine Gruppe mit zwei Blöcken. Version 7-L: Versionsinformation, Ausrichtungsmuster.", "L")]
        [InlineData("Version 14-H mit 11 und 5 Blöcken: Version 14-H mit 11 und 5 Blöcken: Version 14-H mit 11 und 5 Blöcken: Version 14-H mit 11 und 5 Blöcken: Version 14-H mit 11 und 5 Blöcken: Version 14-H.", "H")]
        public void BlocksVersionInformationAndAlignmentPatternsReadBack(string text, string level)
        {
            Assert.Equal(text, QRReader.Decode(new QRCodeGenerator(text, level).GetQRCodeMatrix()));
        }

        /// <summary>
        /// Ziffernfolgen vieler Längen, darunter eine, deren vierter Block mit dem Codewort 0 beginnt (Version 4-H).
        /// </summary>
        [Theory]
        [InlineData("L")]
        [InlineData("M")]
        [InlineData("Q")]
        [InlineData("H")]
        public async Task DigitsOfManyLengthsReadBack(string level)
        {
            // Seeding with the level letter's char code makes the random digits the same on every
            // run for that level.
            Random random = new Random(level[0]);
            // The loop runs on its own task so that the 60-second race below can stop waiting if
            // error correction never finishes.
            Task run = Task.Run(() =>
            {
                // Each pass decodes the current text, then builds the next one. The fixed 60
                // digits are checked first, then random strings of lengths 1 to 149; the
                // length-150 string is built but never checked.
                string text = "849093406621708301298658160394691481974244481235106842827587";
                for (int length = 1; length <= 150; length++)
                {
                    Assert.Equal(text, QRReader.Decode(new QRCodeGenerator(text, level).GetQRCodeMatrix()));
                    text = string.Concat(Enumerable.Range(0, length).Select(i => random.Next(10)));
                }
            });
            Assert.True(run == await Task.WhenAny(run, Task.Delay(TimeSpan.FromSeconds(60))), "Die Fehlerkorrektur endet nicht.");
            // Awaiting again rethrows any assertion failure raised inside the task.
            await run;
        }

        [Fact]
        public void ErrorCorrectionGivesTheCodewordsOfAnnexI()
        {
            int[] codewords = { 16, 32, 12, 86, 97, 128, 236, 17, 236, 17, 236, 17, 236, 17, 236, 17, 165, 36, 212, 193, 237, 54, 199, 135, 44, 85 };
            // Each codeword becomes 8 bits with leading zeros, for example 16 gives 00010000, so
            // expected holds 26 × 8 = 208 bits.
            string expected = string.Concat(codewords.Select(codeword => Convert.ToString(codeword, 2).PadLeft(8, '0')));
            // Version, level and mode are passed in directly here, so the result does not depend
            // on any automatic choice.
            Assert.Equal(expected, new QRCodeErrorCodeWordsGenerator(1, QRErrorCorrectionLevel.M, QREncodingMode.Numeric, "01234567").GetDataWordsAndErrorWordsBits());
        }
    }
}
