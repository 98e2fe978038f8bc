namespace TorneNex.SymeLix
{
    /// <summary>
    /// One entry of the DocumentHistory: the title the history list shows and the index of its
    /// document in the DocumentList.
    /// </summary>
    public class DocumentHistoryEntry
    {
        public DocumentHistoryEntry(int theHistoryId, string theDocumentTitle, int theDocumentListIndex)
        {
            HistoryId = theHistoryId;
            DocumentTitle = theDocumentTitle;
            DocumentListIndex = theDocumentListIndex;
        }

        public int HistoryId { get; }

        public string DocumentTitle { get; }

        public string DisplayTitle
        {
            get { return DocumentTitle; }
        }

        public int DocumentListIndex { get; }

    } // Class
} // Namespace
