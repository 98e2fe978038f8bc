/*
 * Turns an XML string into the XAML of a FlowDocument that shows the XML as indented, coloured
 * text. Dye builds the FlowDocument root and walks the parsed tree with DyeElement, which appends
 * one Paragraph per output line to that root in document order. CreateLine does the indenting,
 * Dyed colours each piece as a Run, and the GetName overloads rebuild prefixed names. Font and
 * colours come from Highlighting, read at each call.
 */
using System.Linq;
using System.Xml.Linq;

namespace Garralio.Xml
{
    /// <summary>
    /// Writes XML as the XAML of a FlowDocument: a paragraph a line, each level indented by
    /// IndentString, names, values, text and comments in the colours of Highlighting.
    /// </summary>
    public class XmlDyer
    {
        #region Constants ---------------

        /// <summary>
        /// XAML presentation namespace, so every element written parses as WPF content.
        /// </summary>
        private static readonly XNamespace myXaml = "http://schemas.microsoft.com/winfx/2006/xaml/presentation";

        #endregion Constants ------------

        #region Properties ---------------

        public XmlWpfDocumentHighlighting Highlighting { get; set; } = new XmlWpfDocumentHighlighting();

        public string IndentString { get; set; } = "  ";

        #endregion Properties ------------

        #region Public Methods ---------------

        /// <summary>
        /// An element that holds text only stays on one line; the 50 cm page keeps long lines unwrapped.
        /// </summary>
        public string Dye(string theXml)
        {
            XElement aDocument = new XElement(myXaml + "FlowDocument",
                                              new XAttribute("FontFamily", Highlighting.FontFamily),
                                              new XAttribute("FontSize", Highlighting.FontSize),
                                              new XAttribute("Background", Highlighting.Background),
                                              new XAttribute("PageWidth", "50cm"));
            // Whitespace is kept, so text-only elements show their text as written.
            DyeElement(XElement.Parse(theXml, LoadOptions.PreserveWhitespace), 0, aDocument);
            // No formatting whitespace is added, since added whitespace would appear between the
            // Runs of a line.
            return aDocument.ToString(SaveOptions.DisableFormatting);
        }

        #endregion Public Methods ------------

        #region Private Methods ---------------

        private void DyeElement(XElement theElement, int theLevel, XElement theDocument)
        {
            XElement aLine = CreateLine(theLevel, Dyed("<", Highlighting.DelimiterColor), Dyed(GetName(theElement), Highlighting.ElementColor));
            foreach (XAttribute anAttribute in theElement.Attributes())
                aLine.Add(Dyed(" " + GetName(anAttribute), Highlighting.AttributeNameColor), Dyed("=\"", Highlighting.DelimiterColor),
                          Dyed(anAttribute.Value, Highlighting.AttributeValueColor), Dyed("\"", Highlighting.DelimiterColor));
            // The line is added before the children are visited, so it stays ahead of their lines
            // even though its tag is completed afterwards.
            theDocument.Add(aLine);

            // An element counts as empty only when it was written self-closing or created with no
            // content. <a></a> is not empty and falls into the text-only case below, giving
            // <a></a> on one line.
            if (theElement.IsEmpty)
            {
                aLine.Add(Dyed("/>", Highlighting.DelimiterColor));
                return;
            }

            aLine.Add(Dyed(">", Highlighting.DelimiterColor));
            // All is true when there are no nodes, so childless elements also end here. For
            // example, <b>x</b> becomes a single line.
            if (theElement.Nodes().All(aNode => aNode is XText))
            {
                aLine.Add(Dyed(theElement.Value, Highlighting.TextColor), GetEndTag(theElement));
                return;
            }

            // Mixed content goes one level deeper. Whitespace-only text is dropped, other text is
            // trimmed, and nodes other than elements, comments and text are not written.
            foreach (XNode aNode in theElement.Nodes())
            {
                if (aNode is XElement aChild)
                    DyeElement(aChild, theLevel + 1, theDocument);
                else if (aNode is XComment aComment)
                    theDocument.Add(CreateLine(theLevel + 1, Dyed($"<!--{aComment.Value}-->", Highlighting.CommentColor)));
                else if (aNode is XText aText && aText.Value.Trim() != "")
                    theDocument.Add(CreateLine(theLevel + 1, Dyed(aText.Value.Trim(), Highlighting.TextColor)));
            }
            theDocument.Add(CreateLine(theLevel, GetEndTag(theElement)));
        }

        private XElement CreateLine(int theLevel, params object[] theContent)
        {
            // Margin 0 keeps lines tight, and xml:space preserve keeps the indent spaces. The
            // indent is IndentString repeated once per level; for example, level 2 with the
            // default gives four spaces.
            return new XElement(myXaml + "Paragraph", new XAttribute("Margin", "0"), new XAttribute(XNamespace.Xml + "space", "preserve"),
                                theLevel > 0 ? new XElement(myXaml + "Run", string.Concat(Enumerable.Repeat(IndentString, theLevel))) : null,
                                theContent);
        }

        private XElement Dyed(string theText, string theColor)
        {
            return new XElement(myXaml + "Run", new XAttribute("Foreground", theColor), theText);
        }

        private XElement[] GetEndTag(XElement theElement)
        {
            return new[] { Dyed("</", Highlighting.DelimiterColor), Dyed(GetName(theElement), Highlighting.ElementColor), Dyed(">", Highlighting.DelimiterColor) };
        }

        private static string GetName(XElement theElement)
        {
            string aPrefix = theElement.GetPrefixOfNamespace(theElement.Name.Namespace);
            // An element in the default namespace or in no namespace shows only its local name.
            return string.IsNullOrEmpty(aPrefix) ? theElement.Name.LocalName : $"{aPrefix}:{theElement.Name.LocalName}";
        }

        private static string GetName(XAttribute theAttribute)
        {
            if (theAttribute.IsNamespaceDeclaration)
                return theAttribute.Name.Namespace == XNamespace.None ? "xmlns" : $"xmlns:{theAttribute.Name.LocalName}";
            if (theAttribute.Name.Namespace == XNamespace.None)
                return theAttribute.Name.LocalName;
            return $"{theAttribute.Parent.GetPrefixOfNamespace(theAttribute.Name.Namespace)}:{theAttribute.Name.LocalName}";
        }

        #endregion Private Methods ------------

    } // Class
} // Namespace
