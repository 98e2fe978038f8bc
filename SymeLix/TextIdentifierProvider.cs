using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;

namespace TorneNex.SymeLix
{
    /// <summary>
    /// The register of the documents text identifiers, Data\InformationManager\TextIdentifiers.xml.
    /// </summary>
    public class TextIdentifierProvider
    {
        #region Singleton

        private static TextIdentifierProvider myInstance = null;

        #endregion Singleton

        #region Fields ------------------

        private XElement myData = TitleListProvider.LoadData("InformationManager", "TextIdentifiers.xml");

        #endregion Fields ---------------

        #region Construction and Finalization - Singleton Pattern with late construction ----

        private TextIdentifierProvider()
        {
        }

        public static TextIdentifierProvider Instance
        {
            get
            {
                if (myInstance == null)
                    myInstance = new TextIdentifierProvider();
                return myInstance;
            }
        }

        #endregion Construction and Finalization ---------------------------

        #region Properties and Methods -------

        /// <summary>
        /// The register: DocumentLevel, Key, UniformDocumentIdentifier, Title, DisplayTitle and
        /// UniformArtefactIdentifier of each document.
        /// </summary>
        public IEnumerable<XElement> Identifiers
        {
            get { return myData.Elements("TextIdentifier").ToList(); }
        }

        /// <summary>
        /// The identifier registered for a chapter, section or topic key; empty when none is.
        /// </summary>
        public string GetUniformArtefactIdentifier(string theDocumentLevel, string theKey)
        {
            XElement anIdentifier = myData.Elements("TextIdentifier").FirstOrDefault(anItem => anItem.Attribute("DocumentLevel").Value == theDocumentLevel
                                                                                                && anItem.Attribute("Key").Value == theKey);
            return anIdentifier == null ? "" : anIdentifier.Attribute("UniformArtefactIdentifier").Value;
        }

        #endregion Properties and Methods ----

    } // Class
} // Namespace
