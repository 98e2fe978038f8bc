/*
 * Holds StressFactors.xml from the MedicalCases data folder for one shared instance. The
 * constructor loads the file, and ReloadData replaces the tree so that later reads of either
 * property see the new file.
 */
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;

namespace TorneNex.SymeLix
{
    /// <summary>
    /// The stress factors of Data\MedicalCases\StressFactors.xml, each with a Title and the
    /// DisplayClass that groups it.
    /// </summary>
    public class StressFactorsProvider
    {
        #region Singleton

        private static StressFactorsProvider myInstance = null;

        #endregion Singleton

        #region Fields ------------------

        private XElement myData = null;

        #endregion Fields ---------------

        #region Construction and Finalization - Singleton Pattern with late construction ----

        private StressFactorsProvider()
        {
            ReloadData();
        }

        public static StressFactorsProvider Instance
        {
            get
            {
                if (myInstance == null)
                    myInstance = new StressFactorsProvider();
                return myInstance;
            }
        }

        #endregion Construction and Finalization ---------------------------

        #region Properties -------------------

        public IEnumerable<XAttribute> StressFactorTitles
        {
            // Copies the Title attributes into a new list, with a null entry for any StressFactor
            // without a Title. A list fetched before a reload keeps the old attributes.
            get { return myData.Elements("StressFactor").Select(aStressFactor => aStressFactor.Attribute("Title")).ToList(); }
        }

        internal IEnumerable<XElement> StressFactors
        {
            // Unlike StressFactorTitles, this returns a lazy query bound to the tree loaded when
            // the property was read. It is enumerated anew each time, but a later ReloadData does
            // not redirect it.
            get { return myData.Elements("StressFactor"); }
        }

        #endregion Properties ----------------

        #region Public Methods ---------------

        public void ReloadData()
        {
            myData = TitleListProvider.LoadData("MedicalCases", "StressFactors.xml");
        }

        #endregion Public Methods ------------

    } // Class
} // Namespace
