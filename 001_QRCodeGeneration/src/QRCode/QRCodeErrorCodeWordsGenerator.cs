using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace QRCode
{
    /// <summary>
    /// Berechnet die Fehlerkorrekturcodewörter mithilfe der Reed-Solomon-Fehlerkorrektur in Bezug welches Fehlerkorrekturlevels benötigt 
    /// wird.
    /// </summary>
    class QRCodeErrorCodeWordsGenerator
    {
        /// <summary>
        /// QR-Version
        /// </summary>
        private readonly byte qrVersion;

        /// <summary>
        /// Encodierungsmodus
        /// </summary>
        private readonly QREncodingMode encodingMode;

        /// <summary>
        /// Zu kodierender Nachrichtentext
        /// </summary>
        private readonly string message;

        /// <summary>
        /// Fehlerkorrekturlevel
        /// </summary>
        private readonly QRErrorCorrectionLevel errorCorrectionLevel;

        /// <summary>
        /// Beinhaltet die Kodierung der eigentlichen Daten als Dezimalzahl-Bytewerte.
        /// </summary>
        byte[] finalMessageAsDecimalArray;

        /// <summary>
        /// Logarithmus-Tabelle
        /// </summary>
        ushort[] logg;

        /// <summary>
        /// Anti-Logarithmus-Tabelle
        /// </summary>
        ushort[] alogg;

        /// <summary>
        /// Zu verwendene Konfigurationsdaten
        /// </summary>
        private readonly QRCodeConfiguration Config;

        /// <summary>
        /// Generatorpolynom in xhoch0 Schreibweise
        /// </summary>
        private readonly List<PolynomialSequence> polynomialGenerator;

        /// <summary>
        /// Konstruktor.
        /// </summary>
        internal QRCodeErrorCodeWordsGenerator(byte qrVersion, QRErrorCorrectionLevel errorCorrectionLevel, QREncodingMode encodingMode, string message)
        {
            // The log tables must exist before GetPolynomialGenerator runs, because simplifying
            // the generator reads them.
            CalculateGaloisField();
            this.qrVersion = qrVersion;
            this.encodingMode = encodingMode;
            this.message = message;
            this.errorCorrectionLevel = errorCorrectionLevel;
            Config = QRCodeConfiguration.GetInstance();
            // Built last, because GetPolynomialGenerator reads Config, qrVersion and
            // errorCorrectionLevel, which are set above.
            polynomialGenerator = GetPolynomialGenerator();
        }

        /// <summary>
        /// Berechnung des Galois-Feldes.
        /// </summary>
        private void CalculateGaloisField()
        {
            // Tables over GF(256): alogg[i] is the value of alpha to the power i, and logg[v] is
            // the exponent of value v.
            logg = new ushort[256];
            alogg = new ushort[256];

            //Aufbau der Logarithmus- und Antilogarithmus-Tabellen im Galois-Feld GF(256)
            logg[0] = 1;
            // Alpha to the power 0 is 1. logg[0] keeps the value 1 set above; zero has no
            // logarithm, so that entry is not an exponent.
            alogg[0] = 1;
            // i runs from 1 to 255, and each step doubles the previous value.
            for (ushort i = 1; i < 0b_1_0000_0000; i++)
            {
                alogg[i] = (ushort)(alogg[i - 1] * 2);
                if (alogg[i] >= 0b_1_0000_0000)
                {
                    // Results of 256 or more are reduced with the QR field polynomial x^8 + x^4 +
                    // x^3 + x^2 + 1. Example: alogg[7] = 128, doubled is 256, and 256 XOR 285
                    // gives alogg[8] = 29.
                    alogg[i] = (ushort)(alogg[i] ^ 0b_1_0001_1101);
                }
                // At i = 255 the value returns to 1, so logg[1] ends as 255 rather than 0. Both
                // denote the same element because alogg[255] is also 1.
                logg[alogg[i]] = i;
            }
        }

        /// <summary>
        /// Berechnung des Generatorpolynoms.
        /// </summary>
        /// <remarks>
        /// Berechnung des Erzeugerpolynoms in Abhängigkeit von der Anzahl der Fehlerkorrekturcodewörter.
        /// In 2 Listen wird jeweils immer die kumulierte, ausmultiplizierte Fassung des Generatorpolynoms soweit vorangetrieben, wie Fehlerkorrekturcodewörter 
        /// zu berechnen sind.
        /// Final stehen noch nicht die bekannten (und simplifizierten) Potenzen des Alpha bzw. X in den Datentypen, sondern alle damit zusammenhängenden 
        /// Berechnungen werden in der Logg/ALogg-Tabelle abgelesen.
        /// 
        /// Mithilfe dieser Liste wird später die CalculateErrorCorrecturWords-Funktion aufgerufen, die 
        /// dann im Detail die Hauptgleichung löst.
        /// </remarks>
        private List<PolynomialSequence> GetPolynomialGenerator()
        {
            List<PolynomialSequence> nextFactor = new List<PolynomialSequence>();
            List<PolynomialSequence> generatorProduct = new List<PolynomialSequence>();

            //Startwert des Generatorpolynoms in generatorProduct:
            PolynomialSequence loopElement;
            // AlphaValue holds the exponent of alpha and XValue the exponent of x. The start value
            // is the first factor, x + alpha^0.
            loopElement.AlphaValue = 0;
            loopElement.XValue = 1;
            generatorProduct.Add(loopElement);
            loopElement.AlphaValue = 0;
            loopElement.XValue = 0;
            generatorProduct.Add(loopElement);

            //Danach erfolgt die Berechnung der Potenzen des Erzeugerpolynoms in Abhängigkeit der Codewörter: 
            byte numberOfFurtherFactors = (byte)(Config.GetNumberOfRequiredErrorCorrectionCodewords(qrVersion, errorCorrectionLevel) - 1);
            // Each pass multiplies in one more factor, (x + alpha^(i+1)). The result is the
            // product of (x + alpha^k) for k from 0 to n - 1, with n error correction codewords
            // and n + 1 terms.
            for (byte i = 0; i < numberOfFurtherFactors; i++)
            {
                loopElement.AlphaValue = 0;
                loopElement.XValue = 1;
                nextFactor.Add(loopElement);

                loopElement.AlphaValue = (ushort)(i + 1);
                loopElement.XValue = 0;
                nextFactor.Add(loopElement);

                List<PolynomialSequence> expandedProduct = new List<PolynomialSequence>();
                for (byte j = 0; j < generatorProduct.Count; j++)
                {
                    for (byte m = 0; m < nextFactor.Count; m++)
                    {
                        // Multiplying two terms adds both exponents. Alpha exponents may exceed
                        // 255 here and are reduced only while simplifying.
                        loopElement.AlphaValue = (ushort)(generatorProduct[j].AlphaValue + nextFactor[m].AlphaValue);
                        loopElement.XValue = (ushort)(generatorProduct[j].XValue + nextFactor[m].XValue);

                        expandedProduct.Add(loopElement);
                    }
                }
                // Combines the two terms of each x power before the next factor is multiplied in,
                // so the list stays at degree + 1 terms.
                generatorProduct = new List<PolynomialSequence>(SimplifyPolinomialGeneratorBySamePotencies(expandedProduct));
                nextFactor.Clear();
                expandedProduct.Clear();
            }
            return generatorProduct;
        }

        /// <summary>
        /// Generiert aus der xhoch0-Fassung die normalisierte Fassung des Generatorpolynoms (Verkürzung der Berechnungen).
        /// </summary>
        /// <param name="polynomialGeneratorMultiplicated"></param>
        /// <returns></returns>
        private List<PolynomialSequence> SimplifyPolinomialGeneratorBySamePotencies(List<PolynomialSequence> polynomialGeneratorMultiplicated)
        {
            ushort faktor1, faktor2, xOR_Operation;
            PolynomialSequence loopElement;
            // After expanding by (x + alpha^k), each x power occurs at most twice, so one merge
            // per i is enough. The last term, x^0, occurs only once and needs no partner.
            for (byte i = 0; i < polynomialGeneratorMultiplicated.Count - 1; i++)
            {
                for (byte j = (byte)(i + 1); j < polynomialGeneratorMultiplicated.Count - 1; j++)
                {
                    if (polynomialGeneratorMultiplicated[i].XValue == polynomialGeneratorMultiplicated[j].XValue)
                    {
                        // Exponents are reduced first so that both stay valid indexes into alogg.
                        faktor1 = GetNormalizedAlphaValue(polynomialGeneratorMultiplicated[i].AlphaValue);
                        faktor2 = GetNormalizedAlphaValue(polynomialGeneratorMultiplicated[j].AlphaValue);

                        // Addition in GF(256) is the XOR of the coefficient values, not of the
                        // exponents.
                        xOR_Operation = (ushort)(alogg[faktor1] ^ alogg[faktor2]);

                        //Die Summe der Koeffizienten wird über die Logarithmus-Tabelle wieder als Potenz des Alpha abgelegt.
                        loopElement.AlphaValue = logg[xOR_Operation];

                        loopElement.XValue = polynomialGeneratorMultiplicated[i].XValue;

                        // The order matters. Inserting at i + 1 and then removing i leaves the
                        // merged term at i and moves the duplicate back to index j, where it is
                        // removed.
                        polynomialGeneratorMultiplicated.Insert(i + 1, loopElement);
                        polynomialGeneratorMultiplicated.RemoveAt(i);
                        polynomialGeneratorMultiplicated.RemoveAt(j); //Die j-Variable belegt ja noch das nicht zu verändernde überflüssige Element.
                        break;

                    }
                }

            }
            return polynomialGeneratorMultiplicated;
        }

        /// <summary>
        /// Multipliziert das Generatorpolynom mit einem ausgwählten Führungsterm.
        /// </summary>
        /// <param name="PolynomialGenerator">Generatorpolynom.</param>
        /// <param name="LeadTerm">Führungsterm.</param>
        /// <param name="numberOfErrorCorrecturCodeswords">Anzahl der Fehlerkorrekturcodewörter.</param>
        /// <returns></returns>
        private List<PolynomialSequence> MultipleGeneratorPolynomialByLeadTerm(List<PolynomialSequence> PolynomialGenerator, PolynomialSequence LeadTerm,
            byte numberOfErrorCorrecturCodeswords)
        {
            PolynomialSequence loopElement;
            ushort logg_Element;
            List<PolynomialSequence> polynomialGeneratorMultiplicated = new List<PolynomialSequence>();

            //Der Logarithmus des Führungsterms wird zu jedem Exponenten des Generatorpolynoms addiert, über 255 normalisiert
            //und über die Antilogarithmus-Tabelle zurück in einen Koeffizienten gewandelt. Der Grad sinkt dabei je Term um eins.
            for (ushort i = 0; i < numberOfErrorCorrecturCodeswords + 1; i++)
            {
                // The x powers of the generator are not read; the result counts down from the lead
                // term. The generator must therefore list its n + 1 terms from highest to lowest
                // power.
                loopElement.XValue = (ushort)(LeadTerm.XValue - i);
                // LeadTerm.AlphaValue is a coefficient value and is turned into an exponent with
                // logg, whereas the generator terms hold exponents. The sum can exceed 255.
                // Example: 200 + 100 = 300, which is reduced to 45.
                logg_Element = (ushort)(logg[LeadTerm.AlphaValue] + PolynomialGenerator[i].AlphaValue);
                //Reduktion der Potenzzahl auf normalisiertes maximales Niveau                       
                logg_Element = GetNormalizedAlphaValue(logg_Element);
                // The result holds coefficient values, which the caller XORs with the remainder.
                loopElement.AlphaValue = alogg[logg_Element];
                polynomialGeneratorMultiplicated.Add(loopElement);
            }
            return polynomialGeneratorMultiplicated;
        }

        /// <summary>
        /// Berechnet die Fehlerkorrekturcodewörter eines Datenblocks.
        /// </summary>
        /// <param name="dataCodeWordsAsDecimal">Datenworte</param>
        /// <remarks>
        /// Die Datencodewörter bilden das Nachrichtenpolynom. Dieses wird schrittweise durch das Generatorpolynom geteilt,
        /// indem das mit dem jeweiligen Führungsterm multiplizierte Generatorpolynom per XOR mit dem Rest verknüpft wird.
        /// Der verbleibende Rest liefert die Fehlerkorrekturcodewörter.
        /// </remarks>
        private CodewordBlock CalculateErrorCorrecturWords(CodewordBlock dataCodeWordsAsDecimal)
        {
            List<PolynomialSequence> messagePolynomial = new List<PolynomialSequence>();
            List<PolynomialSequence> xorResult = new List<PolynomialSequence>();
            List<PolynomialSequence> multipliedGenerator;
            List<PolynomialSequence> raisedGenerator = new List<PolynomialSequence>();
            List<PolynomialSequence> remainder = new List<PolynomialSequence>();
            PolynomialSequence new_sequence;

            byte ErrorCorrectionCount = Config.GetNumberOfRequiredErrorCorrectionCodewords(qrVersion, errorCorrectionLevel);

            //Aufbau des Nachrichtenpolynoms
            for (ushort i = 0; i < dataCodeWordsAsDecimal.Data.Length; i++)
            {
                new_sequence.AlphaValue = dataCodeWordsAsDecimal.Data[i];
                // This multiplies the message by x^n, using the codeword values as coefficients.
                // Example: with 16 data codewords and n = 10, the exponents run from 25 down to
                // 10.
                new_sequence.XValue = (ushort)(dataCodeWordsAsDecimal.Data.Length - i + ErrorCorrectionCount - 1);
                messagePolynomial.Add(new_sequence);
            }

            // Requires at least one data codeword; an empty block throws here.
            PolynomialSequence leadTerm = messagePolynomial[0];
            //Das Generatorpolynom wird auf den Grad des Nachrichtenpolynoms angehoben
            ushort xExponentDifference = (ushort)(leadTerm.XValue - polynomialGenerator[0].XValue);
            for (ushort i = 0; i < polynomialGenerator.Count; i++)
            {
                new_sequence.AlphaValue = polynomialGenerator[i].AlphaValue;
                new_sequence.XValue = (ushort)(polynomialGenerator[i].XValue + xExponentDifference);
                raisedGenerator.Add(new_sequence);
            }

            int numberOfTerms = 0;

            //Gleichung lösen
            for (ushort i = 0; i < messagePolynomial.Count; i++)
            {
                multipliedGenerator = MultipleGeneratorPolynomialByLeadTerm(raisedGenerator, leadTerm, ErrorCorrectionCount);

                // The first pass seeds the remainder with the message polynomial. numberOfTerms is
                // the longer of the two lists so that the XOR covers every term;
                // GetAlphaPotencyForm supplies 0 past the end of the shorter one.
                if (remainder.Count == 0)
                {
                    remainder = new List<PolynomialSequence>(messagePolynomial);
                    if (remainder.Count > multipliedGenerator.Count)
                    {
                        numberOfTerms = remainder.Count;
                    }
                    else
                    {
                        numberOfTerms = multipliedGenerator.Count;
                    }
                }
                ushort remainderCoefficient;
                ushort generatorCoefficient;
                ushort xOR_Operation;
                //XOR-Operation 
                for (int j = 0; j < numberOfTerms; j++)
                {

                    remainderCoefficient = GetAlphaPotencyForm(remainder, j);

                    generatorCoefficient = GetAlphaPotencyForm(multipliedGenerator, j);
                    xOR_Operation = (ushort)(remainderCoefficient ^ generatorCoefficient);
                    new_sequence.AlphaValue = xOR_Operation;

                    // The x power follows from the position relative to the lead term, not from
                    // the operands.
                    new_sequence.XValue = (ushort)(leadTerm.XValue - j);

                    xorResult.Add(new_sequence);
                }

                //Ein führender Nullterm wird entfernt.
                int removedLeadingTerms = 0;
                // For a nonzero lead coefficient, the lead terms of the remainder and the scaled
                // generator are equal. Their XOR is then 0 and that term is dropped, so the
                // remainder shrinks by one term per division step.
                if (xorResult[0].AlphaValue == 0)
                {
                    xorResult.RemoveAt(0);
                    removedLeadingTerms += 1;
                }
                if (removedLeadingTerms == 0)
                {
                    // A pass that drops no term does not count, so i is stepped back. At i = 0 the
                    // ushort wraps to 65535 in an unchecked context, and the loop increment brings
                    // it back to 0.
                    i -= 1;
                }
                if (numberOfTerms > ErrorCorrectionCount + 1)
                {
                    if (ErrorCorrectionCount >= xorResult.Count)
                    {
                        numberOfTerms = remainder.Count - 1;
                    }
                    else
                    {
                        numberOfTerms = remainder.Count - removedLeadingTerms;
                    }
                }

                leadTerm = xorResult[0];
                remainder = new List<PolynomialSequence>(xorResult);
                multipliedGenerator.Clear();
                xorResult.Clear();
            }

            // The first ErrorCorrectionCount coefficients of the remainder, highest power first,
            // become the error correction codewords.
            CodewordBlock qrCodeBlock = new CodewordBlock(ErrorCorrectionCount);

            for (ushort i = 0; i < qrCodeBlock.Data.Length; i++)
            {
                qrCodeBlock.Data[i] = remainder[i].AlphaValue;
            }
            return qrCodeBlock;
        }

        /// <summary>
        /// Gibt von einem potenzierte Form des Alpha-Wertes zurück.
        /// </summary>
        /// <param name="list"></param>
        /// <param name="positionIndex">Index der Position, an der die Berechnung durchgeführt worden ist.</param>
        /// <returns></returns>
        private ushort GetAlphaPotencyForm(List<PolynomialSequence> list, int positionIndex)
        {
            ushort alphaValue;
            // Positions past the end count as zero coefficients, so lists of different length can
            // be XORed term by term.
            if (positionIndex > list.Count - 1)
            {
                alphaValue = 0;
            }
            else
            {
                alphaValue = list[positionIndex].AlphaValue;
            }
            return alphaValue;
        }

        /// <summary>
        /// Normalisierung des AlphaWertes.
        /// </summary>
        /// <param name="alphaValue">Alphawert</param>
        /// <returns></returns>
        private ushort GetNormalizedAlphaValue(ushort alphaValue)
        {
            //Exponenten über 255 werden modulo 255 reduziert.
            if (alphaValue > 0b_1111_1111)
            {
                // 255 itself is kept, which is the same element as 0 because alogg[255] is 1.
                // Example: 300 % 255 = 45, and 510 % 255 = 0.
                alphaValue = (ushort)(alphaValue % 0b_1111_1111);
            }
            return alphaValue;
        }


        /// <summary>
        /// Gibt die verschachtelten Daten- und Fehlerkorrekturcodewörter samt Restbits als Bitfolge zurück.
        /// </summary>
        /// <returns></returns>
        internal string GetDataWordsAndErrorWordsBits()
        {
            QRMessageEncoderAbstract messageEncoder;
            // Only numeric and byte mode have an encoder; any other mode throws before anything is
            // computed.
            switch (encodingMode)
            {
                case QREncodingMode.Numeric:
                    messageEncoder = new QRMessageNumericEncoder(message, qrVersion, errorCorrectionLevel);
                    break;
                case QREncodingMode.Byte:
                    messageEncoder = new QRMessageByteEncoder(message, qrVersion, errorCorrectionLevel);
                    break;
                default:
                    throw new ArgumentOutOfRangeException(string.Format("Die Klasse unterstützt den übergebenen EncodeMode {0} nicht.", encodingMode));
            }
            finalMessageAsDecimalArray = messageEncoder.GetMessageAsDecimalArray();

            DataGroupInformation[] blockStructureInformation = Config.GetDataGroupInformation(qrVersion, errorCorrectionLevel);
            CodewordBlocks qrCodeBlocks = new CodewordBlocks(true);


            ushort start_position = 0;
            ushort end_position = 0;
            byte maxLength = 0;

            // Splits the data codewords into blocks in order: all blocks of group 0, then all
            // blocks of group 1, each taking the next NumberOfDataCodewordsPerBlock values.
            // Example: 2 blocks of 15 and 2 blocks of 16 cover indexes 0–14, 15–29, 30–45 and
            // 46–61.
            for (byte i = 0; i < 2; i++)//2 Block Structures sind in der aktuell aufgebauten QR-Codes immer zu spezifizieren.
            {
                for (byte j = 0; j < blockStructureInformation[i].NumberOfBlocks; j++)
                {
                    end_position += blockStructureInformation[i].NumberOfDataCodewordsPerBlock;
                    CodewordBlock dataCodewordBlock = new CodewordBlock(end_position - start_position);
                    if (dataCodewordBlock.Data.Length > maxLength)
                    {
                        maxLength = (byte)dataCodewordBlock.Data.Length;
                    }

                    //Datencodewörter des Blocks übernehmen
                    ushort messageIndex;
                    for (messageIndex = start_position; messageIndex < end_position; messageIndex++)
                    {
                        // The target index equals messageIndex - start_position, running from 0 up
                        // to the block length - 1.
                        dataCodewordBlock.Data[dataCodewordBlock.Data.Length - (end_position - messageIndex)] = finalMessageAsDecimalArray[messageIndex];
                        start_position = messageIndex;
                    }
                    // Moves start_position to end_position, the first codeword of the next block.
                    start_position += 1;
                    qrCodeBlocks.DataCodeWords.Add(dataCodewordBlock);

                    // Error correction codewords are computed per data block, so both lists keep
                    // the same block order.
                    qrCodeBlocks.ErrorDataCodeWords.Add(CalculateErrorCorrecturWords(dataCodewordBlock));
                }
            }

            //Daten- und Fehlerkorrekturcodewörter der Blöcke werden verschachtelt zusammengefasst
            List<ushort> interleavedCodewords = new List<ushort>();

            // Interleaving reads column by column: codeword i of every block, then codeword i + 1.
            // Shorter blocks run out first and are skipped in the last column; with blocks of 15
            // and 16, index 15 comes only from the longer blocks.
            for (byte i = 0; i < maxLength; i++)
            {
                for (byte j = 0; j < qrCodeBlocks.DataCodeWords.Count; j++)
                {
                    if (i <= qrCodeBlocks.DataCodeWords[j].Data.Length - 1)
                    {
                        interleavedCodewords.Add(qrCodeBlocks.DataCodeWords[j].Data[i]);
                    }
                }
            }
            // All error correction blocks have the same length, so the length of the first block
            // bounds every column.
            for (byte i = 0; i < qrCodeBlocks.ErrorDataCodeWords[0].Data.Length; i++)
            {
                for (byte j = 0; j < qrCodeBlocks.ErrorDataCodeWords.Count; j++)
                {
                    if (i <= qrCodeBlocks.ErrorDataCodeWords[j].Data.Length - 1)
                    {
                        interleavedCodewords.Add(qrCodeBlocks.ErrorDataCodeWords[j].Data[i]);
                    }
                }
            }

            //Jedes Codewort wird als Bitfolge angehängt.
            StringBuilder interleavedBits = new StringBuilder("");
            for (int i = 0; i < interleavedCodewords.Count; i++)
            {
                // Every codeword becomes exactly 8 bits, most significant bit first, as long as
                // its value is below 256.
                interleavedBits.Append(GetDigitAsBinary(interleavedCodewords[i], QRCodeConfiguration.BITNUMBER_IN_BYTE));
            }

            //Restbits auffüllen
            interleavedBits.Append("".PadLeft(Config.GetNumberOfRequiredRemainderBits(qrVersion), '0'));
            return interleavedBits.ToString();
        }

        /// <summary>
        /// Gibt einen dezimalen Wert als Binärwert zurück
        /// </summary>
        private string GetDigitAsBinary(ushort digit, ushort bitLength)
        {
            // PadLeft only pads and never shortens, so a value of 2^bitLength or more yields a
            // longer string.
            return Convert.ToString(digit, 2).PadLeft(bitLength, '0');
        }



    }

}
