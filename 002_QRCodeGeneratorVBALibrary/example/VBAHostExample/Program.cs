//Stellvertreter für den VBA-Host: Office, VBA und die COM-Registrierung gibt es auf diesem Rechner nicht.
//Das Programm übernimmt nur den Teil des VBA-Makros, das die COM-Klasse aufruft.
using System;
using System.IO;
using QRCodeGeneratorVBALibrary;

namespace VBAHostExample
{
    /// <summary>
    /// Aufruf: mono VBAHostExample.exe "Text" Fehlerkorrekturlevel(L, M, Q, H) Dateiname
    /// </summary>
    class Program
    {
        static int Main(string[] args)
        {
            if (args.Length != 3)
            {
                Console.Error.WriteLine("Aufruf: mono VBAHostExample.exe \"Text\" L|M|Q|H Dateiname");
                return 2;
            }
            try
            {
                //In VBA: Set qr = CreateObject("QRCodeGeneratorVBALibrary"), die Aufrufe laufen über die Schnittstelle.
                IQRCodeGeneratorVBALibrary qr = new QRCodeGeneratorVBALibrary.QRCodeGeneratorVBALibrary();
                qr.CreateQRCodeGenerator(args[0], args[1]);
                qr.SaveAsJpeg(args[2] + ".jpg");
                qr.SaveAsSvg(args[2] + ".svg");
                File.WriteAllBytes(args[2] + "-bytes.jpg", qr.GetQRBytes());
                Console.WriteLine("Gespeichert: " + args[2] + ".jpg, " + args[2] + ".svg, " + args[2] + "-bytes.jpg");
                return 0;
            }
            catch (Exception e)
            {
                Console.Error.WriteLine(e.Message);
                return 1;
            }
        }
    }
}
