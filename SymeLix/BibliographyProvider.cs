using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;

namespace TorneNex.SymeLix
{
    /// <summary>
    /// The references of the bibliography, Data\Bibliography\Bibliography.xml.
    /// </summary>
    public class BibliographyProvider
    {
        #region Singleton

        private static BibliographyProvider myInstance = null;

        #endregion Singleton

        #region Fields ------------------

        private XElement myData = TitleListProvider.LoadData("Bibliography", "Bibliography.xml");

        #endregion Fields ---------------

        #region Construction and Finalization - Singleton Pattern with late construction ----

        private BibliographyProvider()
        {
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
            get { return myData.Elements("Reference").Select(aReference => aReference.Attribute("title")).ToList(); }
        }

        #endregion Properties and Methods ----

    } // Class
} // Namespace
