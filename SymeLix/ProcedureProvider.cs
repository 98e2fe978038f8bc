/*
 * Loads Procedures.xml from the Procedures data folder when its single instance is first
 * requested, and serves the top-level Procedure elements of that file.
 */
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;

namespace TorneNex.SymeLix
{
    /// <summary>
    /// The procedure documents of Data\Procedures\Procedures.xml: Category, SortId, DisplayTitle, File (below Data\Procedures\Text), State and illustration status.
    /// </summary>
    public class ProcedureProvider
    {
        #region Singleton

        private static ProcedureProvider myInstance = null;

        #endregion Singleton

        #region Fields ------------------

        /// <summary>
        /// Read once, on the first Instance access; no member replaces it afterwards, so later
        /// changes to the file are not seen by this instance.
        /// </summary>
        private XElement myData = TitleListProvider.LoadData("Procedures", "Procedures.xml");

        #endregion Fields ---------------

        #region Construction and Finalization - Singleton Pattern with late construction ----

        private ProcedureProvider()
        {
        }

        public static ProcedureProvider Instance
        {
            get
            {
                if (myInstance == null)
                    myInstance = new ProcedureProvider();
                return myInstance;
            }
        }

        #endregion Construction and Finalization ---------------------------

        #region Properties and Methods -------

        public IEnumerable<XElement> DocumentProcedures
        {
            // Only direct Procedure children count. ToList builds a new list per call, but the
            // elements in it are the loaded ones, so changing them changes the provider's data.
            get { return myData.Elements("Procedure").ToList(); }
        }

        #endregion Properties and Methods ----

    } // Class
} // Namespace
