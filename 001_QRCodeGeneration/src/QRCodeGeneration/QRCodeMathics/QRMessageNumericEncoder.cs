/*
 * Produces the numeric-mode bit stream. The digit string is split into groups of three from the
 * left, and each group is read as a decimal number and written as 10 bits. A shorter final group
 * of two or one digits takes 7 or 4 bits. For 01234567 the groups 012, 345 and 67 give 0000001100,
 * 0101011001 and 1000011, 27 bits in all.
 */
using System;
using System.Text;

namespace QRCode
{
    internal class QRMessageNumericEncoder : QRMessageEncoderAbstract
    {
        internal QRMessageNumericEncoder(string qrCodeMessage, byte qrCodeVersion, QRErrorCorrectionLevel qrCodeErrorCorrectionLevel) : base(qrCodeMessage, qrCodeVersion, qrCodeErrorCorrectionLevel)
        {
            this.EncodingMode = QREncodingMode.Numeric;
        }

        protected override string GetMessageAsBinaryString()
        {
            int numberGroupLength = 3;
            string convertBit;
            StringBuilder stringBuilder = new StringBuilder();

            for (int count = 0; count < this.qrCodeMessage.Length;)
            {
                if (count + numberGroupLength > this.qrCodeMessage.Length)
                {
                    // The group length is cut only when fewer than three digits remain, so only
                    // the last group can be shorter.
                    numberGroupLength = this.qrCodeMessage.Length - count;
                }

                string numberGroup = this.qrCodeMessage.Substring(count, numberGroupLength);
                string convertedBinaryString = Convert.ToString(int.Parse(numberGroup), 2);

                switch (numberGroup.Length)
                {
                    case 1:
                        convertBit = convertedBinaryString.PadLeft(4, '0');
                        break;
                    case 2:
                        convertBit = convertedBinaryString.PadLeft(7, '0');
                        break;
                    case 3:
                        convertBit = convertedBinaryString.PadLeft(10, '0');
                        break;
                    default: throw new ArgumentOutOfRangeException("Die ermittelten Zahlen dürfen höchstens 3-stellig sein.");
                }

                stringBuilder.Append(convertBit);
                count += numberGroupLength;
            }

            return stringBuilder.ToString();

        }
    }
}
