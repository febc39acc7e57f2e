using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Text.RegularExpressions;
using System.Xml;

namespace QRCode
{
    /// <summary>
    /// Erstellt einen QR-Code.
    /// </summary>
    public class QRCodeGenerator
    {
        /// <summary>
        /// Fehlerkorrekturlevel.
        /// </summary>
        private QRErrorCorrectionLevel ErrorCorrectionLevel;

        /// <summary>
        /// Lese- und Schreibmodus
        /// </summary>
        private QREncodingMode EncodingMode;

        /// <summary>
        /// Konfigurationsmodel
        /// </summary>
        private QRCodeConfiguration QRConfig;

        /// <summary>
        /// QRCode-Matrix
        /// </summary>
        private QRCodeMatrix QRCodeMatrix;

        private QRCodeErrorCodeWordsGenerator ErrorCodeWordGenerator;

        /// <summary>
        /// Zu kodierender Text
        /// </summary>
        private string message;

        /// <summary>
        /// QR-Version
        /// </summary>
        private byte qrVersion;

        /// <summary>
        /// Länge des QR-Moduls bei der Darstellung der Visualisierung.
        /// </summary>
        private readonly byte qrModulWidthOnImage = 5;


        /// <summary>
        /// Erstellt einen QR-Code aus dem Text mit dem als Buchstaben (L, M, Q, H) angegebenen Fehlerkorrekturlevel.
        /// </summary>
        public QRCodeGenerator(string message, string errorCorrectionLevel)
        {
            QRErrorCorrectionLevel errorLevel;
            // The letter is compared in upper case, so "l" and "L" are both accepted. Anything
            // other than L, M, Q or H throws.
            switch (errorCorrectionLevel.ToUpper())
            {
                case "L":
                    errorLevel = QRErrorCorrectionLevel.L;
                    break;
                case "M":
                    errorLevel = QRErrorCorrectionLevel.M;
                    break;
                case "Q":
                    errorLevel = QRErrorCorrectionLevel.Q;
                    break;
                case "H":
                    errorLevel = QRErrorCorrectionLevel.H;
                    break;
                default:
                    throw new Exception("Der übergebene Fehlerkorrekturlevel " + errorCorrectionLevel + " wird durch die QRCode-Spezifikation nicht unterstützt");
            }
            StartKonstructor(message, errorLevel);
        }

        /// <summary>
        /// Erstellt einen QR-Code aus dem Text mit dem übergebenen Fehlerkorrekturlevel.
        /// </summary>
        public QRCodeGenerator(string message, QRErrorCorrectionLevel errorCorrectionLevel)
        {
            StartKonstructor(message, errorCorrectionLevel);
        }

        /// <summary>
        /// Methode mit Datenübergabe
        /// </summary>
        /// <param name="message">zu kodierender Text.</param>
        /// <param name="errorCorrectionLevel"></param>
        private void StartKonstructor(string message, QRErrorCorrectionLevel errorCorrectionLevel)
        {
            // Empty text is rejected before the configuration is loaded.
            if (message.Equals(""))
            {
                throw new ArgumentException("Der zu kodierende Text darf nicht leer sein");
            }

            //Nur die Fehlerkorrekturlevel L bis H sind zulässig.
            if (errorCorrectionLevel <= QRErrorCorrectionLevel.H)
            {
                this.ErrorCorrectionLevel = errorCorrectionLevel;
            }
            else
            {
                throw new ArgumentException(string.Format("Der übergebene Fehlerkorrekturlevel {0} ist nicht zulässig.", errorCorrectionLevel));
            }

            QRConfig = QRCodeConfiguration.GetInstance();
            this.message = message;
            // The order matters: the capacity lookup depends on the mode, and both the error
            // correction generator and the matrix need the version.
            this.EncodingMode = GetBestEncodingMode();
            qrVersion = QRConfig.GetQRVersion(this.message, ErrorCorrectionLevel, EncodingMode);

            ErrorCodeWordGenerator = new QRCodeErrorCodeWordsGenerator(qrVersion, ErrorCorrectionLevel, EncodingMode, this.message);
            // The full encoding and the matrix are built here, so configuration and encoding
            // errors surface from the constructor.
            this.QRCodeMatrix = new QRCodeMatrix(qrVersion, ErrorCorrectionLevel, ErrorCodeWordGenerator.GetDataWordsAndErrorWordsBits());
        }

        /// <summary>
        /// Gibt die QR-Matrix zurück.
        /// </summary>
        public byte[,] GetQRCodeMatrix()
        {
            return this.QRCodeMatrix.GetQRCodeMatrix();
        }

        /// <summary>
        /// Gibt den für den Text passenden Encodierungsmodus zurück.
        /// </summary>
        /// <returns></returns>
        private QREncodingMode GetBestEncodingMode()
        {
            // Only the ASCII digits 0 to 9 count as digits here. Any other character, including a
            // space, selects byte mode, and alphanumeric mode is never chosen.
            Regex nonDigitRegex = new Regex("[^0-9]");
            if (!nonDigitRegex.IsMatch(message))//Nur Ziffern enthalten
            {
                return QREncodingMode.Numeric;
            }
            else
            {
                return QREncodingMode.Byte;
            }
        }

        /// <summary>
        /// Speichert den QR-Code als SVG-Bild in eine Datei.
        /// </summary>
        /// <param name="filePath">Dateipfad.</param>
        public void SaveAsSVG(string filePath)
        {
            XmlDocument xmldoc = new XmlDocument();
            XmlNode svgNode = xmldoc.CreateElement("svg");
            XmlProcessingInstruction xmlVersion = xmldoc.CreateProcessingInstruction("xml", "version = '1.0' encoding = 'UTF-8'");
            XmlAttribute xmlns = xmldoc.CreateAttribute("xmlns");
            xmlns.Value = "http://www.w3.org/2000/svg";
            svgNode.Attributes.Append(xmlns);

            // Appended before the root element so that the declaration is written first.
            xmldoc.AppendChild(xmlVersion);
            xmldoc.AppendChild(svgNode);

            // Template holding width, height and empty x, y and fill attributes. Each module gets
            // a deep clone and sets its own x, y and fill.
            XmlNode svgRectNode = GetPreparedSvgRectNode(xmldoc);
            byte[,] qrMatrix = QRCodeMatrix.GetQRCodeMatrix();
            //Bildgröße angeben, sonst wird das SVG-Bild abgeschnitten oder gar nicht dargestellt
            string imageSize = (qrMatrix.GetLength(0) * qrModulWidthOnImage).ToString();
            ((XmlElement)svgNode).SetAttribute("width", imageSize);
            ((XmlElement)svgNode).SetAttribute("height", imageSize);
            // The matrix is treated as square, with GetLength(0) bounding both rows and columns.
            // The byte counters require a side below 256 modules.
            for (byte i = 0; i < qrMatrix.GetLength(0); i++)
            {
                for (byte j = 0; j < qrMatrix.GetLength(0); j++)
                {
                    XmlNode currentNode = svgRectNode.Clone();
                    //Setzt die x- bzw. y-Werte der Darstellung auf Vielfaches der Länge bzw. Breite der einzelnen Module
                    currentNode.Attributes["x"].Value = (j * qrModulWidthOnImage).ToString();
                    currentNode.Attributes["y"].Value = (i * qrModulWidthOnImage).ToString();
                    // Only 0 and 1 are valid module values; any other value throws before the file
                    // is written.
                    switch (qrMatrix[i, j])
                    {
                        case 0:
                            currentNode.Attributes["fill"].Value = "white";
                            break;
                        case 1:
                            currentNode.Attributes["fill"].Value = "black";
                            break;
                        default:
                            throw new ArgumentOutOfRangeException("Die Farbe des QR-Moduls ist nicht unterstützt");
                    }
                    svgNode.AppendChild(currentNode);
                }
            }
            xmldoc.Save(filePath);
        }


        /// <summary>
        /// Gibt ein bereites SVG-Rect-Node-Objekt zurück
        /// </summary>
        /// <param name="svgDocument"></param>
        /// <returns></returns>
        private XmlNode GetPreparedSvgRectNode(XmlDocument svgDocument)
        {
            XmlElement rectNode = svgDocument.CreateElement("rect");
            XmlAttribute x = svgDocument.CreateAttribute("x");
            XmlAttribute y = svgDocument.CreateAttribute("y");
            XmlAttribute width = svgDocument.CreateAttribute("width");
            XmlAttribute hight = svgDocument.CreateAttribute("height");
            XmlAttribute fill = svgDocument.CreateAttribute("fill");
            width.Value = qrModulWidthOnImage.ToString();
            hight.Value = qrModulWidthOnImage.ToString();
            rectNode.Attributes.Append(x);
            rectNode.Attributes.Append(y);
            rectNode.Attributes.Append(width);
            rectNode.Attributes.Append(hight);
            rectNode.Attributes.Append(fill);
            return rectNode;
        }



        /// <summary>
        /// Bereitet das zurückzugebende Bitmap-Objekt vor zur Zurückgabe vor.
        /// </summary>
        /// <returns></returns>
        private Bitmap PrepareBitmapObject()
        {
            byte[,] qrMatrix = this.QRCodeMatrix.GetQRCodeMatrix();
            // The image is square, with a side of the module count times 5 pixels. Example: a
            // 21-module matrix gives 105 by 105 pixels.
            int imageYandX = qrMatrix.GetLength(0) * qrModulWidthOnImage;
            Bitmap bitmap = new Bitmap(imageYandX, imageYandX);
            Graphics graphics = Graphics.FromImage(bitmap);

            SolidBrush brushWhite = new SolidBrush(Color.White);
            SolidBrush brushBlack = new SolidBrush(Color.Black);
            SolidBrush filler;
            for (byte i = 0; i < qrMatrix.GetLength(0); i++)
            {
                for (byte j = 0; j < qrMatrix.GetLength(0); j++)
                {
                    int x = j * qrModulWidthOnImage;
                    int y = i * qrModulWidthOnImage;
                    // Any value other than 0 is drawn black.
                    if (qrMatrix[i, j] == 0)
                    {
                        bitmap.SetPixel(x, y, Color.White);
                        filler = brushWhite;
                    }
                    else
                    {
                        bitmap.SetPixel(x, y, Color.Black);
                        filler = brushBlack;
                    }
                    graphics.FillRectangle(filler, x, y, qrModulWidthOnImage, qrModulWidthOnImage);
                }
            }
            return bitmap;
        }

        /// <summary>
        /// Erstellt ein Bitmap-Objekt und speichert dieses als Datei ab.
        /// </summary>
        /// <param name="filePath">Dateipfad der Datei.</param>
        public void SaveAsJpeg(string filePath)
        {
            this.PrepareBitmapObject().Save(filePath, ImageFormat.Jpeg);
        }

        /// <summary>
        /// Erstellt ein Bitmap-Objekt und gibt dieses als Byte[] zurück
        /// </summary>
        /// <returns>Byte[]</returns>
        public byte[] GetJpegAsByteArray()
        {
            MemoryStream stream = new MemoryStream();
            PrepareBitmapObject().Save(stream, ImageFormat.Jpeg);
            // ToArray copies the whole stream content regardless of the current position.
            return stream.ToArray();
        }

    }//QR_Code_Class
}
