/*
 * A WPF shape that fills the exterior rectangle with the interior rectangle cut out. Both
 * rectangles are dependency properties, so setting either one redraws the shape. Both default to
 * an empty rectangle, which draws nothing.
 */
using System.Windows;
using System.Windows.Media;
using System.Windows.Shapes;

namespace FenleBex.Util
{
    /// <summary>
    /// The crop mask: the exterior rectangle less the interior one, so only the area outside the
    /// crop is filled.
    /// </summary>
    public class PuncturedRect : Shape
    {
        public static readonly DependencyProperty RectInteriorProperty = DependencyProperty.Register(
            "RectInterior", typeof(Rect), typeof(PuncturedRect),
            new FrameworkPropertyMetadata(new Rect(0, 0, 0, 0), FrameworkPropertyMetadataOptions.AffectsRender));

        /// <summary>
        /// The exterior also affects measure and arrange because it sets the shape's bounds; a
        /// change to the interior only needs a redraw.
        /// </summary>
        public static readonly DependencyProperty RectExteriorProperty = DependencyProperty.Register(
            "RectExterior", typeof(Rect), typeof(PuncturedRect),
            new FrameworkPropertyMetadata(new Rect(0, 0, 0, 0), FrameworkPropertyMetadataOptions.AffectsRender | FrameworkPropertyMetadataOptions.AffectsMeasure | FrameworkPropertyMetadataOptions.AffectsArrange));

        public Rect RectInterior
        {
            get { return (Rect)GetValue(RectInteriorProperty); }
            set { SetValue(RectInteriorProperty, value); }
        }

        public Rect RectExterior
        {
            get { return (Rect)GetValue(RectExteriorProperty); }
            set { SetValue(RectExteriorProperty, value); }
        }

        protected override Geometry DefiningGeometry
        {
            get
            {
                // Exclude keeps what lies in the first geometry and not in the second. For
                // example, an exterior of 0,0,100,100 and an interior of 25,25,50,50 leave a
                // 100x100 frame with a 50x50 hole.
                return new CombinedGeometry(GeometryCombineMode.Exclude, new RectangleGeometry(RectExterior), new RectangleGeometry(RectInterior));
            }
        }
    }
}
