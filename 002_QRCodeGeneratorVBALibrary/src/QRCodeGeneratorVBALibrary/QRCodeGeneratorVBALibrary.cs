/*
 * Exposes a QRCode.QRCodeGenerator to COM clients under a fixed ProgId, with no generated class
 * interface, so only the declared interface is visible. Each method forwards to the generator held
 * in one field.
 */
using System;
using System.Runtime.InteropServices;

namespace QRCodeGeneratorVBALibrary
{
    [Guid("E2F07CD4-CE73-4102-B35D-119362624C47")]
    [ClassInterface(ClassInterfaceType.None)]
    [ProgId("QRCodeGeneratorVBALibrary")]
    public class QRCodeGeneratorVBALibrary : IQRCodeGeneratorVBALibrary
    {
        /// <summary>
        /// Null until CreateQRCodeGenerator runs, so the other methods throw NullReferenceException
        /// if called first.
        /// </summary>
        private QRCode.QRCodeGenerator qrGenerator;

        /// <summary>
        /// Replaces any earlier generator, so later calls use the newest message.
        /// </summary>
        public void CreateQRCodeGenerator(string message, string errorCorrecturLevel)
        {
            qrGenerator = new QRCode.QRCodeGenerator(message, errorCorrecturLevel);
        }

        public byte[] GetQRBytes()
        {
            return qrGenerator.GetJpegAsByteArray();
        }

        public void SaveAsJpeg(string path)
        {
            qrGenerator.SaveAsJpeg(path);
        }

        public void SaveAsSvg(string path)
        {
            qrGenerator.SaveAsSVG(path);
        }
    }
}
