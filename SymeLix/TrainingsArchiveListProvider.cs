/*
 * Lists the set folders under an archive root and a data root as Set elements with File children.
 * It splits them into sets still to take and sets already taken by comparing folder names.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml.Linq;

namespace TorneNex.SymeLix
{
    /// <summary>
    /// The sets of Archive\Trainings: PoolItems are those not yet in Data-Archive\Trainings,
    /// UsedItems those in it; each with the files the window copies.
    /// </summary>
    public class TrainingsArchiveListProvider
    {
        /// <summary>
        /// Subfolder below both roots; the public constructor uses Trainings.
        /// </summary>
        private readonly string myFolderName;

        public TrainingsArchiveListProvider()
            : this("Trainings")
        {
        }

        protected TrainingsArchiveListProvider(string theFolderName)
        {
            myFolderName = theFolderName;
        }

        public IEnumerable<XElement> PoolItems
        {
            get
            {
                // Sets match by folder name only, so a used set hides the archive set of the same
                // name whatever files either one holds.
                List<string> aUsedNames = UsedItems.Select(anItem => anItem.Attribute("Name").Value).ToList();
                return GetItems("Archive").Where(anItem => !aUsedNames.Contains(anItem.Attribute("Name").Value)).ToList();
            }
        }

        public IEnumerable<XElement> UsedItems
        {
            get { return GetItems("Data-Archive"); }
        }

        private List<XElement> GetItems(string theRootName)
        {
            string aDirectoryPath = Path.Combine(PathProvider.Instance.ApplicationRootDirectoryPath, theRootName, myFolderName);
            // A missing root counts as holding no sets. With no Data-Archive folder, PoolItems is
            // every archive set.
            if (!Directory.Exists(aDirectoryPath))
                return new List<XElement>();
            // Sets and their files are each sorted by path. Only files lying directly in a set and
            // matching *--*.* are listed.
            return Directory.GetDirectories(aDirectoryPath)
                            .OrderBy(aSetPath => aSetPath)
                            .Select(aSetPath => new XElement("Set",
                                                             new XAttribute("Name", Path.GetFileName(aSetPath)),
                                                             Directory.GetFiles(aSetPath, "*--*.*", SearchOption.TopDirectoryOnly)
                                                                      .OrderBy(aFilePath => aFilePath)
                                                                      .Select(aFilePath => new XElement("File", new XAttribute("Name", Path.GetFileName(aFilePath))))))
                            .ToList();
        }
    } // Class
} // Namespace
