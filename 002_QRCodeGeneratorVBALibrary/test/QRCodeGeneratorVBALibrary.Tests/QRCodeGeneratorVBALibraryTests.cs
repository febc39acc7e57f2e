/*
 * Drives the COM class only through IQRCodeGeneratorVBALibrary, as a macro would, then decodes the
 * JPEG bytes, the JPEG file and the SVG file it produces.
 */
using System.Drawing;
using System.IO;
using QRCode.Tests;
using Xunit;

namespace QRCodeGeneratorVBALibrary.Tests
{
    public class QRCodeGeneratorVBALibraryTests
    {
        [Fact]
        public void MacroCallsGiveCodesThatReadBack()
        {
            const string text = "Grüße aus Excel 2026";
            string path = Path.GetTempFileName();
            IQRCodeGeneratorVBALibrary qr = new QRCodeGeneratorVBALibrary();
            // The lowercase m checks that the level letter is accepted in either case.
            qr.CreateQRCodeGenerator(text, "m");

            using (Bitmap bytes = new Bitmap(new MemoryStream(qr.GetQRBytes())))
            {
                Assert.Equal(text, QRReader.Decode(bytes));
            }
            qr.SaveAsJpeg(path);
            using (Bitmap jpeg = new Bitmap(path))
            {
                Assert.Equal(text, QRReader.Decode(jpeg));
            }
            // The same temp path is reused, so the SVG overwrites the JPEG that was read above.
            qr.SaveAsSvg(path);
            Assert.Equal(text, QRReader.Decode(QRReader.ReadSvgMatrix(path, out _)));
        }
    }
}
