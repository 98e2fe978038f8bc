/*
 * Reads a bibliography XML file once, through TitleListProvider.LoadData, and hands out the title
 * attributes of its Reference elements. A lazily built shared instance serves the default file,
 * Bibliography\Bibliography.xml. The protected constructor lets a derived class load another file
 * the same way.
 */
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;

namespace TorneNex.SymeLix
{
    /// <summary>
    /// The references of the bibliography, Data\Bibliography\Bibliography.xml; IllustrationsProvider
    /// gives those of the illustrations alike.
    /// </summary>
    public class BibliographyProvider
    {
        #region Singleton

        /// <summary>
        /// Stays null until Instance is first read, which builds the instance.
        /// </summary>
        private static BibliographyProvider myInstance = null;

        #endregion Singleton

        #region Fields ------------------

        private readonly XElement myData;

        #endregion Fields ---------------

        #region Construction and Finalization - Singleton Pattern with late construction ----

        private BibliographyProvider()
            : this("Bibliography", "Bibliography.xml")
        {
        }

        /// <summary>
        /// The path parts go to TitleListProvider.LoadData as they are, and the data is kept for
        /// the life of the instance.
        /// </summary>
        protected BibliographyProvider(params string[] theDataFilePathParts)
        {
            myData = TitleListProvider.LoadData(theDataFilePathParts);
        }

        public static BibliographyProvider Instance
        {
            get
            {
                if (myInstance == null)
                    myInstance = new BibliographyProvider();
                return myInstance;
            }
        }

        #endregion Construction and Finalization ---------------------------

        #region Properties and Methods -------

        public IEnumerable<XAttribute> ReferenceTitles
        {
            // Reads the lowercase attribute "title", so a Reference without it adds a null entry.
            // ToList builds a new list on each read.
            get { return myData.Elements("Reference").Select(aReference => aReference.Attribute("title")).ToList(); }
        }

        #endregion Properties and Methods ----

    } // Class
} // Namespace
