namespace Garralio.Xml
{
    /// <summary>
    /// The font and colours in which XmlDyer writes XML as a WPF FlowDocument.
    /// </summary>
    public class XmlWpfDocumentHighlighting
    {
        public string FontFamily { get; } = "Courier New";

        public string FontSize { get; } = "12";

        public string Background { get; } = "White";

        public string DelimiterColor { get; } = "Blue";

        public string ElementColor { get; } = "Brown";

        public string AttributeNameColor { get; } = "Red";

        public string AttributeValueColor { get; } = "Blue";

        public string TextColor { get; } = "Black";

        public string CommentColor { get; } = "Green";

    } // Class
} // Namespace
