/*
 * Loads XHTML files for display, passing each one through an upgrade step, and reads a document's
 * title. Failures are rethrown as GarralioToolException naming the path.
 */
using System;
using System.Linq;
using System.Xml.Linq;

namespace TorneNex.SymeLix
{
    /// <summary>
    /// Loads the XHTML documents that the browser shows.
    /// </summary>
    public class XhtmlDocumentProvider
    {
        #region Constants ---------------

        public static readonly XNamespace XhtmlNamespace = "http://www.w3.org/1999/xhtml";

        /// <summary>
        /// A paragraph holding only a line break.
        /// </summary>
        public static readonly XElement BreakParagraph = new XElement(XhtmlNamespace + "p", new XElement(XhtmlNamespace + "br"));

        #endregion Constants ------------

        #region Public Methods ---------------

        public static XElement LoadDocument(string theDocumentPath)
        {
            try
            {
                return XhtmlSanDocumentProvider.UpgradeDocument(XElement.Load(theDocumentPath));
            }
            catch (Exception e)
            {
                throw new GarralioToolException($"Load XHTML document '{theDocumentPath}' failed.", e);
            }
        }

        public static string GetDocumentTitle(string theDocumentPath)
        {
            try
            {
                // Takes the first title element in the XHTML namespace and trims its text. A
                // document without one throws, and that is reported as a failure.
                return XElement.Load(theDocumentPath).Descendants(XhtmlNamespace + "title").First().Value.Trim();
            }
            catch (Exception e)
            {
                throw new GarralioToolException($"Get title of XHTML document '{theDocumentPath}' failed.", e);
            }
        }

        #endregion Public Methods ------------

    } // Class
} // Namespace
