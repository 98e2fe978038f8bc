using System.Collections.Generic;
using System.Linq;

namespace TorneNex.SymeLix
{
    /// <summary>
    /// The journal of the documents the browser has shown, in the order they were added. The
    /// current entry moves with GetPrevious, GetNext and Get; Add appends a new current entry.
    /// </summary>
    public class DocumentHistory
    {
        #region Members ---------------

        private List<DocumentHistoryEntry> myEntries = new List<DocumentHistoryEntry>();

        private int myLastHistoryId = 0;

        #endregion Members ------------

        #region Properties ---------------

        public DocumentHistoryEntry Current { get; private set; }

        /// <summary>
        /// A new list on each call, so that a list control bound to it sees the entries added since.
        /// </summary>
        public List<DocumentHistoryEntry> Journal
        {
            get { return new List<DocumentHistoryEntry>(myEntries); }
        }

        #endregion Properties ------------

        #region Public Methods ---------------

        public DocumentHistoryEntry Add(string theDocumentTitle, int theDocumentListIndex)
        {
            Current = new DocumentHistoryEntry(++myLastHistoryId, theDocumentTitle, theDocumentListIndex);
            myEntries.Add(Current);
            return Current;
        }

        public void Clear()
        {
            myEntries.Clear();
            Current = null;
        }

        public DocumentHistoryEntry Get(int theHistoryId)
        {
            Current = myEntries.Single(anEntry => anEntry.HistoryId == theHistoryId);
            return Current;
        }

        public DocumentHistoryEntry GetPrevious()
        {
            return Move(-1);
        }

        public DocumentHistoryEntry GetNext()
        {
            return Move(1);
        }

        #endregion Public Methods ------------

        #region Private Methods ---------------

        /// <summary>
        /// Null, with the current entry unchanged, when the step leaves the journal.
        /// </summary>
        private DocumentHistoryEntry Move(int theStep)
        {
            int anIndex = myEntries.IndexOf(Current) + theStep;
            if (Current == null || anIndex < 0 || anIndex >= myEntries.Count)
                return null;

            Current = myEntries[anIndex];
            return Current;
        }

        #endregion Private Methods ------------

    } // Class
} // Namespace
