/*
 * Produces the byte-mode bit stream. The message is encoded with the Latin-1 code page, one byte
 * per character, and each byte is written as eight binary digits, most significant first. The base
 * class then frames it with mode, count and padding bits.
 */
using System;
using System.Text;

namespace QRCode
{
    internal class QRMessageByteEncoder : QRMessageEncoderAbstract
    {
        internal QRMessageByteEncoder(string qrCodeMessage, byte qrCodeVersion, QRErrorCorrectionLevel qrCodeErrorCorrectionLevel) : base(qrCodeMessage, qrCodeVersion, qrCodeErrorCorrectionLevel)
        {
            this.EncodingMode = QREncodingMode.Byte;
        }

        protected override string GetMessageAsBinaryString()
        {
            Encoding latin1Encoding = Encoding.GetEncoding(28591);
            byte[] messageAsByte = latin1Encoding.GetBytes(this.qrCodeMessage);
            StringBuilder stringBuilder = new StringBuilder("");
            for (int i = 0; i < messageAsByte.Length; i++)
            {
                // Convert.ToString in base 2 drops leading zeros, so padding keeps every byte at 8
                // bits: 65 becomes 01000001.
                stringBuilder.Append(Convert.ToString(messageAsByte[i], 2).PadLeft(8, '0'));
            }

            return stringBuilder.ToString();
        }
    }
}
