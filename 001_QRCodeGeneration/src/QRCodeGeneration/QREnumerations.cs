/*
 * Enumerations for error correction level, encoding mode, mask and data-walk direction. Masks are
 * declared in ascending order, which Enum.GetValues keeps when the mask trials iterate them.
 */
namespace QRCode
{
    //Buchstabenbedeutung zur eindeutigen Kennzeichnung der fehlerkorrigierenden Level
    public enum QRErrorCorrectionLevel : byte
    {
        L,
        M,
        Q,
        H
    }

    internal enum QREncodingMode : byte
    {
        Numeric = 0,
        Alphanumeric = 1,
        Byte = 2
    }

    internal enum QRMaskPattern : byte
    {
        Mask0,
        Mask1,
        Mask2,
        Mask3,
        Mask4,
        Mask5,
        Mask6,
        Mask7
    }

    internal enum SearchMovementForModuls : byte
    {
        ButtomUp,
        TopDown
    }
}
