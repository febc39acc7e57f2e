/*
 * Scores and applies the eight QR data masks on a square grid of modules whose Value is 0 for
 * light and 1 for dark. GetMaskedQRMatrix changes the array it is given in place, XOR-ing every
 * module not flagged as a pattern module with the chosen mask's bit. GetTotalPenaltyscore then
 * adds four independent penalty rules over the whole grid. The caller masks a restored copy for
 * each mask, scores it and keeps the mask with the lowest total. The class has no fields, so no
 * state carries over between calls.
 */
using System;

namespace QRCode
{
    internal class QRCodeMaskGenerator
    {
        /// <summary>
        /// The four rule scores are summed, so their order does not matter. A lower total means
        /// fewer long runs, fewer solid 2x2 blocks, fewer finder-like sequences and a dark share
        /// closer to 50%.
        /// </summary>
        internal int GetTotalPenaltyscore(QRModul[,] maskedMatrix)
        {
            return GetFirstRulePenaltyscore(maskedMatrix) + GetSecondRulePenaltyscore(maskedMatrix) +
                   GetThirdRulePenaltyscore(maskedMatrix) + GetFourthRulePenaltyscore(maskedMatrix);
        }

        /// <summary>
        /// Rule 1 penalises runs of equal modules, scanning every row left to right and then every
        /// column top to bottom. A count starts at 0 on the first module, so that module raises it
        /// to 1, and a change of value restarts it at 1. Points accrue step by step through
        /// GetAdditionallyFirstRulePenaltyscore: a run of 7 scores 3 + 1 + 1 = 5.
        /// </summary>
        private int GetFirstRulePenaltyscore(QRModul[,] maskedQrMatrix)
        {
            int penaltyscore = 0;
            // Sizes and loop indices are bytes, so the grid side must stay below 256.
            byte dimension = (byte)maskedQrMatrix.GetLength(0);
            byte actualModulValue;
            byte modulCount = 0;

            //alle Zeilen werden betrachtet
            for (byte row = 0; row < dimension; row++)
            {
                actualModulValue = maskedQrMatrix[row, 0].Value;
                modulCount = 0;
                for (byte column = 0; column < dimension; column++)
                {
                    if (actualModulValue == maskedQrMatrix[row, column].Value)
                    {
                        modulCount++;
                        penaltyscore += GetAdditionallyFirstRulePenaltyscore(modulCount);
                        continue;
                    }

                    actualModulValue = maskedQrMatrix[row, column].Value;
                    modulCount = 1;
                }
            }

            //alle Spalten werden betrachtet
            for (byte column = 0; column < dimension; column++)
            {
                actualModulValue = maskedQrMatrix[0, column].Value;
                modulCount = 0;
                for (byte row = 0; row < dimension; row++)
                {
                    if (actualModulValue == maskedQrMatrix[row, column].Value)
                    {
                        modulCount++;
                        penaltyscore += GetAdditionallyFirstRulePenaltyscore(modulCount);
                        continue;
                    }

                    actualModulValue = maskedQrMatrix[row, column].Value;
                    modulCount = 1;
                }
            }

            return penaltyscore;
        }

        /// <summary>
        /// Returns the increment for a run that has just reached numberOfSameBits modules: 3 at the
        /// fifth module, 1 for each module after it, 0 before. Summed over a run of n ≥ 5 this
        /// gives n − 2, e.g. 5 gives 3.
        /// </summary>
        private byte GetAdditionallyFirstRulePenaltyscore(byte numberOfSameBits)
        {
            if (numberOfSameBits == 5)
            {
                return 3;
            }

            //da höchstens 1 neuer Strafpunkt hinzukommen kann, 
            //falls die Anzahl der gleichen Bits sich von 5 auf 6 erhöht
            if (numberOfSameBits > 5)
            {
                return 1;
            }

            return 0;
        }

        /// <summary>
        /// Rule 2 slides a 2x2 window over every top-left position up to the second-to-last row and
        /// column, so overlapping blocks each count. A solid 3x3 area holds four windows and scores
        /// 12.
        /// </summary>
        private int GetSecondRulePenaltyscore(QRModul[,] maskedQrMatrix)
        {
            int penaltyscore = 0;
            byte newDimension = (byte)(maskedQrMatrix.GetLength(0) - 1);
            byte sumOfSameModulsInBlock;

            for (byte row = 0; row < newDimension; row++)
            {
                for (byte column = 0; column < newDimension; column++)
                {
                    // Values are 0 or 1, so the sum of the four modules alone tells whether the
                    // block is uniform.
                    sumOfSameModulsInBlock = maskedQrMatrix[row, column].Value;
                    sumOfSameModulsInBlock += maskedQrMatrix[row, column + 1].Value;
                    sumOfSameModulsInBlock += maskedQrMatrix[row + 1, column].Value;
                    sumOfSameModulsInBlock += maskedQrMatrix[row + 1, column + 1].Value;

                    //falls die Summe 0 ist, sind alle Module des Blocks weiß
                    //und falls die Summe 4 ist, sind alle Module schwarz.
                    if (sumOfSameModulsInBlock == 0 || sumOfSameModulsInBlock == 4)
                    {
                        penaltyscore += 3;
                    }
                }
            }

            return penaltyscore;
        }

        /**
         * Die Regel 3 verwendet Bitstrings über Zeilen und Spalten.
         * Für die Berechnung soll hier die QRMatrix mit einem umlaufenden Rand angepasst werden.
         * 
         * In diesem Fall reicht es aus, die Matrix mit 4 Spalten / Zeilen weißem Rand zu umgeben.
         **/
        private int GetThirdRulePenaltyscore(QRModul[,] qrMatrix)
        {
            int penaltyscore = 0;
            byte borderDimensionGrowth = 4;
            byte newQRMatrixDimension = (byte)(qrMatrix.GetLength(0) + 2 * borderDimensionGrowth);
            // New QRModul elements default to Value 0, so the border is light without being filled
            // explicitly. A side of 21 becomes 29.
            QRModul[,] qrMatrixWithEdge = new QRModul[newQRMatrixDimension, newQRMatrixDimension];

            byte dimension = (byte)qrMatrix.GetLength(0);
            for (byte row = 0; row < dimension; row++)
            {
                for (byte column = 0; column < dimension; column++)
                {
                    qrMatrixWithEdge[row + borderDimensionGrowth, column + borderDimensionGrowth] = qrMatrix[row, column];
                }
            }

            // From here dimension holds the number of 11-module windows per line, the padded side
            // minus 10: for 29 that is 19 start positions, the last window ending at index 28.
            dimension = (byte)(qrMatrixWithEdge.GetLength(0) - 10);
            // Only rows of the original symbol are scanned, not border rows, but a window may
            // start or end inside the left or right border. Each match adds 40.
            for (byte row = borderDimensionGrowth; row < qrMatrixWithEdge.GetLength(0) - borderDimensionGrowth; row++)
            {
                for (byte startColumn = 0; startColumn < dimension; startColumn++)
                {
                    if (IsThirdRulePatternInRow(qrMatrixWithEdge, row, startColumn))
                    {
                        penaltyscore += 40;
                    }
                }
            }

            // The same scan runs down each original column, with windows reaching into the top and
            // bottom border.
            for (byte column = borderDimensionGrowth; column < qrMatrixWithEdge.GetLength(0) - borderDimensionGrowth; column++)
            {
                for (byte startRow = 0; startRow < dimension; startRow++)
                {
                    if (IsThirdRulePatternInColumn(qrMatrixWithEdge, startRow, column))
                    {
                        penaltyscore += 40;
                    }
                }
            }

            return penaltyscore;
        }

        private bool IsThirdRulePatternInRow(QRModul[,] qrMatrixWithEdge, byte row, byte column)
        {
            return IsThirdRulePattern(qrMatrixWithEdge, row, column, true);
        }

        private bool IsThirdRulePatternInColumn(QRModul[,] qrMatrixWithEdge, byte row, byte column)
        {
            return IsThirdRulePattern(qrMatrixWithEdge, row, column, false);
        }

        /// <summary>
        /// Tests the 11 modules starting at (row, column), along the row or down the column, for
        /// the sequence 10111010000 or its mirror 00001011101. In both forms offsets 1, 5 and 9 are
        /// light and 4 and 6 are dark. Offsets 0, 2 and 3 must then be all dark with 7, 8 and 10
        /// all light, or the reverse. For 10111010000 the first group sums to 3 and the second to
        /// 0.
        /// </summary>
        private bool IsThirdRulePattern(QRModul[,] qrMatrixWithEdge, byte row, byte column, bool rowWise)
        {
            byte blacks1, whites1, blacks2, whites2;
            bool correctPattern = false;

            if (rowWise)
            {
                whites1 = (byte)(qrMatrixWithEdge[row, (column + 1)].Value + qrMatrixWithEdge[row, (column + 5)].Value + qrMatrixWithEdge[row, (column + 9)].Value);
                blacks1 = (byte)(qrMatrixWithEdge[row, (column + 4)].Value + qrMatrixWithEdge[row, (column + 6)].Value);
                whites2 = (byte)(qrMatrixWithEdge[row, column].Value + qrMatrixWithEdge[row, (column + 2)].Value + qrMatrixWithEdge[row, (column + 3)].Value);
                blacks2 = (byte)(qrMatrixWithEdge[row, (column + 7)].Value + qrMatrixWithEdge[row, (column + 8)].Value + qrMatrixWithEdge[row, (column + 10)].Value);
            }
            else
            {
                whites1 = (byte)(qrMatrixWithEdge[row + 1, column].Value + qrMatrixWithEdge[row + 5, column].Value + qrMatrixWithEdge[row + 9, column].Value);
                blacks1 = (byte)(qrMatrixWithEdge[row + 4, column].Value + qrMatrixWithEdge[row + 6, column].Value);
                whites2 = (byte)(qrMatrixWithEdge[row, column].Value + qrMatrixWithEdge[row + 2, column].Value + qrMatrixWithEdge[row + 3, column].Value);
                blacks2 = (byte)(qrMatrixWithEdge[row + 7, column].Value + qrMatrixWithEdge[row + 8, column].Value + qrMatrixWithEdge[row + 10, column].Value);
            }

            if (whites1 == 0 && blacks1 == 2)
            {
                correctPattern = whites2 == 3 && blacks2 == 0 || whites2 == 0 && blacks2 == 3;
            }

            return correctPattern;
        }

        /// <summary>
        /// Rule 4 scores the share of dark modules by its distance from 50% in whole 5% steps. The
        /// share is truncated to a whole percent and bracketed by the multiples of 5 below and
        /// above it. Each bound becomes a step count from 50, and the smaller count times 10 is the
        /// penalty. For 43%: bounds 40 and 45, steps 2 and 1, penalty 10. For exactly 50%: bounds
        /// 50 and 55, steps 0 and 1, penalty 0.
        /// </summary>
        private int GetFourthRulePenaltyscore(QRModul[,] qrMatrix)
        {
            int penaltyscore;
            byte dimension = (byte)qrMatrix.GetLength(0);
            int numberOfBlackModuls = 0;
            byte percentOfBlackModules;
            int totalNumberModuls = dimension * dimension;
            byte topPercent, bottomPercent, subtrahend;

            //berechne die Anzahl aller schwarzen Module
            for (byte row = 0; row < dimension; row++)
            {
                for (byte column = 0; column < dimension; column++)
                {
                    numberOfBlackModuls += qrMatrix[row, column].Value;
                }
            }

            //berechne den prozentualen Anteil der schwarzen Module am QR-Code
            percentOfBlackModules = (byte)Math.Truncate((Convert.ToDouble(numberOfBlackModuls) / totalNumberModuls) * 100);

            //suche nach benachbarten 5% - Stufen bezüglich des berechneten prozentualen Anteils
            subtrahend = (byte)(percentOfBlackModules % 5);
            bottomPercent = (byte)(percentOfBlackModules - subtrahend);
            topPercent = (byte)(bottomPercent + 5);

            // The subtraction is done in int, so a bound below 50 gives a negative difference that
            // Math.Abs makes positive before the division.
            bottomPercent = (byte)(Math.Abs(bottomPercent - 50) / 5);
            topPercent = (byte)(Math.Abs(topPercent - 50) / 5);

            //die kleinere Abweichung von 50% bestimmt die Strafpunkte
            if (bottomPercent > topPercent)
            {
                penaltyscore = (topPercent) * 10;
            }
            else
            {
                penaltyscore = (bottomPercent) * 10;
            }

            return penaltyscore;
        }

        /// <summary>
        /// Returns the same array it was passed. Pattern modules keep their value but lose their
        /// IsPatternModul flag, so afterwards they look like data. A second masking of the same
        /// array would therefore flip them too, which is why the caller restores from a clone
        /// between masks. Data modules are XOR-ed with the mask bit, so a bit of 1 inverts the
        /// module.
        /// </summary>
        internal QRModul[,] GetMaskedQRMatrix(QRModul[,] maskedQrMatrix, QRMaskPattern maskNumber)
        {
            byte dimension = (byte)maskedQrMatrix.GetLength(0);
            for (byte row = 0; row < dimension; row++)
            {
                for (byte column = 0; column < dimension; column++)
                {
                    if (maskedQrMatrix[row, column].IsPatternModul)
                    {
                        maskedQrMatrix[row, column].IsPatternModul = false;
                        continue;
                    }

                    byte maskedBit = GetMaskedBit(maskNumber, row, column);
                    maskedQrMatrix[row, column].Value = (byte)(maskedBit ^ maskedQrMatrix[row, column].Value);
                }
            }

            return maskedQrMatrix;
        }

        /// <summary>
        /// Returns 1 where the mask's condition holds for the zero-based row and column, 0
        /// elsewhere. Arithmetic is in int, and Mask4 uses integer division: row 3, column 4 gives
        /// 1 + 1 = 2, which is even, so the bit is 1.
        /// </summary>
        private byte GetMaskedBit(QRMaskPattern Mask, byte rowIndex, byte columnIndex)
        {
            byte bit = 0;
            switch (Mask)
            {
                case QRMaskPattern.Mask0:
                    if ((rowIndex + columnIndex) % 2 == 0)
                    {
                        bit = 1;
                    }

                    break;
                case QRMaskPattern.Mask1:
                    if (rowIndex % 2 == 0)
                    {
                        bit = 1;
                    }

                    break;
                case QRMaskPattern.Mask2:
                    if (columnIndex % 3 == 0)
                    {
                        bit = 1;
                    }

                    break;
                case QRMaskPattern.Mask3:
                    if ((rowIndex + columnIndex) % 3 == 0)
                    {
                        bit = 1;
                    }

                    break;
                case QRMaskPattern.Mask4:
                    if ((rowIndex / 2 + columnIndex / 3) % 2 == 0)
                    {
                        bit = 1;
                    }

                    break;
                case QRMaskPattern.Mask5:
                    // A row or column of 0 makes the product 0, so Mask5 sets every module of the
                    // first row and the first column. Mask6 does the same.
                    if ((((rowIndex * columnIndex) % 2) + ((rowIndex * columnIndex) % 3)) == 0)
                    {
                        bit = 1;
                    }

                    break;
                case QRMaskPattern.Mask6:
                    if ((((rowIndex * columnIndex) % 2) + ((rowIndex * columnIndex) % 3)) % 2 == 0)
                    {
                        bit = 1;
                    }

                    break;
                case QRMaskPattern.Mask7:
                    if (((((rowIndex + columnIndex) % 2) + ((rowIndex * columnIndex) % 3)) % 2) == 0)
                    {
                        bit = 1;
                    }

                    break;

                // Reached only by a value cast to QRMaskPattern outside its eight members.
                default: throw new ArgumentOutOfRangeException(string.Format("Die übergebene Maske mit der Nummer {0} ist nicht zulässig. Maskennummer dürfen nur zwischen 0 und 7 liegen", Mask));
            }

            return bit;
        }
    }
}
