using Xamarin.Forms;

namespace Quaveno
{
    /// <summary>
    /// A label cut to MaxLines with an ellipsis; lineSpacing adds space between its lines. The
    /// platform renderer applies both.
    /// </summary>
    public class CustomTruncLabel : Label
    {
        public bool lineSpacing { get; set; }
    }

    /// <summary>
    /// A label whose text is HTML, rendered as such by the platform renderer.
    /// </summary>
    public class HtmlLabel : Label
    {
        public bool doTextClickable { get; set; }
        public bool doTruncate { get; set; }
        public bool doEllipsize { get; set; }
        public bool lineSpacing { get; set; }
    }
}
