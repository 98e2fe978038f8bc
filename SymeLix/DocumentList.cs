using System.Collections.Generic;

namespace TorneNex.SymeLix
{
    /// <summary>
    /// Every document the browser has built, each with the viewer that shows it. History entries
    /// refer to them by index.
    /// </summary>
    public class DocumentList
    {
        private List<DocumentListEntry> myEntries = new List<DocumentListEntry>();

        public int LastIndex
        {
            get { return myEntries.Count - 1; }
        }

        public void Add(ValleVanDocument theDocument)
        {
            myEntries.Add(new DocumentListEntry(theDocument));
        }

        public DocumentListEntry Get(int theIndex)
        {
            return myEntries[theIndex];
        }

    } // Class
} // Namespace
