// Stand-in for the WIA (Windows Image Acquisition) COM interop: the types the program uses,
// with no device behind them. ShowAcquireImage always fails as a missing scanner does.
using System.Runtime.InteropServices;

namespace WIA
{
    public enum WiaDeviceType
    {
        UnspecifiedDeviceType
    }

    public enum WiaImageIntent
    {
        GrayscaleIntent
    }

    public enum WiaImageBias
    {
        MaximizeQuality
    }

    public static class FormatID
    {
        public const string wiaFormatJPEG = "{B96B3CAE-0728-11D3-9D7B-0000F81EF32E}";
    }

    public class Vector
    {
        public object BinaryData { get; set; }
    }

    public class ImageFile
    {
        public Vector FileData { get; set; }
    }

    public class CommonDialog
    {
        public ImageFile ShowAcquireImage(WiaDeviceType deviceType, WiaImageIntent intent, WiaImageBias bias, string formatID, bool alwaysSelectDevice, bool useCommonUI, bool cancelError)
        {
            throw new COMException("No hay un escáner disponible.", unchecked((int)0x80210015));
        }
    }
}
