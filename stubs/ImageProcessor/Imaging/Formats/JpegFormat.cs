// Stand-in for the ImageProcessor package: the JPEG output format, which only carries a quality.
namespace ImageProcessor.Imaging.Formats
{
    public interface ISupportedImageFormat
    {
        int Quality { get; set; }
    }

    public class JpegFormat : ISupportedImageFormat
    {
        public int Quality { get; set; } = 90;
    }
}
