/*
 * Declares the dual COM interface, usable through IDispatch or vtable binding, that exposes the
 * library's QR code operations.
 */
using System.Runtime.InteropServices;

namespace QRCodeGeneratorVBALibrary
{
    [Guid("01A31113-9353-44cc-A1F4-C6F1210E4B30")]
    [InterfaceType(ComInterfaceType.InterfaceIsDual)]
    public interface IQRCodeGeneratorVBALibrary
    {
        /// <summary>
        /// Must run before the other members, because they use the generator this call creates.
        /// </summary>
        void CreateQRCodeGenerator(string message, string errorCorrecturLevel);
        byte[] GetQRBytes();
        void SaveAsJpeg(string path);
        void SaveAsSvg(string path);
    }
}
