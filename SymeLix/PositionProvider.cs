/*
 * Loads Positions.xml from the Positions data folder when the single instance is first created,
 * and serves the Procedure elements nested in its Position elements.
 */
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;

namespace TorneNex.SymeLix
{
    /// <summary>
    /// The positions of Data\Positions\Positions.xml.
    /// </summary>
    public class PositionProvider
    {
        #region Singleton

        private static PositionProvider myInstance = null;

        #endregion Singleton

        #region Fields ------------------

        /// <summary>
        /// The field initializer runs during construction, so the file is read on the first
        /// Instance access; no member assigns myData again.
        /// </summary>
        private XElement myData = TitleListProvider.LoadData("Positions", "Positions.xml");

        #endregion Fields ---------------

        #region Construction and Finalization - Singleton Pattern with late construction ----

        private PositionProvider()
        {
        }

        public static PositionProvider Instance
        {
            get
            {
                if (myInstance == null)
                    myInstance = new PositionProvider();
                return myInstance;
            }
        }

        #endregion Construction and Finalization ---------------------------

        #region Properties and Methods -------

        /// <summary>
        /// The procedures that bring a patient into a position, their titles as values.
        /// </summary>
        public IEnumerable<XElement> PositionProcedureTitles
        {
            // Flattens the Procedure children of every Position, in document order, into a new
            // list on each call; its elements are the loaded ones, not copies.
            get { return myData.Elements("Position").Elements("Procedure").ToList(); }
        }

        #endregion Properties and Methods ----

    } // Class
} // Namespace
