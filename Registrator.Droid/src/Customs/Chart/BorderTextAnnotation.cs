using OxyPlot;
using OxyPlot.Annotations;

namespace Registrator.Droid.Customs.Chart
{
    /// <summary>
    /// Text drawn at X,Y in screen coordinates over a translucent box sized to the measured text.
    /// </summary>
    public class BorderTextAnnotation : Annotation
    {
        /// <summary>
        /// Gets or sets the text.
        /// </summary>
        /// <value>
        /// The text.
        /// </value>
        public string Text { get; set; }

        /// <summary>
        /// Gets or sets the X.
        /// </summary>
        /// <value>
        /// The X.
        /// </value>
        public double X { get; set; }

        /// <summary>
        /// Gets or sets the Y.
        /// </summary>
        /// <value>
        /// The Y.
        /// </value>
        public double Y { get; set; }

        /// <summary>
        /// Renders the specified render context.
        /// </summary>
        /// <param name="rc">The RC.</param>
        public override void Render(IRenderContext rc)
        {
            base.Render(rc);
           
            double pointX = X;
            double pointY = Y;

            // The box is exactly as big as the measured text, with no padding.
            OxySize resultText = rc.MeasureText(Text, Font, this.FontSize, this.FontWeight);

            rc.DrawRectangle(new OxyRect(pointX, pointY, resultText.Width, resultText.Height)
                , OxyColor.FromArgb(220, 9, 255, 255)
                , OxyColor.FromArgb(100, 0, 0, 0)
                , 1);

            rc.DrawMultilineText(new ScreenPoint(pointX, pointY), Text, this.TextColor, this.Font, this.FontSize, this.FontWeight, 12);
        }
    }
}
