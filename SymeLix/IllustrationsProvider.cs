using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;

namespace TorneNex.SymeLix
{
    /// <summary>
    /// The references of the illustrations, Data\Illustrations\Illustrations.xml.
    /// </summary>
    public class IllustrationsProvider
    {
        #region Singleton

        private static IllustrationsProvider myInstance = null;

        #endregion Singleton

        #region Fields ------------------

        private XElement myData = TitleListProvider.LoadData("Illustrations", "Illustrations.xml");

        #endregion Fields ---------------

        #region Construction and Finalization - Singleton Pattern with late construction ----

        private IllustrationsProvider()
        {
        }

        public static IllustrationsProvider Instance
        {
            get
            {
                if (myInstance == null)
                    myInstance = new IllustrationsProvider();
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
