using System;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using System.Xml.Linq;

namespace TorneNex.SymeLix
{
    public class NewsCuttingProvider
    {
        #region Singleton

        private static NewsCuttingProvider myInstance = null;

        #endregion Singleton

        #region Constants ---------------

        /// <summary>
        /// Both paths are fixed when the type's static fields initialize, from the application root
        /// at that moment; outside hosting that root is the working directory, so a later change of
        /// it does not move them.
        /// </summary>
        private static readonly string myDataDirectoryPath = $@"{PathProvider.Instance.ApplicationRootDirectoryPath}\Data\NewsCuttings\Text";
        private static readonly string myDataFilePath = $@"{PathProvider.Instance.ApplicationRootDirectoryPath}\Data\NewsCuttings\NewsCuttings.xml";

        #endregion Constants ------------

        #region Fields ------------------

        /// <summary>
        /// Root of the index file, set only by LoadData; its NewsCutting children carry the
        /// Reference, Title and Source attributes read below.
        /// </summary>
        XElement myData = null;

        #endregion Fields ---------------

        #region Construction and Finilization - Singleton Pattern with late construction ----

        /// <summary>
        /// The index is loaded eagerly, so a missing or malformed file fails the first Instance
        /// access with GarralioToolException.
        /// </summary>
        private NewsCuttingProvider()
        {
            LoadData();
        }

        public static NewsCuttingProvider Instance
        {
            get
            {
                // If the constructor throws, myInstance stays null and the next access tries to
                // load the index again.
                if (myInstance == null)
                    myInstance = new NewsCuttingProvider();
                return myInstance;
            }
        }

        #endregion Construction and Finalization ---------------------------

        #region Properties -------------------

        public string NewsCuttingsDirectoryPath
        {
            get { return myDataDirectoryPath; }
        }

        public string NewsCuttingsDataFilePath
        {
            get { return myDataFilePath; }
        }

        public XElement NewsCuttingsTitlesData
        {
            get
            {
                // A new element is built on each read. Every entry must have a Title, since
                // copying a null attribute throws. Reference and Source come back null when absent
                // or unresolved, and XElement ignores null content, so those attributes are left
                // out.
                XElement aNewsCuttings = new XElement("NewsCuttings");

                foreach (XElement aItem in myData.Elements("NewsCutting"))
                {
                    // The XAttribute argument selects the private overload, which resolves the
                    // reference in the text directory: 'a.xhtml' becomes '<text
                    // directory>\a.xhtml' and is kept only if that file exists.
                    aNewsCuttings.Add(new XElement("NewsCutting",
                                                  GetNewsCuttingsReference(aItem.Attribute("Reference")),
                                                  new XAttribute(aItem.Attribute("Title")),
                                                  GetNewsCuttingsSource(aItem.Attribute("Source"))));
                }
                return aNewsCuttings;
            }
        }

        #endregion Properties ----------------

        #region Public Methods ---------------

        /// <summary>
        /// The loaded document is changed in place by AddCopyRight. Any failure, including a
        /// missing XHTML body, is wrapped in GarralioToolException.
        /// </summary>
        public XElement GetDocument(string theDocumentPath)
        {
            try
            {
                XElement aNewsCutting = XElement.Load(theDocumentPath);
                AddCopyRight(aNewsCutting);
                return aNewsCutting;
            }
            catch (Exception e)
            {
                throw new GarralioToolException($"Load and prepare News Cutting XHTML file '{new FileInfo(theDocumentPath)}' failed.", e);
            }
        }

        public string GetNewsCuttingsTitle(string theReference)
        {
            try
            {
                // Exactly one entry must match: none or several make Single throw, and an entry
                // lacking a Reference attribute throws during the comparison; each case is
                // rethrown as GarralioToolException.
                return myData.Elements("NewsCutting").Where(aItem => aItem.Attribute("Reference").Value == theReference).Single().Attribute("Title").Value;
            }
            catch (Exception e)
            {
                throw new GarralioToolException($"Get news cutting title from reference '{new FileInfo(theReference)}' failed.", e);
            }
        }

        #endregion Public Methods ------------

        #region Private Methods --------------

        /// <summary>
        /// Checks the path as given, relative to the working directory when not rooted; an existing
        /// file yields a Reference attribute, anything else the same value under the name
        /// NewsCuttingReference.
        /// </summary>
        public XAttribute GetNewsCuttingsReference(string theDocumentPath)
        {
            if (File.Exists(theDocumentPath))
                return new XAttribute("Reference", theDocumentPath);
            else
                return new XAttribute("NewsCuttingReference", theDocumentPath);
        }

        private void LoadData()
        {
            try
            {
                myData = XElement.Load(myDataFilePath);
            }
            catch (Exception e)
            {
                throw new GarralioToolException($"Load News Cuttings data file '{new FileInfo(myDataFilePath)}' failed.", e);
            }
        }

        private ObservableCollection<string> GetNewsCuttingsTitles(string theType)
        {
            ObservableCollection<string> aNewsCuttingsTitles = new ObservableCollection<string>();

            // Reads Item children of the index, not NewsCutting entries, ordered by their text
            // with the default string comparer.
            foreach (string aTitle in myData.Elements("Item").OrderBy(aTitle => aTitle.Value).Select(aTitle => aTitle.Value))
            {
                aNewsCuttingsTitles.Add(aTitle);
            }
            return aNewsCuttingsTitles;
        }

        private XAttribute GetNewsCuttingsReference(XAttribute theReference)
        {
            if (theReference == null)
                return null;

            string aDocumentFilePath = $@"{myDataDirectoryPath}\{theReference.Value}";

            if (File.Exists(aDocumentFilePath))
                return new XAttribute("Reference", aDocumentFilePath);
            else
                return null;
        }

        private XAttribute GetNewsCuttingsSource(XAttribute theSource)
        {
            if (theSource != null)
                return new XAttribute(theSource);
            else
                return null;
        }

        private XElement AddCopyRight(XElement theNewsCutting)
        {
            // The body must be in the XHTML namespace; a body element in no namespace is not found
            // here, and the notice is added as its last child.
            XElement aBody = theNewsCutting.Element(XhtmlDocumentProvider.XhtmlNamespace + "body");
            aBody.Add(new XElement(XhtmlDocumentProvider.XhtmlNamespace + "div",
                                   new XElement(XhtmlDocumentProvider.BreakParagraph),
                                   new XElement(XhtmlDocumentProvider.XhtmlNamespace + "p",
                                                new XElement(XhtmlDocumentProvider.XhtmlNamespace + "span",
                                                             new XAttribute("style", "color: red;"),
                                                             "Alle Teile der verwendeten Medienberichte sind urheberrechtlich geschützt. Jede Verwertung ist ohne schriftliche Zustimmung des veröffentlichenden Verlages unzulässig. Dies gilt insbesondere für Vervielfältigungen, Übersetzungen, Mikroverfilmungen und die Einspeicherung und Verarbeitung in elektronischen Systemen."))));
            return theNewsCutting;
        }

        #endregion Private Methods -----------

    } // Class
} // Namespace
