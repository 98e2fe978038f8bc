using System.Windows.Controls;

namespace TorneNex.SymeLix
{
    /// <summary>
    /// A document of the DocumentList and its viewer, built when the browser first shows it: a
    /// FlowDocument belongs to one viewer only.
    /// </summary>
    public class DocumentListEntry
    {
        private FlowDocumentScrollViewer myDocumentViewer = null;

        public DocumentListEntry(ValleVanDocument theDocument)
        {
            Document = theDocument;
        }

        public ValleVanDocument Document { get; }

        public FlowDocumentScrollViewer DocumentViewer
        {
            get
            {
                if (myDocumentViewer == null)
                    myDocumentViewer = new FlowDocumentScrollViewer() { Document = Document.Content };
                return myDocumentViewer;
            }
        }

    } // Class
} // Namespace
