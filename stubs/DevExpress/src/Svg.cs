// Stand-in for the DevExpress library, written for this project: DevExpress.Utils.Svg.
using System.Drawing;

namespace DevExpress.Utils.Svg
{
    /// <summary>A vector image; the stand-in keeps a raster rendering of it.</summary>
    public class SvgImage
    {
        public SvgImage() { }
        public SvgImage(Image image) { Image = image; }
        public Image Image { get; set; }
        public static implicit operator SvgImage(Image image) => image == null ? null : new SvgImage(image);
    }
}
