/*
 * Builds the data codewords for a message as a bit string and converts it to bytes.
 * GetMessageAsDecimalArray appends, in a fixed order, the mode indicator, the character count, the
 * subclass's message bits, a terminator, zero bits up to a byte boundary, and alternating pad
 * bytes up to the capacity that QRCodeConfiguration gives for the version and level. Each padding
 * step measures the string built so far, so the appends cannot be reordered. Subclasses set
 * EncodingMode in their constructors.
 */
using System;
using System.Text;

namespace QRCode
{
    internal abstract class QRMessageEncoderAbstract
    {
        private readonly QRCodeConfiguration QRConfig;
        protected QREncodingMode EncodingMode;
        protected readonly string qrCodeMessage;
        private readonly byte qrCodeVersion;
        private readonly QRErrorCorrectionLevel ErrorCorrectionLevel;

        internal QRMessageEncoderAbstract(string qrCodeMessage, byte qrCodeVersion, QRErrorCorrectionLevel qrCodeErrorCorrectionLevel)
        {
            QRConfig = QRCodeConfiguration.GetInstance();
            this.qrCodeMessage = qrCodeMessage;
            this.qrCodeVersion = qrCodeVersion;
            ErrorCorrectionLevel = qrCodeErrorCorrectionLevel;
        }

        /// <summary>
        /// Example with a capacity of 152 bits: if mode, count and message take 100 bits, the
        /// terminator adds 4 for 104. No zero bits follow, since 104 is a multiple of 8. Six pad
        /// bytes then fill up to 152, giving 19 bytes.
        /// </summary>
        internal byte[] GetMessageAsDecimalArray()
        {
            string encodingModeIndicatorAsBinaryString = QRConfig.GetEncodingModeIndicator(EncodingMode);
            StringBuilder stringBuilder = new StringBuilder();

            stringBuilder.Append(encodingModeIndicatorAsBinaryString);
            stringBuilder.Append(this.GetCharacterCountIndicatorAsBinaryString());
            stringBuilder.Append(this.GetMessageAsBinaryString());
            stringBuilder.Append(this.GetTerminatorbits(stringBuilder.ToString()));
            stringBuilder.Append(this.GetFillbitsToCompleteBytes(stringBuilder.ToString()));
            stringBuilder.Append(this.GetFillbitsToGetRightBitlength(stringBuilder.ToString()));

            return this.GetMessagebitsAsDecimalArray(stringBuilder.ToString());
        }

        /// <summary>
        /// Adds up to four zero bits, and fewer when less room remains: 2 bits short of capacity
        /// gives 2 zeros, exactly full gives none. If the bits already exceed capacity, the count
        /// is negative and PadLeft throws ArgumentOutOfRangeException.
        /// </summary>
        private string GetTerminatorbits(string messageAsBitString)
        {
            int terminatorNeeded = QRConfig.GetNumberOfRequiredBits(qrCodeVersion, ErrorCorrectionLevel);
            terminatorNeeded -= messageAsBitString.Length;

            if (terminatorNeeded > 4)
            {
                terminatorNeeded = 4;
            }

            return string.Empty.PadLeft(terminatorNeeded, '0');

        }

        private string GetFillbitsToCompleteBytes(string messageAsBitString)
        {
            // Holds the length modulo 8: a length of 13 gives 5, so 8 − 5 = 3 zero bits follow.
            byte missingBitsToMultiple8 = (byte)(messageAsBitString.Length % 8);
            string fillBitsAsString;

            if (missingBitsToMultiple8 > 0)
            {
                byte fillBits = (byte)(8 - missingBitsToMultiple8);

                fillBitsAsString = new string('0', fillBits);
            }
            else
            {
                fillBitsAsString = "";
            }

            return fillBitsAsString;
        }

        private string GetFillbitsToGetRightBitlength(string messageAsBitString)
        {
            if (messageAsBitString.Length % 8 != 0)
            {
                throw new ArgumentOutOfRangeException("Der übergebene Bitstring hat keine durch 8 vollständig teilbare Bitanzahl");
            }

            // The whole bytes of room left after byte alignment. A stream already over capacity
            // gives a negative count, and no pad bytes are added.
            int numberOfFillBytes = (QRConfig.GetNumberOfRequiredBits(qrCodeVersion, ErrorCorrectionLevel) - messageAsBitString.Length) / 8;
            string[] preDefinedBytes = { "11101100", "00010001" };
            byte preDefinedBytesIndex = 0;
            StringBuilder stringBuilder = new StringBuilder();

            // Pad bytes alternate starting with 11101100, so three pad bytes read 11101100,
            // 00010001, 11101100.
            for (int count = 0; count < numberOfFillBytes; count++)
            {
                stringBuilder.Append(preDefinedBytes[preDefinedBytesIndex]);

                if (preDefinedBytesIndex == 0)
                {
                    preDefinedBytesIndex++;
                }
                else
                {
                    preDefinedBytesIndex--;
                }
            }

            return stringBuilder.ToString();
        }

        private string GetCharacterCountIndicatorAsBinaryString()
        {
            byte numberOfRequiredBits = QRConfig.GetNumberOfBitsForCharacterCountIndicator(qrCodeVersion, EncodingMode);
            // Uses the string's character count, which in byte mode with Latin-1 equals the byte
            // count. 11 characters with a 9-bit indicator become 000001011. A count wider than the
            // indicator is not truncated.
            string characterCountInformation = Convert.ToString(qrCodeMessage.Length, 2);

            return characterCountInformation.PadLeft(numberOfRequiredBits, '0');
        }

        protected abstract string GetMessageAsBinaryString();

        /// <summary>
        /// Reads each run of 8 characters as a base-2 byte, in order.
        /// </summary>
        private byte[] GetMessagebitsAsDecimalArray(string messageAsBitString)
        {
            if (messageAsBitString.Length % 8 != 0)
            {
                throw new ArgumentOutOfRangeException("Der übergebene Bitstring hat keine durch 8 vollständig teilbare Bitanzahl");
            }

            byte[] messageAsDec = new byte[messageAsBitString.Length / 8];

            int decimalArrayIndex = 0;
            for (int indexInString = 0; indexInString < messageAsBitString.Length; indexInString += 8)
            {
                messageAsDec[decimalArrayIndex] = Convert.ToByte(messageAsBitString.Substring(indexInString, 8), 2);
                decimalArrayIndex++;
            }

            return messageAsDec;
        }
    }
}
