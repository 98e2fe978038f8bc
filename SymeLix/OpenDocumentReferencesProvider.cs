/*
 * Builds an index of every .xhtml file anywhere under the application root, computed again on each
 * read of OpenDocumentReferencesData. Each file becomes a Document element with a DisplayTitle,
 * its FilePath and, when it has any, an OpenReferences list of links whose target ends in
 * 'xx.xhtml'. A failure in any single file aborts the whole scan: FillDocumentData wraps it in
 * GarralioToolException, and GetOpenDocumentReferencesData wraps that again.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml.Linq;

namespace TorneNex.SymeLix
{
    public class OpenDocumentReferencesProvider
    {
        #region Properties -------------------

        public XElement OpenDocumentReferencesData
        {
            get { return GetOpenDocumentReferencesData(); }
        }

        #endregion Properties ----------------

        #region Private Methods --------------

        private XElement GetOpenDocumentReferencesData()
        {
            try
            {
                XElement anOpenDocumentReferences = new XElement("OpenDocumentReferences");
                // AllDirectories walks every subdirectory below the root, and GetFiles gives no
                // guaranteed order, so the Document elements follow whatever order the file system
                // returns.
                IList<string> aDocumentFilePaths = Directory.GetFiles(PathProvider.Instance.ApplicationRootDirectoryPath,
                                                                       $"*.xhtml",
                                                                       SearchOption.AllDirectories)
                                                             .ToList();
                foreach (string aDocumentFilePath in aDocumentFilePaths)
                {
                    anOpenDocumentReferences.Add(GetDocumentData(aDocumentFilePath));
                }
                return anOpenDocumentReferences;
            }
            catch (Exception e)
            {
                throw new GarralioToolException("Get open document references data failed.", e);
            }
        }

        private XElement GetDocumentData(string theDocumentFilePath)
        {
            XElement aDocumentData = new XElement("Document");
            FillDocumentData(aDocumentData, theDocumentFilePath);
            SetDocumentDataStatus(aDocumentData);
            return aDocumentData;
        }

        private void FillDocumentData(XElement theDocumentData,
                                     string theDocumentFilePath)
        {
            try
            {
                XElement aXhtmlDocument = XElement.Load(theDocumentFilePath);
                // The title is the text of the span inside the document's only h1: no h1 gives an
                // empty string, two or more make Single throw, and an h1 without a span throws
                // when Value is read.
                theDocumentData.Add(new XElement("DisplayTitle",
                                                 aXhtmlDocument.Descendants(XhtmlDocumentProvider.XhtmlNamespace + "h1").Count() > 0 ?
                                                 aXhtmlDocument.Descendants(XhtmlDocumentProvider.XhtmlNamespace + "h1").Single().Element(XhtmlDocumentProvider.XhtmlNamespace + "span").Value :
                                                 ""));
                theDocumentData.Add(new XElement("FilePath", theDocumentFilePath));
                // A document with no matching links yields null here, and adding null to an
                // XElement does nothing, so no OpenReferences element appears.
                theDocumentData.Add(FillDocumentOpenReferences(aXhtmlDocument));
            }
            catch (Exception e)
            {
                throw new GarralioToolException($"Fill document data of document {theDocumentFilePath} failed.", e);
            }
        }

        private void SetDocumentDataStatus(XElement theDocumentData)
        {
        }

        private XElement FillDocumentOpenReferences(XElement theXhtmlDocument)
        {
            // EndsWith compares case-sensitively, so 'intro-xx.xhtml' is kept while 'intro.xhtml'
            // and 'intro-XX.xhtml' are not.
            IList<XElement> aReferences = theXhtmlDocument.Descendants(XhtmlDocumentProvider.XhtmlNamespace + "a")
                                            .Where(aReference => aReference.Attribute("href") != null &&
                                                                 aReference.Attribute("href").Value.EndsWith("xx.xhtml"))
                                            .ToList();

            if (aReferences.Count() == 0)
                return null;

            XElement anOpenReferences = new XElement("OpenReferences");

            foreach (XElement aReference in aReferences)
            {
                // Every kept link must contain a span, whose text becomes the reference text; a
                // link without one throws, and FillDocumentData turns that into a failure for the
                // whole file.
                anOpenReferences.Add(new XElement("Reference",
                                                         new XAttribute("href", aReference.Attribute("href").Value),
                                                         aReference.Element(XhtmlDocumentProvider.XhtmlNamespace + "span").Value));
            }
            return anOpenReferences;
        }

        #endregion Private Methods -----------

    } // Class
} // Namespace
