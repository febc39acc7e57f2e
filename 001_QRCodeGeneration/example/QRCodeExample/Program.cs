using System;

namespace QRCodeExample
{
    /// <summary>
    /// Beispiel: erstellt einen QR-Code, zeigt ihn im Terminal und speichert ihn als SVG- und JPEG-Datei.
    /// Aufruf: mono QRCodeExample.exe "Text" Fehlerkorrekturlevel(L, M, Q, H) Dateiname
    /// </summary>
    class Program
    {
        static int Main(string[] args)
        {
            if (args.Length != 3)
            {
                Console.Error.WriteLine("Aufruf: mono QRCodeExample.exe \"Text\" L|M|Q|H Dateiname");
                return 2;
            }
            try
            {
                QRCode.QRCodeGenerator generator = new QRCode.QRCodeGenerator(args[0], args[1]);
                byte[,] matrix = generator.GetQRCodeMatrix();
                //Zwei Zeichen je Modul, damit das Modul im Terminal quadratisch erscheint
                for (int row = 0; row < matrix.GetLength(0); row++)
                {
                    for (int column = 0; column < matrix.GetLength(1); column++)
                    {
                        Console.Write(matrix[row, column] == 1 ? "██" : "  ");
                    }
                    Console.WriteLine();
                }
                generator.SaveAsSVG(args[2] + ".svg");
                generator.SaveAsJpeg(args[2] + ".jpg");
                Console.WriteLine("Gespeichert: " + args[2] + ".svg, " + args[2] + ".jpg");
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
