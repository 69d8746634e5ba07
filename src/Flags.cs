/*
 * Returns a flag element for "de", "es" or any other code, which is drawn as the United Kingdom
 * flag. Rect and Line add shapes to a fixed-size Canvas, and the canvas is stretched into a
 * rounded, clipped Grid whose height keeps the design's aspect ratio.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Shapes;

namespace MelviVio
{
    /// <summary>
    /// Country flags for the language picker — vector-drawn on a Canvas, no image
    /// assets. Drawn in a 60x40 viewbox and scaled to the requested width, so the
    /// stroke ratios hold at any size.
    /// </summary>
    internal static class Flags
    {
        /// <summary>
        /// Design-space size; every coordinate below is in these units, and the 3:2 ratio used for
        /// the output height comes from here.
        /// </summary>
        const double W = 60, H = 40;

        public static FrameworkElement Build(string lang, double width = 33)
        {
            var design = new Canvas { Width = W, Height = H, ClipToBounds = true };
            switch (lang)
            {
                case "de":
                    Rect(design, 0, 0, W, H / 3, "#000000");
                    Rect(design, 0, H / 3, W, H / 3, "#DD0000");
                    // The bottom stripe reaches 0.5 units past the canvas edge, where ClipToBounds
                    // trims it, so no uncovered sliver is left at the bottom.
                    Rect(design, 0, 2 * H / 3, W, H - 2 * H / 3 + 0.5, "#FFCE00");
                    break;
                case "es":
                    Rect(design, 0, 0, W, H, "#AA151B");
                    // The middle band spans y=10 to y=30, half the height, painted over the full
                    // red background.
                    Rect(design, 0, H * 0.25, W, H * 0.5, "#F1BF00");
                    break;
                default:                                     // United Kingdom
                    Rect(design, 0, 0, W, H, "#012169");
                    // Later children paint over earlier ones, so the order matters: wide white
                    // diagonals first, then thin red ones on top, then the crosses over both.
                    Line(design, 0, 0, W, H, 8, "#FFFFFF");
                    Line(design, W, 0, 0, H, 8, "#FFFFFF");
                    Line(design, 0, 0, W, H, 2.6, "#C8102E");
                    Line(design, W, 0, 0, H, 2.6, "#C8102E");
                    // The white cross is 13 units wide, centred at x=30 and y=20 (23.5+6.5,
                    // 13.5+6.5). The red cross drawn next is 8 wide with the same centres.
                    Rect(design, 23.5, 0, 13, H, "#FFFFFF");
                    Rect(design, 0, 13.5, W, 13, "#FFFFFF");
                    Rect(design, 26, 0, 8, H, "#C8102E");
                    Rect(design, 0, 16, W, 8, "#C8102E");
                    break;
            }

            // Example: the default width 33 gives a height of 33*40/60 = 22.
            double height = width * H / W;
            return new Grid
            {
                Width = width, Height = height,
                Clip = new RectangleGeometry(new Rect(0, 0, width, height), 3.5, 3.5),
                VerticalAlignment = VerticalAlignment.Center,
                Children =
                {
                    new Viewbox { Stretch = Stretch.Fill, Child = design },
                    // light translucent hairline border
                    new Border
                    {
                        CornerRadius = new CornerRadius(3.5),
                        BorderBrush = new SolidColorBrush(Color.FromArgb(51, 255, 255, 255)),
                        BorderThickness = new Thickness(1),
                    },
                },
            };
        }

        /// <summary>
        /// Each call parses the hex with a new converter, so every shape gets its own brush.
        /// </summary>
        static Brush B(string hex) => (Brush)new BrushConverter().ConvertFromString(hex);

        static void Rect(Canvas c, double x, double y, double w, double h, string fill)
        {
            var r = new Rectangle { Width = w, Height = h, Fill = B(fill) };
            Canvas.SetLeft(r, x);
            Canvas.SetTop(r, y);
            c.Children.Add(r);
        }

        static void Line(Canvas c, double x1, double y1, double x2, double y2, double thickness, string stroke)
        {
            c.Children.Add(new System.Windows.Shapes.Line
            {
                X1 = x1, Y1 = y1, X2 = x2, Y2 = y2,
                StrokeThickness = thickness,
                Stroke = B(stroke),
            });
        }
    }
}
