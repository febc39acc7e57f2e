/*
 * Builds the module grid of a QR symbol and picks its mask. The QRCodeMatrix constructor sizes the
 * grid from the version and places the function patterns, each marked as a pattern module. It
 * reserves the format modules and walks the data bits into the remaining free modules in a
 * two-column zigzag tracked by QRModulCandidate. Each of the eight masks is then applied, given
 * its format bits, scored by QRCodeMaskGenerator and undone. The lowest-scoring mask is applied
 * for good, and a light quiet zone is added.
 */
using System;

namespace QRCode
{
    /// <summary>
    /// One module of the grid: Value is 0 for light and 1 for dark, and IsPatternModul marks
    /// function modules that the data walk and masking leave alone. Because this is a struct,
    /// writing through qrMatrix[r, c].Value changes the stored element, while a write to a local
    /// copy would not.
    /// </summary>
    internal struct QRModul
    {
        internal byte Value
        {
            get;
            set;
        }

        internal bool IsPatternModul
        {
            get;
            set;
        }

        /// <summary>
        /// A module is free while it is light and not a pattern module. A data bit 0 written into
        /// it leaves it looking free, but the data walk moves on and never revisits it.
        /// </summary>
        internal bool IsFreeDataModul
        {
            get
            {
                if (this.Value == default(byte) && !this.IsPatternModul)
                {
                    return true;
                }

                return false;
            }
        }

        internal QRModul(byte modulValue, bool isAPatternModul)
        {
            this.Value = modulValue;
            this.IsPatternModul = isAPatternModul;
        }
    }

    /// <summary>
    /// The data walk's cursor. It holds the position, whether it sits on the left column of its
    /// two-column pair (ColumnMoved), and whether the pair is walked upward or downward. Being a
    /// struct it travels by value, so each step method returns a changed copy that the caller must
    /// store.
    /// </summary>
    internal struct QRModulCandidate
    {
        internal byte Row
        {
            get;
            set;
        }

        internal byte Column
        {
            get;
            set;
        }

        internal bool ColumnMoved
        {
            get;
            set;
        }

        internal SearchMovementForModuls SearchMovementDirection
        {
            get;
            set;
        }

        internal QRModulCandidate(byte rowPosition, byte columnPosition)
        {
            this.Row = rowPosition;
            this.Column = columnPosition;
            this.ColumnMoved = false;
            //Kandieren werden zunächst ausgehend vom QR-Matrix-Ecke unten rechts bestimmt.
            //Dabei werden die Kandidaten zuerst in eine aufsteigende Richtung gesucht.
            this.SearchMovementDirection = SearchMovementForModuls.ButtomUp;
        }
    }

    internal class QRCodeMatrix
    {
        /// <summary>
        /// Replaced with a new array whenever a mask trial is undone and when the quiet zone is
        /// added. After construction its side is the symbol side plus 8.
        /// </summary>
        private QRModul[,] qrMatrix;
        /// <summary>
        /// Set once from the symbol side before any pattern is placed. It is not updated when the
        /// quiet zone enlarges the grid.
        /// </summary>
        private byte qRMatrixLastModulIndex;
        private readonly byte qrCodeVersion;
        /// <summary>
        /// The 15 positions of each of the two format copies, filled by
        /// CalculateFormatBitPositions. Bit i of the format string goes to element i of both
        /// arrays.
        /// </summary>
        private readonly QRModulCoordinate[] coordinatesFormatInformation1;
        private readonly QRModulCoordinate[] coordinatesFormatInformation2;
        private readonly QRCodeConfiguration QRConfig;

        private const byte FINDERPATTERN_OUTSIDEFRAME_LENGTH = 7;
        private const byte FINDERPATTERN_MIDDLEFRAME_LENGTH = 5;
        private const byte FINDERPATTERN_INSIDEFRAME_LENGTH = 3;
        private const byte FINDERPATTERN_SEPARATOR_SMALLSIDE_LENGTH = 1;
        private const byte VERSIONMODULBLOCK_SMALLSIDE_LENGTH = 3;
        private const byte VERSIONMODULBLOCK_BIGSIDE_LENGTH = 6;
        private const byte ALIGNMENTPATTERN_OUTSIDEFRAME_LENGTH = 5;
        private const byte MODULNUMBER_SMALLEST_QRVERSION = 21;
        private const byte ADDITIONALMODULNUMBER_FOREACHQRVERSION = 4;

        internal QRCodeMatrix(byte qrCodeVersion, QRErrorCorrectionLevel errorCorrectionLevel, string dataAndErrorCodewordsBits)
        {
            this.qrCodeVersion = qrCodeVersion;
            this.QRConfig = QRCodeConfiguration.GetInstance();
            // The side grows by 4 per version from 21: version 1 gives 21, and version 7 gives 21
            // + 6·4 = 45.
            byte dimension = (byte)(MODULNUMBER_SMALLEST_QRVERSION + (this.qrCodeVersion - 1) * ADDITIONALMODULNUMBER_FOREACHQRVERSION);

            qrMatrix = new QRModul[dimension, dimension];
            this.qRMatrixLastModulIndex = (byte)(qrMatrix.GetLength(0) - 1);

            this.coordinatesFormatInformation1 = new QRModulCoordinate[15];
            this.coordinatesFormatInformation2 = new QRModulCoordinate[15];

            // Order matters. Alignment patterns skip centres that are already dark, such as finder
            // modules. Format positions are chosen by skipping dark modules, so the dark module
            // and timing patterns must be in place before them.
            this.InsertFinderPatterns();
            this.InsertFinderPatternSeparators();
            this.InsertVersionData();
            this.InsertDarkModul();
            this.InsertAlignmentPatterns();
            this.InsertTimingPatterns();
            this.CalculateFormatBitPositions();
            // Reserved format modules are light pattern modules, so the data walk passes over
            // them.
            this.InserReservationForFormatPatterns();
            this.InsertDataAndErrorCodeWords(dataAndErrorCodewordsBits);

            QRCodeMaskGenerator maskGenerator = new QRCodeMaskGenerator();
            int minimalTotalPenaltyscore = int.MaxValue;
            int actualTotalPenaltyscore;
            //Maske 0 wird als Basismaske verwendet. Falls die Maske 0 sich für den QR-Code als optimal herausstellen sollte, wird sie der QR-Matrix hinzugefügt
            QRMaskPattern minimalMaskPattern = QRMaskPattern.Mask0;
            QRModul[,] maskedQRMatrix;
            //wird zum Zurücksetzen von QRMatrix benötigt.
            QRModul[,] qrMatrixClone = (QRModul[,])qrMatrix.Clone();

            // Array.Clone copies the struct elements by value, so the saved copy keeps the
            // unmasked values and pattern flags that masking alters. GetMaskedQRMatrix returns
            // qrMatrix itself, so the format bits land in the grid that is then scored. On equal
            // scores the earlier mask wins, because the comparison is strict.
            foreach (QRMaskPattern maskPattern in Enum.GetValues(typeof(QRMaskPattern)))
            {
                maskedQRMatrix = maskGenerator.GetMaskedQRMatrix(qrMatrix, maskPattern);
                InsertFormatData(maskPattern, errorCorrectionLevel);
                actualTotalPenaltyscore = maskGenerator.GetTotalPenaltyscore(maskedQRMatrix);

                if (actualTotalPenaltyscore < minimalTotalPenaltyscore)
                {
                    minimalTotalPenaltyscore = actualTotalPenaltyscore;
                    minimalMaskPattern = maskPattern;
                }

                // Each restore clones the saved copy again, so the saved copy is never shared with
                // qrMatrix and stays unmasked for the next trial.
                qrMatrix = (QRModul[,])qrMatrixClone.Clone();
            }

            // Runs on the restored grid, so the winning mask is applied exactly once.
            qrMatrix = maskGenerator.GetMaskedQRMatrix(qrMatrix, minimalMaskPattern);
            InsertFormatData(minimalMaskPattern, errorCorrectionLevel);
            //Ruhebereich muss weiß gefärbt sein, deswegen muss es erst nach der Maskierung hinzugefügt werden.
            InsertQuietzone();
        }

        /// <summary>
        /// Copies only the module values, quiet zone included, into a new array, so changes to the
        /// result do not reach the grid.
        /// </summary>
        internal byte[,] GetQRCodeMatrix()
        {
            byte dimension = (byte)qrMatrix.GetLength(0);
            byte[,] qrCode = new byte[dimension, dimension];

            for (byte row = 0; row < dimension; row++)
            {
                for (byte column = 0; column < dimension; column++)
                {
                    qrCode[row, column] = qrMatrix[row, column].Value;
                }
            }

            return qrCode;
        }

        /// <summary>
        /// Fills row 6 and column 6 between the separators, dark on even indices. For side 21 the
        /// last index is 20 and timingLength is 6, so count runs from 1 to 5 and indices 8 to 12
        /// are set, with 8, 10 and 12 dark. This runs after the alignment patterns, so it
        /// overwrites any of their modules on row or column 6.
        /// </summary>
        private void InsertTimingPatterns()
        {
            byte timingLength = (byte)(this.qRMatrixLastModulIndex - (FINDERPATTERN_OUTSIDEFRAME_LENGTH * 2));
            QRModul timingModul;

            for (byte count = 1; count < timingLength; count++)
            {
                //7 gibt den Versatz zum Finder-Pattern an
                byte index = (byte)(FINDERPATTERN_OUTSIDEFRAME_LENGTH + count);

                //ist das Modul an gerader Position, so wird es schwarz gefärbt
                if (index % 2 == 0)
                {
                    timingModul = new QRModul(1, true);
                }
                else
                {
                    timingModul = new QRModul(0, true);
                }

                qrMatrix[6, index] = timingModul;
                qrMatrix[index, 6] = timingModul;
            }
        }

        private void InsertDarkModul()
        {
            //QRMatrixDimension - 8 + 1(GridBegin = 0)
            byte rowIndex = (byte)(qRMatrixLastModulIndex - 7);
            // For side 21 this is row 13, column 8, just right of the bottom-left separator row.
            byte columnIndex = 8;
            qrMatrix[rowIndex, columnIndex] = new QRModul(1, true);
        }

        private void InserReservationForFormatPatterns()
        {
            for (int index = 0; index < this.coordinatesFormatInformation1.Length; index++)
            {
                qrMatrix[this.coordinatesFormatInformation1[index].Row, this.coordinatesFormatInformation1[index].Column] = new QRModul(0, true);
                qrMatrix[this.coordinatesFormatInformation2[index].Row, this.coordinatesFormatInformation2[index].Column] = new QRModul(0, true);
            }
        }

        /// <summary>
        /// A centre whose module is already dark is skipped, so no pattern is drawn over a finder
        /// pattern.
        /// </summary>
        private void InsertAlignmentPatterns()
        {
            byte[,] positions = this.GetAlignmentPatternPositions();
            for (byte count = 0; count < positions.GetLength(0); count++)
            {
                byte row = positions[count, 0];
                byte column = positions[count, 1];

                if (qrMatrix[row, column].Value == 0)
                {
                    this.GenerateAlignmentPattern(row, column);
                }
            }
        }

        /// <summary>
        /// Pairs every listed coordinate with every one, itself included, as row and column, so
        /// three coordinates give nine centres. An empty list returns an empty array and no
        /// patterns are drawn.
        /// </summary>
        private byte[,] GetAlignmentPatternPositions()
        {
            byte[] patternPositions = this.QRConfig.GetAlignmentPatternsPositions(this.qrCodeVersion);
            byte numberOfPatterns = (byte)patternPositions.Length;

            if (numberOfPatterns == 0)
            {
                return new byte[0, 0];
            }

            byte[,] positions = new byte[numberOfPatterns * numberOfPatterns, 2];

            for (byte xcount = 0, xyCount = 0; xcount < numberOfPatterns; xcount++)
            {
                for (byte ycount = 0; ycount < numberOfPatterns; ycount++)
                {
                    positions[xyCount, 0] = patternPositions[xcount];
                    positions[xyCount, 1] = patternPositions[ycount];
                    xyCount++;
                }
            }

            return positions;
        }

        /// <summary>
        /// Draws a 5x5 pattern centred on the given module: a 3x3 light block, a dark centre, then
        /// a dark 5x5 ring. The centre must lie at least 2 modules inside every edge.
        /// </summary>
        private void GenerateAlignmentPattern(byte startRow, byte startColumn)
        {
            for (sbyte rowCount = -1; rowCount <= 1; rowCount++)
            {
                for (sbyte columnCount = -1; columnCount <= 1; columnCount++)
                {
                    qrMatrix[startRow + rowCount, startColumn + columnCount] = new QRModul(0, true);
                }
            }

            qrMatrix[startRow, startColumn] = new QRModul(1, true);

            for (byte count = 0; count < ALIGNMENTPATTERN_OUTSIDEFRAME_LENGTH; count++)
            {
                qrMatrix[(startRow - 2), (count + startColumn - 2)] = new QRModul(1, true);
                qrMatrix[startRow + 2, count + startColumn - 2] = new QRModul(1, true);
                qrMatrix[startRow - 2 + count, startColumn - 2] = new QRModul(1, true);
                qrMatrix[startRow - 2 + count, startColumn + 2] = new QRModul(1, true);
            }
        }

        /// <summary>
        /// The constant expression equals 7, so count covers 0 to 7 and each separator line is 8
        /// light modules long. For side 21 the top-left separator is row 7 and column 7 from 0 to
        /// 7. The bottom-left one is row 13 plus column 7 from row 20 up to 13. The top-right one
        /// is row 7 from column 13 to 20 plus column 13 from row 0 to 7.
        /// </summary>
        private void InsertFinderPatternSeparators()
        {
            for (byte count = 0; count <= (FINDERPATTERN_OUTSIDEFRAME_LENGTH + FINDERPATTERN_SEPARATOR_SMALLSIDE_LENGTH - 1); count++)
            {
                qrMatrix[(FINDERPATTERN_OUTSIDEFRAME_LENGTH + FINDERPATTERN_SEPARATOR_SMALLSIDE_LENGTH - 1), count] = new QRModul(0, true);
                qrMatrix[count, (FINDERPATTERN_OUTSIDEFRAME_LENGTH + FINDERPATTERN_SEPARATOR_SMALLSIDE_LENGTH - 1)] = new QRModul(0, true);

                qrMatrix[qRMatrixLastModulIndex - FINDERPATTERN_OUTSIDEFRAME_LENGTH, count] = new QRModul(0, true);
                qrMatrix[qRMatrixLastModulIndex - count, (FINDERPATTERN_OUTSIDEFRAME_LENGTH + FINDERPATTERN_SEPARATOR_SMALLSIDE_LENGTH - 1)] = new QRModul(0, true);

                qrMatrix[(FINDERPATTERN_OUTSIDEFRAME_LENGTH + FINDERPATTERN_SEPARATOR_SMALLSIDE_LENGTH - 1), qRMatrixLastModulIndex - FINDERPATTERN_OUTSIDEFRAME_LENGTH + count] = new QRModul(0, true);
                qrMatrix[count, qRMatrixLastModulIndex - FINDERPATTERN_OUTSIDEFRAME_LENGTH] = new QRModul(0, true);
            }
        }

        /// <summary>
        /// The offset is the side minus 7, e.g. 14 for side 21, so the bottom-left and top-right
        /// patterns cover indices 14 to 20.
        /// </summary>
        private void InsertFinderPatterns()
        {
            this.GenerateFinderPattern(0, 0);
            byte offsetModulNumber = (byte)(qrMatrix.GetLength(0) - FINDERPATTERN_OUTSIDEFRAME_LENGTH);
            this.GenerateFinderPattern(offsetModulNumber, 0);
            this.GenerateFinderPattern(0, offsetModulNumber);
        }

        /// <summary>
        /// Draws a 7x7 dark ring, a 5x5 light ring inside it, and a 3x3 dark core at offsets 2 to 4
        /// from the given corner.
        /// </summary>
        private void GenerateFinderPattern(byte startRow, byte startColumn)
        {
            for (byte count = 0; count < FINDERPATTERN_OUTSIDEFRAME_LENGTH; count++)
            {
                qrMatrix[startRow, (count + startColumn)] = new QRModul(1, true);
                qrMatrix[(startRow + FINDERPATTERN_OUTSIDEFRAME_LENGTH - 1), (count + startColumn)] = new QRModul(1, true);

                qrMatrix[(startRow + count), startColumn] = new QRModul(1, true);
                qrMatrix[(startRow + count), (startColumn + FINDERPATTERN_OUTSIDEFRAME_LENGTH - 1)] = new QRModul(1, true);
            }

            for (byte count = 0; count < FINDERPATTERN_MIDDLEFRAME_LENGTH; count++)
            {
                qrMatrix[startRow + 1, count + startColumn + 1] = new QRModul(0, true);
                qrMatrix[(startRow + FINDERPATTERN_OUTSIDEFRAME_LENGTH - 1 - 1), (count + startColumn + 1)] = new QRModul(0, true);

                qrMatrix[(startRow + count + 1), startColumn + 1] = new QRModul(0, true);
                qrMatrix[(startRow + count + 1), startColumn + FINDERPATTERN_OUTSIDEFRAME_LENGTH - 1 - 1] = new QRModul(0, true);
            }

            for (byte rowCount = 0; rowCount < FINDERPATTERN_INSIDEFRAME_LENGTH; rowCount++)
            {
                for (byte columnCount = 0; columnCount < FINDERPATTERN_INSIDEFRAME_LENGTH; columnCount++)
                {
                    //findet die inside frame in der Mitte des jeweiligen Modulblocks
                    byte row = (byte)(startRow + FINDERPATTERN_INSIDEFRAME_LENGTH + rowCount - 1);
                    byte column = (byte)(startColumn + FINDERPATTERN_INSIDEFRAME_LENGTH + columnCount - 1);
                    qrMatrix[row, column] = new QRModul(1, true);
                }
            }
        }

        //data wird in zick-zack-Formation in die Matrix eingefügt
        private void InsertDataAndErrorCodeWords(string dataAndErrorCodewordsBits)
        {
            // Starts at the bottom-right module. For each bit it first advances past modules that
            // are not free, then writes the bit and steps once more. Each character must be 0 or
            // 1, since byte.Parse rejects other text.
            QRModulCandidate qrModulCandidate = new QRModulCandidate(qRMatrixLastModulIndex, qRMatrixLastModulIndex);

            for (ushort wordIndex = 0; wordIndex < dataAndErrorCodewordsBits.Length; wordIndex++)
            {
                while (!qrMatrix[qrModulCandidate.Row, qrModulCandidate.Column].IsFreeDataModul)
                {
                    qrModulCandidate = GetNextQRModulCandidate(qrModulCandidate);
                }

                qrMatrix[qrModulCandidate.Row, qrModulCandidate.Column].Value = byte.Parse(dataAndErrorCodewordsBits[wordIndex].ToString());
                qrModulCandidate = GetNextQRModulCandidate(qrModulCandidate);
            }
        }

        /// <summary>
        /// Within a pair the cursor alternates: from the right column it steps left, and from the
        /// left column it steps back right and one row up or down. Only on the left column at the
        /// top row going up, or the bottom row going down, does it turn to the next pair.
        /// </summary>
        private QRModulCandidate GetNextQRModulCandidate(QRModulCandidate currentQRModul)
        {
            //die Data-Bits folgen einer Zick-Zack-Formation beginnend mit dem Modul unten rechts und aufsteigend
            if (this.IsMatrixTopReached(currentQRModul) || this.IsMatrixBottomReached(currentQRModul))
            {
                if (currentQRModul.ColumnMoved)
                {
                    currentQRModul = GetModulWithChangedDirection(currentQRModul);
                    return currentQRModul;
                }
            }

            currentQRModul = GetModulWithSameDirection(currentQRModul);
            return currentQRModul;
        }

        /// <summary>
        /// Reverses the vertical direction and moves one column left of the current left column,
        /// which becomes the right column of the next pair. From column 7 it jumps to column 5, so
        /// timing column 6 is never walked: pairs run (8,7), (5,4), (3,2), (1,0).
        /// </summary>
        private QRModulCandidate GetModulWithChangedDirection(QRModulCandidate currentQRModul)
        {
            if (currentQRModul.SearchMovementDirection == SearchMovementForModuls.TopDown)
            {
                currentQRModul.SearchMovementDirection = SearchMovementForModuls.ButtomUp;
            }
            else
            {
                currentQRModul.SearchMovementDirection = SearchMovementForModuls.TopDown;
            }

            currentQRModul.ColumnMoved = false;

            if (currentQRModul.Column == 7)
            {
                currentQRModul.Column = (byte)(currentQRModul.Column - 2);
            }
            else
            {
                currentQRModul.Column = (byte)(currentQRModul.Column - 1);
            }

            return currentQRModul;
        }

        /// <summary>
        /// Trace from the start of side 21, going up: (20,20) → (20,19) → (19,20) → (19,19) →
        /// (18,20).
        /// </summary>
        private QRModulCandidate GetModulWithSameDirection(QRModulCandidate currentQRModul)
        {
            if (!currentQRModul.ColumnMoved)
            {
                currentQRModul.ColumnMoved = true;
                currentQRModul.Column = (byte)(currentQRModul.Column - 1);
            }
            else
            {
                currentQRModul.ColumnMoved = false;
                currentQRModul.Column = (byte)(currentQRModul.Column + 1);
                if (currentQRModul.SearchMovementDirection == SearchMovementForModuls.ButtomUp)
                {
                    currentQRModul.Row = (byte)(currentQRModul.Row - 1);
                }
                else
                {
                    currentQRModul.Row = (byte)(currentQRModul.Row + 1);
                }
            }

            return currentQRModul;
        }

        /// <summary>
        /// Row 0 counts as the top only while moving up, and the last row as the bottom only while
        /// moving down, so the first step after a turn does not turn again.
        /// </summary>
        private bool IsMatrixTopReached(QRModulCandidate currentQRModul)
        {
            return currentQRModul.Row == 0 && currentQRModul.SearchMovementDirection == SearchMovementForModuls.ButtomUp;
        }

        private bool IsMatrixBottomReached(QRModulCandidate currentQRModul)
        {
            return currentQRModul.Row == qrMatrix.GetLength(0) - 1 && currentQRModul.SearchMovementDirection == SearchMovementForModuls.TopDown;
        }

        /// <summary>
        /// New elements default to light, so a side of 21 becomes 29 with the symbol starting at
        /// offset 4.
        /// </summary>
        private void InsertQuietzone()
        {
            byte borderDimensionGrowth = 4;
            QRModul[,] newQRMatrix = new QRModul[qrMatrix.GetLength(0) + 2 * borderDimensionGrowth, qrMatrix.GetLength(0) + 2 * borderDimensionGrowth];
            byte dimension = (byte)qrMatrix.GetLength(0);

            for (byte row = 0; row < dimension; row++)
            {
                for (byte column = 0; column < dimension; column++)
                {
                    newQRMatrix[row + borderDimensionGrowth, column + borderDimensionGrowth] = qrMatrix[row, column];
                }
            }

            qrMatrix = newQRMatrix;
        }

        /// <summary>
        /// Collects positions while skipping any module that is already dark. Copy 1 runs up column
        /// 8 over the last 8 rows, skipping the dark module, then along row 8 over the last 8
        /// columns: 7 + 8 = 15. Copy 2 runs along row 8 from column 0 to 7, skipping the dark
        /// timing module at column 6, then up column 8 from row 8 to 0, skipping the one at row 6:
        /// 7 + 8 = 15.
        /// </summary>
        private void CalculateFormatBitPositions()
        {
            byte numberOfBitsForFormatInformation = 8;

            //bitPositions1
            byte arrayIndex = 0;
            for (byte count = 0; count < numberOfBitsForFormatInformation; count++)
            {
                if (qrMatrix[(qRMatrixLastModulIndex - count), numberOfBitsForFormatInformation].Value == default(byte))
                {
                    coordinatesFormatInformation1[arrayIndex] = new QRModulCoordinate((byte)(qRMatrixLastModulIndex - count), numberOfBitsForFormatInformation);
                    arrayIndex++;
                }
            }

            for (byte count = 0; count < numberOfBitsForFormatInformation; count++)
            {
                byte columnIndex = (byte)(qRMatrixLastModulIndex - numberOfBitsForFormatInformation + count + 1);
                if (qrMatrix[numberOfBitsForFormatInformation, columnIndex].Value == default(byte))
                {
                    coordinatesFormatInformation1[arrayIndex] = new QRModulCoordinate(numberOfBitsForFormatInformation, columnIndex);
                    arrayIndex++;
                }
            }

            //bitPositions2
            arrayIndex = 0;
            for (byte count = 0; count < numberOfBitsForFormatInformation; count++)
            {
                if (qrMatrix[numberOfBitsForFormatInformation, count].Value == default(byte))
                {
                    coordinatesFormatInformation2[arrayIndex] = new QRModulCoordinate(numberOfBitsForFormatInformation, count);
                    arrayIndex++;
                }
            }

            //numberOfBitsForFormatInformation + 1 für den überspringenden Timing-Pattern-Modul
            for (byte count = 0; count < numberOfBitsForFormatInformation + 1; count++)
            {
                byte rowIndex = (byte)(numberOfBitsForFormatInformation - count);
                if (qrMatrix[rowIndex, numberOfBitsForFormatInformation].Value == default(byte))
                {
                    coordinatesFormatInformation2[arrayIndex] = new QRModulCoordinate(rowIndex, numberOfBitsForFormatInformation);
                    arrayIndex++;
                }
            }
        }

        /// <summary>
        /// Called after masking, so the format bits are never masked. Calling it again for another
        /// mask overwrites the same modules.
        /// </summary>
        private void InsertFormatData(QRMaskPattern maskNumber, QRErrorCorrectionLevel errorCorrectionLevel)
        {
            string preCalculatedFormatInformationBits = QRConfig.GetFormatInformationBitString(maskNumber, errorCorrectionLevel);

            for (int index = 0; index < preCalculatedFormatInformationBits.Length; index++)
            {
                byte bit = byte.Parse(preCalculatedFormatInformationBits[index].ToString());
                qrMatrix[coordinatesFormatInformation1[index].Row, coordinatesFormatInformation1[index].Column].Value = bit;
                qrMatrix[coordinatesFormatInformation2[index].Row, coordinatesFormatInformation2[index].Column].Value = bit;
            }
        }

        /// <summary>
        /// Writes nothing when the configuration returns an empty string; otherwise it needs at
        /// least 18 characters. The bottom-left block fills columns 5 down to 0, three bits per
        /// column in rows last−8, last−9 and last−10. The top-right block mirrors it over rows 5
        /// down to 0 in those columns. For side 45 these indices are 36, 35 and 34.
        /// </summary>
        private void InsertVersionData()
        {
            byte bit;
            string bits = QRConfig.GetVersionInformationBitString(this.qrCodeVersion);

            if (bits.Length > 0)
            {
                int modulLastIndex = qrMatrix.GetLength(0) - 1;
                //untere linke Ecke wird bearbeitet

                int bitIndex = 0;
                for (int column = VERSIONMODULBLOCK_BIGSIDE_LENGTH - 1; column >= 0; column--)
                {
                    for (int offsetRow = 0; offsetRow < VERSIONMODULBLOCK_SMALLSIDE_LENGTH; offsetRow++)
                    {
                        bit = byte.Parse(bits[bitIndex].ToString());
                        int row = modulLastIndex - FINDERPATTERN_OUTSIDEFRAME_LENGTH - FINDERPATTERN_SEPARATOR_SMALLSIDE_LENGTH - offsetRow;
                        qrMatrix[row, column] = new QRModul(bit, true);
                        bitIndex++;
                    }
                }

                //obere rechte Ecke wird bearbeitet
                bitIndex = 0;
                for (int row = VERSIONMODULBLOCK_BIGSIDE_LENGTH - 1; row >= 0; row--)
                {
                    for (int offsetColumn = 0; offsetColumn < VERSIONMODULBLOCK_SMALLSIDE_LENGTH; offsetColumn++)
                    {
                        bit = byte.Parse(bits[bitIndex].ToString());
                        int column = modulLastIndex - FINDERPATTERN_OUTSIDEFRAME_LENGTH - FINDERPATTERN_SEPARATOR_SMALLSIDE_LENGTH - offsetColumn;
                        qrMatrix[row, column] = new QRModul(bit, true);
                        bitIndex++;
                    }
                }
            }


        }
    }

    /// <summary>
    /// Row and column have private setters, so a coordinate cannot change after it is created.
    /// </summary>
    internal class QRModulCoordinate
    {
        internal byte Row
        {
            get;
            private set;
        }

        internal byte Column
        {
            get;
            private set;
        }

        internal QRModulCoordinate(byte row, byte column)
        {
            this.Row = row;
            this.Column = column;
        }
    }
}
