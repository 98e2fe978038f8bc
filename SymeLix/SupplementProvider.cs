/*
 * Loads six fixed supplement files from Data\Supplements under the application root into a
 * dictionary keyed by name. This happens once in the constructor and again on each ReloadData.
 * Callers check a name with IsSupplementSetName and get an entry title list from GetTitles; a load
 * failure is rethrown as GarralioToolException.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml.Linq;

namespace TorneNex.SymeLix
{
    /// <summary>
    /// The supplement sets of Data\Supplements, named by their file names. An entry's title is its
    /// Title attribute or, for infections, parasites and poisonings, its Name element.
    /// </summary>
    public class SupplementProvider
    {
        #region Singleton

        private static SupplementProvider myInstance = null;

        #endregion Singleton

        #region Fields ------------------

        private Dictionary<string, XElement> mySupplementSets = new Dictionary<string, XElement>();

        #endregion Fields ---------------

        #region Construction and Finalization - Singleton Pattern with late construction ----

        private SupplementProvider()
        {
            ReloadData();
        }

        public static SupplementProvider Instance
        {
            get
            {
                // If the constructor's load throws, myInstance stays null and the next access
                // tries again.
                if (myInstance == null)
                    myInstance = new SupplementProvider();
                return myInstance;
            }
        }

        #endregion Construction and Finalization ---------------------------

        #region Public Methods ---------------

        public void ReloadData()
        {
            try
            {
                // Clearing first lets a reload start over. If a file fails midway, the sets loaded
                // before it stay and the later ones are missing until a reload succeeds.
                mySupplementSets.Clear();
                foreach (string aName in new[] { "Fractures", "Glossary", "Infections", "Notes", "Parasite", "Poisoning" })
                    mySupplementSets.Add(aName, XElement.Load(Path.Combine(PathProvider.Instance.ApplicationRootDirectoryPath, "Data", "Supplements", $"{aName}.xml")));
            }
            catch (Exception e)
            {
                throw new GarralioToolException("Load supplements failed.", e);
            }
        }

        public bool IsSupplementSetName(string theName)
        {
            return mySupplementSets.ContainsKey(theName);
        }

        public IEnumerable<XAttribute> GetTitles(string theName)
        {
            if (!IsSupplementSetName(theName))
                throw new GarralioToolException($"Get titles of supplement set '{theName}' failed.");
            // Every direct child counts as an entry. One without Title gets a new, unattached
            // Title attribute built from its Name element, and one lacking both throws
            // NullReferenceException.
            return mySupplementSets[theName].Elements()
                                            .Select(anEntry => anEntry.Attribute("Title") ?? new XAttribute("Title", anEntry.Element("Name").Value))
                                            .ToList();
        }

        #endregion Public Methods ------------

    } // Class
} // Namespace
