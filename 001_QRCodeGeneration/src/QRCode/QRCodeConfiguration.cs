using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Xml;
using System.Xml.Schema;

namespace QRCode
{
    /// <summary>
    /// Liest die Konfigurationsklasse für die Erstellung des QR-Codes aus.
    /// </summary>
    /// <remarks>
    /// Singleton Entwurfsmuster
    /// </remarks>
    class QRCodeConfiguration
    {
        /// <summary>
        /// Die Anzahl der Bits welche eine Zahl mit der Zahlenbasis 2 in einem Byte darstellen kann.
        /// </summary>
        public const byte BITNUMBER_IN_BYTE = 8;

        /// <summary>
        /// Ends with a slash, so every query appends an element name directly, as in
        /// "{0}qr-code[...]".
        /// </summary>
        private const string NODE_PATH_QRCODEINFORMATION = "/qr-code-definitions/qr-code-information/";

        /// <summary>
        /// XML-Dokument der Konfigurationsdatei.
        /// </summary>
        private readonly XmlDocument XMLQRConfig;

        /// <summary>
        /// Singeltonobjekt
        /// </summary>
        private static QRCodeConfiguration SingeltonInstance;

        /// <summary>
        /// Gibt das einzigartige Singeltonobjekt zurück.
        /// </summary>
        /// <returns> das einzigartige Singeltonobjekt</returns>
        internal static QRCodeConfiguration GetInstance()
        {
            // The instance is created on the first call only. If the constructor throws,
            // SingeltonInstance stays null and the next call tries to load the file again.
            if (SingeltonInstance == null)
            {
                SingeltonInstance = new QRCodeConfiguration();

            }
            return SingeltonInstance;
        }

        /// <summary>
        /// Standardkonstrujtor
        /// </summary>
        /// <exception cref="FileLoadException">Die Core-Datei konnte nicht geladen werden.</exception>
        /// <exception cref="Exception">Die Validierung der XML-Config-Datei ist fehlgeschlagen</exception>
        private QRCodeConfiguration()
        {
            //Umgebungspfad der configdatei
            string config_Dir = Path.GetFullPath(Path.Combine(Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location), "Packages/Configuration/Files"));
            // Both the XML file and its schema are expected in Packages/Configuration/Files below
            // the directory of the executing assembly.
            string config_Datei_Path = Path.GetFullPath(Path.Combine(config_Dir, "qrcode_config.xml"));
            string config_Datei_Schma_Path = Path.GetFullPath(Path.Combine(config_Dir, "qrcode_config.xsd"));

            //Prüft den vollqualifizierten Dateinamen einer vollständigen Dateipfades genau darauf, 
            //ob der Computer auf die Datei zugreifen und diese öffnen kann. 
            if (!File.Exists(config_Datei_Path))
            {
                // Only the XML file is checked here. A missing schema file fails inside the try
                // block below and is reported with the same load message.
                throw new FileLoadException("Die Konfigurationsdatei " + config_Datei_Path + " wurde nicht gefunden.");
            }
            try
            {
                XMLQRConfig = new XmlDocument();
                XMLQRConfig.Load(config_Datei_Path);
                //Deklaration des zu ladenden XML Schemas
                XmlSchemaSet coreSchemaSet = new XmlSchemaSet();
                // The empty target namespace matches elements that have no namespace.
                coreSchemaSet.Add("", config_Datei_Schma_Path);
                XMLQRConfig.Schemas.Add(coreSchemaSet);
                //Überprüfung der angegebbenen Attribute auf Vollständigkeit und Korrektheit gegenüber dem gegebenden XML-Schema.
                XMLQRConfig.Validate(ValidationEventHandler);
            }
            catch
            {
                // Every failure above reaches the caller as this FileLoadException, including the
                // exception thrown by ValidationEventHandler. The original message and exception
                // are not kept.
                throw new FileLoadException("Die Konfigurationsdatei " + config_Datei_Path + " konnte nicht geladen werden.");
            }
        }

        /// <summary>
        /// Event-Handler, der Benutzer bezüglich Validierungsfehlern im Zusammenhang mit der XML-Schemaprüfung benachrichtigt.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="args"></param>
        private static void ValidationEventHandler(object sender, ValidationEventArgs args)
        {

            // Warnings abort as well as errors, so the config must validate without any warning.
            if (args.Severity == XmlSeverityType.Warning || args.Severity == XmlSeverityType.Error)
            {
                throw new Exception("Die Validierung der XML-Config-Datei ist fehlgeschlagen: " + args.Message);
            }
        }

        /// <summary>
        /// Gibt die QR-Code-Version(1-40) zurück, welche der übergebene Nachrichtentext abhängig vom  EncodingMode und vom Error-Correction-Level minimal haben kann.
        /// Diese Version wird für die Erstellung des QR-Codes benötigt.
        /// </summary>
        /// <param name="message">Nachrichtentext, für den eine QR-Code-Version ermittelt werden soll.</param>
        /// <param name="errorCorrectionLevel">Fehlerkorrekturlevel</param>
        /// <param name="encodingMode">Encodierungsmodus</param>
        /// <returns>QR-Code-Version</returns>
        /// <exception cref="NullReferenceException">Es konnten keine Werte in der XML-Config-Datei für die gewünschte Nachricht ermittelt werden</exception>
        internal byte GetQRVersion(string message, QRErrorCorrectionLevel errorCorrectionLevel, QREncodingMode encodingMode)
        {
            // Selects the version attribute of every qr-code whose capacity for this level and
            // mode is at least the message length. The level is written in upper case and the mode
            // in lower case to match the attribute spelling in the config. Example: 17 characters
            // at level M in numeric mode match every version whose numeric capacity under M is 17
            // or more.
            string xPath = string.Format("{0}qr-code[encoding/error-correction[@level=\"{1}\"]/capacities/capacity[@mode=\"{2}\" and text()>={3}]]/@version",
                NODE_PATH_QRCODEINFORMATION, errorCorrectionLevel.ToString().ToUpper(), encodingMode.ToString().ToLower(), message.Length);
            XmlNodeList node = XMLQRConfig.SelectNodes(xPath);

            // No match means either that the config has no entry for this level and mode, or that
            // the text is longer than every listed capacity.
            if (node.Count == 0)
            {
                throw new NullReferenceException("Zu dem gewählten Modus " + encodingMode.ToString().ToLower() + " und zu dem gewählen Fehlerkorrekturlevel "
                    + errorCorrectionLevel.ToString().ToUpper() + " wurden keine Einstellungen in der XML-Konfigdatei gefunden");
            }

            // Byte.MaxValue is the start value for the minimum search; any parsed version below it
            // replaces it.
            byte qrVersion = Byte.MaxValue;

            //Sucht unter allen gefundenen Versionen die kleinstmögliche Codeversion
            foreach (XmlNode item in node)
            {
                // The attribute text must parse as a byte; otherwise Byte.Parse throws
                // FormatException or OverflowException.
                byte qrVersionCompare = Byte.Parse(item.Value);
                if (qrVersion > qrVersionCompare)
                {
                    qrVersion = qrVersionCompare;
                    // Version 1 is the lowest possible value, so no later node can be smaller.
                    if (qrVersion == 1)
                    {
                        break;//Suche nach geeignetem Wert beenden, da kleinste Ganzzahl erreicht wurde.
                    }
                }
            }
            if (qrVersion == Byte.MaxValue)
            {
                throw new NullReferenceException(string.Format("Zu dem gewählten Modus {0} und zu dem gewählen Fehlerkorrekturlevel {1} "
                    + "und zur übergebenen Anzahl von {2} ist die Erstellung eines QR-Codes nicht möglich"
                    , encodingMode.ToString().ToLower(), errorCorrectionLevel.ToString().ToUpper(), message.Length));
            }
            return qrVersion;
        }

        /// <summary>
        /// Gibt die Offsetwerte zurück, die an den Spalten und Zeilen von der Ausrichtungsmustern auf der QR-Matrix aufgetragen wurden.
        /// </summary>
        /// <param name="qrVersion">QR-Version</param>
        /// <returns>Array der Offsetwerte der Ausrichtungsmuster.</returns>
        /// <exception cref="ArgumentException"></exception>
        internal byte[] GetAlignmentPatternsPositions(byte qrVersion)
        {
            // Exactly one entry per version is required; zero matches and several matches both
            // throw.
            string xPath = string.Format("{0}qr-code[@version='{1}']", NODE_PATH_QRCODEINFORMATION, qrVersion);
            XmlNodeList node = XMLQRConfig.SelectNodes(xPath);
            switch (node.Count)
            {
                case 0:
                    throw new ArgumentException(string.Format("Die QR-Codeversion mit der übergebenen Versionsnummer({0}) wurde in der XML-Configdatei nicht gefunden", qrVersion));
                case 1:
                    break;
                default:
                    throw new ArgumentException(string.Format("Es wurden mehrere QR-Codeversionen mit der übergebenen Versionsnummer({0}) in der XML-Configdatei gefunden", qrVersion));
            }


            // The element name must match the config spelling exactly. The child count is cast to
            // byte, and the children are read in document order, so the offsets come back in the
            // order they are listed.
            byte qrAlignmentPatternOffsetCount = (byte)node[0].SelectSingleNode("alligment-pattern-positionen").ChildNodes.Count;
            byte[] qrAlignmentPatternOffsets = new byte[qrAlignmentPatternOffsetCount];
            for (byte i = 0; i < qrAlignmentPatternOffsetCount; i++)
            {
                qrAlignmentPatternOffsets[i] = byte.Parse(node[0].SelectSingleNode("alligment-pattern-positionen").ChildNodes[i].InnerText);
            }
            return qrAlignmentPatternOffsets;
        }

        /// <summary>
        /// Gibt den Modus Indikator abhängig vom Encodierungsmodus in Abhängigkeit von der Konfiguration als Bitfolge zurück.
        /// </summary>
        /// <param name="encodingMode">Encodierungsmodus</param>
        /// <returns>Moduisindikator</returns>
        internal string GetEncodingModeIndicator(QREncodingMode encodingMode)
        {
            // If the config has no indicator for this mode, SelectSingleNode returns null and the
            // InnerText access throws NullReferenceException. The text is returned unchanged as a
            // bit string.
            return XMLQRConfig.SelectSingleNode("/qr-code-definitions/encoding-mode-informations/mode-indicator[@name='" + encodingMode.ToString().ToLower() + "']").InnerText;
        }

        /// <summary>
        /// Gibt die Anzahl der Fehlerkorrekturcodewörter je Block zurück.
        /// </summary>
        /// <param name="qrVersion">QR-Version</param>
        /// <param name="errorCorrectionLevel">Fehlerkorrekturlevel</param>
        /// <returns>Anzahl der Fehlerkorrekturcodewörter</returns>
        internal byte GetNumberOfRequiredErrorCorrectionCodewords(byte qrVersion, QRErrorCorrectionLevel errorCorrectionLevel)
        {
            // There is one value per version and level, so all blocks of both groups use the same
            // number of error correction codewords.
            string nodePath = string.Format("{0}qr-code[@version='{1}']/encoding/error-correction[@level='{2}']/structure/@number-of-error-correction-codewords-per-block",
                      NODE_PATH_QRCODEINFORMATION, qrVersion, errorCorrectionLevel.ToString().ToUpper());
            return Byte.Parse(XMLQRConfig.SelectSingleNode(nodePath).InnerText);
        }
        /// <summary>
        /// Gibt den Formatinformationsbitstring als Bitfolge zurück.
        /// </summary>
        /// <param name="maskNumber">Nummer des gewählten QR-Mask-Patterns</param>
        /// <param name="errorCorrectionLevel">Fehlerkorrekturlevel</param>
        /// <returns>Bitfolge des Formatinformationsbitstring</returns>
        internal string GetFormatInformationBitString(QRMaskPattern maskNumber, QRErrorCorrectionLevel errorCorrectionLevel)
        {
            // The mask number is matched through its byte value and the level through its
            // upper-case name. The stored bit string is returned without conversion.
            return XMLQRConfig.SelectSingleNode("/qr-code-definitions/format-informations/mask-pattern[@number='" + ((byte)maskNumber).ToString() + "']" +
                    "/format-information-string[@error-correction-level='" + errorCorrectionLevel.ToString().ToUpper() + "']").InnerText;
        }

        /// <summary>
        /// Gibt den Versionsinformationsbitstring als Bitfolge zurück.
        /// </summary>
        /// <param name="qrVersion">QR-Version</param>
        /// <returns>Bitfolge des Versionsinformationsbitstrings</returns>
        internal string GetVersionInformationBitString(byte qrVersion)
        {
            string nodePath = string.Format("{0}qr-code[@version='{1}']/version-information-string", NODE_PATH_QRCODEINFORMATION, qrVersion);
            return XMLQRConfig.SelectSingleNode(nodePath).InnerText;
        }

        /// <summary>
        /// Gibt die Anzahl der übrigen Bits zwischen Datenwörtern und Fehlerkorrekturwörtern zurück.
        /// </summary>
        /// <param name="qrVersion">QR-Version</param>
        /// <returns>Anzahl der Bits.</returns>
        internal byte GetNumberOfRequiredRemainderBits(byte qrVersion)
        {
            // The count is read per version only and does not depend on the error correction
            // level.
            string nodePath = string.Format("{0}qr-code[@version='{1}']/encoding/@number-of-remainder-bits",
                      NODE_PATH_QRCODEINFORMATION, qrVersion);
            return Byte.Parse(XMLQRConfig.SelectSingleNode(nodePath).InnerText);
        }

        /// <summary>
        /// Gibt die Anzahl von Bits für Charakterzählungsindikator abhängig von QR-Version und Zeichenkodierungsmodus zurück.
        /// </summary>
        /// <param name="qrVersion">QR-Version</param>
        /// <param name="encodingMode">Zeichencodierungsmodus</param>
        /// <returns>Anzahl von Bits</returns>
        internal byte GetNumberOfBitsForCharacterCountIndicator(byte qrVersion, QREncodingMode encodingMode)
        {
            // The indicator width depends on both the version and the mode, so both take part in
            // the query.
            string nodePath = string.Format("{0}qr-code[@version='{1}']/character-count-indicator/number-of-bits[@mode='{2}']",
                       NODE_PATH_QRCODEINFORMATION, qrVersion, encodingMode.ToString().ToLower());

            return Byte.Parse(XMLQRConfig.SelectSingleNode(nodePath).InnerText);
        }


        /// <summary>
        /// Gibt die Blockstruktur in Abhängigkeit vom Fehlerkorrekturlevel zurück.
        /// </summary>
        /// <param name="qrVersion">QR-Version</param>
        /// <param name="errorCorrectionLevel">Fehlerkorrekturlevel</param>
        /// <returns>Blockstruktur</returns>
        internal DataGroupInformation[] GetDataGroupInformation(byte qrVersion, QRErrorCorrectionLevel errorCorrectionLevel)
        {
            // Index 0 and index 1 receive the two group entries in document order.
            DataGroupInformation[] blockStructure = new DataGroupInformation[2];//Immer genau 2 mögliche Blöcke
            string nodePath = string.Format("{0}qr-code[@version='{1}']/encoding/error-correction[@level='{2}']/structure/group",
                NODE_PATH_QRCODEINFORMATION, qrVersion, errorCorrectionLevel.ToString().ToUpper());

            XmlNodeList node = XMLQRConfig.SelectNodes(nodePath);
            // Exactly two group entries must exist for every version and level. Any other count
            // throws ArgumentNullException, with the found count in its message.
            if (node.Count != 2)
            {
                throw new ArgumentNullException(string.Format("Es müssen genau {0} Datensätze mit den GroupDataDescriptions vorhanden sein, aktuell sind es {1} in der XML-Configdatei gefunden", 2, node.Count));
            }
            for (byte i = 0; i < 2; i++)
            {
                blockStructure[i].NumberOfBlocks = Byte.Parse(node[i].SelectSingleNode("number-of-blocks").InnerText);
                blockStructure[i].NumberOfDataCodewordsPerBlock = Byte.Parse(node[i].SelectSingleNode("number-of-data-codewords-per-block").InnerText);
            }
            return blockStructure;
        }
        /// <summary>
        /// Berechnet die Anzahl der benötigten Bits für die QR-Version und des Error-Correction-Level.
        /// </summary>
        /// <param name="qrVersion"></param>
        /// <param name="errorCorrectionLevel"></param>
        /// <returns></returns>
        internal int GetNumberOfRequiredBits(byte qrVersion, QRErrorCorrectionLevel errorCorrectionLevel)
        {
            DataGroupInformation[] blockStructureInformation = GetDataGroupInformation(qrVersion, errorCorrectionLevel);
            // This is the sum of data codewords over both groups times 8, without the error
            // correction codewords. Example: 2 blocks of 15 and 2 blocks of 16 codewords give (30
            // + 32) * 8 = 496 bits. The byte operands are promoted to int, so the products do not
            // overflow.
            return (blockStructureInformation[0].NumberOfBlocks * blockStructureInformation[0].NumberOfDataCodewordsPerBlock +
                blockStructureInformation[1].NumberOfBlocks * blockStructureInformation[1].NumberOfDataCodewordsPerBlock) * QRCodeConfiguration.BITNUMBER_IN_BYTE;
        }
    }
    //Ende der Klasse QRCodeConfiguration
}
