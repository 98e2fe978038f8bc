using System;
using System.IO;
using System.IO.Packaging;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Xps.Packaging;

namespace TorneNex.SymeLix
{
    /// <summary>
    /// The window that shows a document in its fixed, paginated XPS form.
    /// </summary>
    public class XpsViewer : Window
    {
        private DocumentViewer myDocumentViewer = new DocumentViewer();

        public XpsViewer()
        {
            Title = "XPS-Ansicht";
            Content = myDocumentViewer;
        }

        public IDocumentPaginatorSource Document
        {
            get { return myDocumentViewer.Document; }
            set { myDocumentViewer.Document = value; }
        }

        /// <summary>
        /// Writes the document into an XPS package in memory and reads its fixed pages back.
        /// </summary>
        public static FixedDocumentSequence ConvertFlowDocumentToFixedDocument(FlowDocument theFlowDocument)
        {
            Package aPackage = Package.Open(new MemoryStream(), FileMode.Create, FileAccess.ReadWrite);
            Uri aPackageUri = new Uri($"pack://{Guid.NewGuid()}.xps");
            PackageStore.AddPackage(aPackageUri, aPackage);
            XpsDocument anXpsDocument = new XpsDocument(aPackage, CompressionOption.NotCompressed, aPackageUri.AbsoluteUri);
            FlowDocumentServer.WriteXpsDocument(theFlowDocument, anXpsDocument);
            return anXpsDocument.GetFixedDocumentSequence();
        }

    } // Class
} // Namespace
