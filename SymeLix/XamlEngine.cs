using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using System.Xml.Linq;
using System.Xml.Xsl;

namespace TorneNex.SymeLix
{
    /// <summary>
    /// The base of the engines that turn data into FlowDocument XAML; it highlights the matches
    /// of a find pattern in such XAML.
    /// </summary>
    public abstract class XamlEngine
    {
        #region Constants ---------------

        /// <summary>
        /// The XAML elements whose text is shown inline and so may be split around a match.
        /// </summary>
        private static readonly string[] InlineTextParents = { "Paragraph", "Run", "Span", "Bold", "Italic", "Underline", "Hyperlink", "TextBlock" };

        #endregion Constants ------------

        #region Internal Methods ---------------

        /// <summary>
        /// The data transformed by a stylesheet of Data\Xslt, as the XAML element it writes.
        /// </summary>
        internal static XElement GetXamlXElement(XElement theData, string theStylesheetFileName, XsltArgumentList theArguments = null)
        {
            return XElement.Parse(DocumentTransformer.GetXamlStringWriter(theData, theStylesheetFileName, theArguments).ToString());
        }

        /// <summary>
        /// Puts each match into a Run of yellow background. The text of a Run becomes a Span of
        /// Runs, since a Run holds text only.
        /// </summary>
        internal static XElement HighlightFindPattern(XElement theXaml, string theFindPattern)
        {
            if (string.IsNullOrEmpty(theFindPattern))
                return theXaml;

            Regex aFindPattern;
            try
            {
                aFindPattern = new Regex(theFindPattern, RegexOptions.IgnoreCase);
            }
            catch (ArgumentException)
            {
                // A find pattern that does not parse highlights nothing.
                return theXaml;
            }
            foreach (XText aText in theXaml.DescendantNodes().OfType<XText>().Where(aNode => InlineTextParents.Contains(aNode.Parent.Name.LocalName)).ToList())
            {
                XNamespace aXaml = aText.Parent.Name.Namespace;
                List<object> aParts = new List<object>();
                int aPosition = 0;
                foreach (Match aMatch in aFindPattern.Matches(aText.Value).Cast<Match>().Where(aMatch => aMatch.Length > 0))
                {
                    aParts.Add(aText.Value.Substring(aPosition, aMatch.Index - aPosition));
                    aParts.Add(new XElement(aXaml + "Run", new XAttribute("Background", "Yellow"), aMatch.Value));
                    aPosition = aMatch.Index + aMatch.Length;
                }
                if (aPosition == 0)
                    continue;

                aParts.Add(aText.Value.Substring(aPosition));
                if (aText.Parent.Name.LocalName == "Run")
                    aText.Parent.Name = aXaml + "Span";
                aText.ReplaceWith(aParts.ToArray());
            }
            return theXaml;
        }

        #endregion Internal Methods ------------

    } // Class
} // Namespace
