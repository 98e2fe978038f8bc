/*
 * Lazily created single instance that loads the examination skills file once and serves its Skill
 * elements.
 */
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;

namespace TorneNex.SymeLix
{
    /// <summary>
    /// The examination skills of Data\Examination\Skills.xml, each with a Title.
    /// </summary>
    public class ExaminationProvider
    {
        #region Singleton

        /// <summary>
        /// Null until Instance is first read.
        /// </summary>
        private static ExaminationProvider myInstance = null;

        #endregion Singleton

        #region Fields ------------------

        /// <summary>
        /// Loaded when the instance is constructed, that is, on the first read of Instance; later
        /// changes to the file are not seen.
        /// </summary>
        private XElement myData = TitleListProvider.LoadData("Examination", "Skills.xml");

        #endregion Fields ---------------

        #region Construction and Finalization - Singleton Pattern with late construction ----

        private ExaminationProvider()
        {
        }

        public static ExaminationProvider Instance
        {
            get
            {
                if (myInstance == null)
                    myInstance = new ExaminationProvider();
                return myInstance;
            }
        }

        #endregion Construction and Finalization ---------------------------

        #region Properties and Methods -------

        public IEnumerable<XElement> Skills
        {
            // Returns a new list on each call, so callers can enumerate it while the data changes.
            get { return myData.Elements("Skill").ToList(); }
        }

        #endregion Properties and Methods ----

    } // Class
} // Namespace
