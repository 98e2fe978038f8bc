using System;
using System.Windows;
using System.Windows.Documents;
using System.Windows.Markup;
using System.Xml.Linq;

namespace TorneNex.SymeLix
{
    /// <summary>
    /// A document of the browser: the FlowDocument built from XAML, with the matches of the find
    /// pattern highlighted and its Hyperlinks reported through DocumentLinkClicked.
    /// </summary>
    public class ValleVanDocument
    {
        #region Constructor ---------------

        /// <summary>
        /// The find pattern is a regular expression; null or empty highlights nothing.
        /// </summary>
        public ValleVanDocument(XElement theXaml, string theFindPattern)
        {
            try
            {
                Content = (FlowDocument)XamlReader.Parse(XamlEngine.HighlightFindPattern(theXaml, theFindPattern).ToString(SaveOptions.DisableFormatting));
                Content.AddHandler(Hyperlink.ClickEvent, new RoutedEventHandler(Hyperlink_Click));
            }
            catch (Exception e)
            {
                throw new GarralioToolException($"Build document with find pattern '{theFindPattern}' failed.", e);
            }
        }

        #endregion Constructor ------------

        #region Properties ---------------

        public string Title { get; set; }

        public FlowDocument Content { get; }

        #endregion Properties ------------

        #region Events ---------------

        public event EventHandler<DocumentLinkClickEventArgs> DocumentLinkClicked;

        #endregion Events ------------

        #region Private Methods ---------------

        private void Hyperlink_Click(object theSender, RoutedEventArgs theEventArguments)
        {
            DocumentLinkClicked?.Invoke(this, new DocumentLinkClickEventArgs(((Hyperlink)theEventArguments.OriginalSource).NavigateUri.OriginalString));
        }

        #endregion Private Methods ------------

    } // Class
} // Namespace
