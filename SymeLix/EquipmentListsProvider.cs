/*
 * Lazily created single instance that loads the equipment list index once and serves its
 * EquipmentList elements, along with the relative path of a list's source file.
 */
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;

namespace TorneNex.SymeLix
{
    /// <summary>
    /// The equipment lists of Data\EquipmentLists\EquipmentLists.xml, each with an IndexTitle and its SourceFile.
    /// </summary>
    public class EquipmentListsProvider
    {
        #region Singleton

        /// <summary>
        /// Null until Instance is first read.
        /// </summary>
        private static EquipmentListsProvider myInstance = null;

        #endregion Singleton

        #region Fields ------------------

        /// <summary>
        /// Loaded when the instance is constructed, that is, on the first read of Instance; later
        /// changes to the file are not seen.
        /// </summary>
        private XElement myData = TitleListProvider.LoadData("EquipmentLists", "EquipmentLists.xml");

        #endregion Fields ---------------

        #region Construction and Finalization - Singleton Pattern with late construction ----

        private EquipmentListsProvider()
        {
        }

        public static EquipmentListsProvider Instance
        {
            get
            {
                if (myInstance == null)
                    myInstance = new EquipmentListsProvider();
                return myInstance;
            }
        }

        #endregion Construction and Finalization ---------------------------

        #region Properties and Methods -------

        public IEnumerable<XElement> EquipmentLists
        {
            // Returns a new list on each call, so callers can enumerate it while the data changes.
            get { return myData.Elements("EquipmentList").ToList(); }
        }

        public string GetEquipmentListFilePath(string theSourceFile)
        {
            // Only builds a relative path from the source file name; it neither checks that the
            // file exists nor resolves against the application root.
            return $@"Data\EquipmentLists\{theSourceFile}";
        }

        #endregion Properties and Methods ----

    } // Class
} // Namespace
