/*
 * Implements a document browser control that loads documents through a DocumentServer, keeps every
 * loaded document in a DocumentList and records each visit in a DocumentHistory whose entries
 * point back into that list by index. Every navigation path (home, cover page, internal links and
 * the public Navigate overloads) follows the same order: fetch the document, subscribe to its link
 * clicks, append it to the list, add a history entry for the new last index and pass that entry to
 * Display. Display swaps the visible viewer, rebinds the history combo box and marks a document as
 * set. Clicked links either load another document here or are bubbled to the host as routed
 * events. Printing, viewing and saving as XPS or PDF always act on the document behind the current
 * history entry, and their failures are rethrown as GarralioToolException.
 */
using System;
using System.ComponentModel;
using System.IO;
using System.Printing;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Documents;
using System.Windows.Input;
using System.Xml.Linq;
using Microsoft.Win32;

namespace TorneNex.SymeLix
{
  public partial class ValleVanBrowser : UserControl
    {

        #region Enum

        /// <summary>
        /// View modes reported by ViewModeChanged; only Work and Full are toggled by the mode
        /// button, and any other value makes that button do nothing.
        /// </summary>
        public enum ValleVanBrowserViewMode {None, Full, Work, undefined = -19222};

        #endregion Enum

        #region Member

        /// <summary>
        /// Starts in Work, the mode in which the navigation buttons and the history combo box are
        /// visible.
        /// </summary>
        private ValleVanBrowserViewMode myViewMode = ValleVanBrowserViewMode.Work;

        /// <summary>
        /// Builds ValleVanDocument instances from a document identifier plus optional data and the
        /// current find pattern.
        /// </summary>
        private DocumentServer myDocumentServer = new DocumentServer();
        /// <summary>
        /// Ordered record of visited documents; its entries hold a DocumentListIndex into
        /// myDocumentList and supply Previous, Next and Current.
        /// </summary>
        private DocumentHistory myDocumentHistory = new DocumentHistory();
        /// <summary>
        /// Documents are only ever appended here, so an index stored in a history entry keeps
        /// pointing at the same document.
        /// </summary>
        private DocumentList myDocumentList = new DocumentList();

        /// <summary>
        /// Combo box text captured on mouse-up while the drop-down is open; SelectionChanged
        /// compares against it so that picking the entry already shown does not navigate again.
        /// </summary>
        private string myCurrentViewHistoryComboBoxText = null;

        #endregion Member

        #region Constructor

        /// <summary>
        /// C# runs the static field initializers that set these fields to null before this body, so
        /// the registrations made here are the values that remain.
        /// </summary>
        static ValleVanBrowser()
        {
            #region RoutedEvent

            // Bubble routing lets ancestors of the control, such as its host window, handle the
            // mode change without a direct reference to the browser.
            ViewModeChangedEvent = EventManager.RegisterRoutedEvent(
              "ViewModeChanged", RoutingStrategy.Bubble,
              typeof(RoutedPropertyChangedEventHandler<ValleVanBrowserViewMode>), typeof(ValleVanBrowser));

            // Raised with the link reference as NewValue so the host can open the presentation
            // itself.
            PresentationLinkClickedEvent = EventManager.RegisterRoutedEvent(
              "PresentationLinkClicked", RoutingStrategy.Bubble,
              typeof(RoutedPropertyChangedEventHandler<string>), typeof(ValleVanBrowser));

            ExternalLinkClickedEvent = EventManager.RegisterRoutedEvent(
              "ExternalLinkClicked", RoutingStrategy.Bubble,
              typeof(RoutedPropertyChangedEventHandler<string>), typeof(ValleVanBrowser));

            #endregion RoutedEvent

            #region DependencyProperty

            // Defaults to an empty string and is passed to the document server by internal links
            // and most Navigate overloads.
            FindPatternProperty = DependencyProperty.Register(
             "FindPattern", typeof(string), typeof(ValleVanBrowser),
             new FrameworkPropertyMetadata("", OnFindPatternChanged));

            // Declared as a nullable bool with default false; Display sets it to true once any
            // document is shown.
            IsDocumentSetProperty = DependencyProperty.Register(
             "IsDocumentSet", typeof(bool?), typeof(ValleVanBrowser),
             new FrameworkPropertyMetadata(false, OnIsDocumentSetChanged));

            #endregion DependencyProperty
        }

        public ValleVanBrowser()
        {
            InitializeComponent();
        }

        #endregion Constructor

        #region Events

        #region RoutedEvent

        /// <summary>
        /// Assigned in the static constructor.
        /// </summary>
        public static readonly RoutedEvent ViewModeChangedEvent = null;

        /// <summary>
        /// Wrapper that attaches handlers to the routed event, so they also receive the event when
        /// it bubbles from this control.
        /// </summary>
        public event RoutedPropertyChangedEventHandler<ValleVanBrowserViewMode> ViewModeChanged
        {
            add
            {
                AddHandler(ViewModeChangedEvent, value);
            }
            remove
            {
                RemoveHandler(ViewModeChangedEvent, value);
            }
        }

        /// <summary>
        /// Assigned in the static constructor.
        /// </summary>
        public static readonly RoutedEvent PresentationLinkClickedEvent = null;

        public event RoutedPropertyChangedEventHandler<string> PresentationLinkClicked
        {
            add
            {
                AddHandler(PresentationLinkClickedEvent, value);
            }
            remove
            {
                RemoveHandler(PresentationLinkClickedEvent, value);
            }
        }

        /// <summary>
        /// Assigned in the static constructor.
        /// </summary>
        public static readonly RoutedEvent ExternalLinkClickedEvent = null;

        public event RoutedPropertyChangedEventHandler<string> ExternalLinkClicked
        {
            add
            {
                AddHandler(ExternalLinkClickedEvent, value);
            }
            remove
            {
                RemoveHandler(ExternalLinkClickedEvent, value);
            }
        }

        #endregion RoutedEvent

        #region DependencyProperty

        /// <summary>
        /// Assigned in the static constructor.
        /// </summary>
        public static DependencyProperty FindPatternProperty = null;

        public string FindPattern
        {
            get
            {
                return (string)GetValue(FindPatternProperty);
            }
            set
            {
                SetValue(FindPatternProperty, value);
            }
        }

        /// <summary>
        /// Assigned in the static constructor.
        /// </summary>
        public static DependencyProperty IsDocumentSetProperty = null;

        public bool? IsDocumentSet
        {
            get
            {
                return (bool?)GetValue(IsDocumentSetProperty);
            }
            set
            {
                SetValue(IsDocumentSetProperty, value);
            }
        }

        #endregion DependencyProperty

        #endregion Events

        #region Member

        /// <summary>
        /// Shows the document of a history entry; the viewer, the combo list and the combo title
        /// are updated in turn, so the combo already lists the entry when its title is written.
        /// </summary>
        private void Display(DocumentHistoryEntry theHistoryEntry)
        {
            SetDocumentGridViewer(theHistoryEntry);
            SetDocumentHistoryComboBoxList();
            SetDocumentHistoryComboBoxTitle(theHistoryEntry);

            IsDocumentSet = true;
        }

        /// <summary>
        /// Clearing first leaves the grid with exactly one child, the viewer of the entry's
        /// document looked up by its list index.
        /// </summary>
        private void SetDocumentGridViewer(DocumentHistoryEntry theHistoryEntry)
        {
         // Clear all children in myDocumentGrid
         myDocumentGrid.Children.Clear();

         // Add the viewer of the history entry's document
         myDocumentGrid.Children.Add(myDocumentList.Get(theHistoryEntry.DocumentListIndex).DocumentViewer);
      }

        /// <summary>
        /// Binds the combo box to the history journal and sorts its default view by HistoryId
        /// descending, so the newest visit is listed first.
        /// </summary>
        private void SetDocumentHistoryComboBoxList()
        {
            myViewHistoryComboBox.ItemsSource = myDocumentHistory.Journal;
            ICollectionView myCollectionView = CollectionViewSource.GetDefaultView(myViewHistoryComboBox.ItemsSource);
            myCollectionView.SortDescriptions.Add(new SortDescription("HistoryId", ListSortDirection.Descending));
        }

        /// <summary>
        /// Writing Text here also shows which entry is current when the change comes from the
        /// buttons or a link rather than from the drop-down.
        /// </summary>
        private void SetDocumentHistoryComboBoxTitle(DocumentHistoryEntry theHistoryEntry)
        {
            myViewHistoryComboBox.Text = theHistoryEntry.DisplayTitle;
        }

        /// <summary>
        /// Picks a title in order: the DisplayTitle attribute if present, a formatted presentation
        /// title for identifiers starting with StudyPresentation, otherwise the identifier itself.
        /// </summary>
        private string GetDocumentTitle(XAttribute theDocumentDataDisplayTitle, string theUniformDocumentIdentifier)
        {
            if (theDocumentDataDisplayTitle != null)
            {
                return (theDocumentDataDisplayTitle.Value);
            }
            else
            if (theUniformDocumentIdentifier.StartsWith("StudyPresentation"))
            {
                // For example "StudyPresentation::A##B" splits into "StudyPresentation", "A" and
                // "B", which gives the title "Präsentation: A; B"; "StudyPresentation::A" splits
                // into only two parts and throws.
                string[] myPresentationData = theUniformDocumentIdentifier.Split(new string[] { "::", "##" }, StringSplitOptions.None);
                if (myPresentationData.Length != 3) throw new GarralioToolException(string.Format("Get presentation title from Uniform Document Identifier '{0}' failed.", theUniformDocumentIdentifier));
                return string.Format("Präsentation: {0}; {1}", myPresentationData[1], myPresentationData[2]);
            }
            else
            {
                // Other identifiers become the visible title unchanged.
                return theUniformDocumentIdentifier;
            }
        }

        /// <summary>
        /// GetPrevious returns null when there is no earlier entry, and then nothing is redrawn.
        /// </summary>
        private void myViewPreviousButton_Click(object theSender, RoutedEventArgs e)
        {
            DocumentHistoryEntry myHistoryEntry = myDocumentHistory.GetPrevious();
            if (myHistoryEntry != null) Display(myHistoryEntry);
        }

        /// <summary>
        /// Loads the fixed start page; passing null as find pattern means the current FindPattern
        /// is not applied to it.
        /// </summary>
        private void myViewHomeButton_Click(object theSender, RoutedEventArgs e)
        {
            ValleVanDocument theDocument = myDocumentServer.GetDocument(@"XhtmlFilePath::Data\Documents\Text\Start.xhtml", null);
            // Subscribing before display means links in the start page are routed through the same
            // handler as every other document.
            theDocument.DocumentLinkClicked += ValleVanBrowser_DocumentLinkClicked;

            myDocumentList.Add(theDocument);

            // LastIndex is read after Add, so the new history entry refers to the document just
            // appended.
            Display(myDocumentHistory.Add(theDocument.Title, myDocumentList.LastIndex));
        }

        /// <summary>
        /// GetNext returns null at the newest entry, and then the view stays as it is.
        /// </summary>
        private void myViewNextButton_Click(object theSender, RoutedEventArgs e)
        {
            DocumentHistoryEntry myHistoryEntry = myDocumentHistory.GetNext();
            if (myHistoryEntry != null) Display(myHistoryEntry);
        }

        /// <summary>
        /// Toggles between Work and Full: Full collapses the navigation buttons and the history
        /// combo box, Work shows them again, and the button caption is switched to the other mode's
        /// label.
        /// </summary>
        private void myViewModeButton_Click(object theSender, RoutedEventArgs e)
        {
            Button mySender = theSender as Button;
            RoutedPropertyChangedEventArgs<ValleVanBrowserViewMode> myEvent = null;

            // Only Work and Full are handled; in any other mode no visibility changes and no event
            // is raised.
            if (myViewMode == ValleVanBrowserViewMode.Work || myViewMode == ValleVanBrowserViewMode.Full)
            {
                // change button behavior and visibility of parts

                if (myViewMode == ValleVanBrowserViewMode.Work)
                {
                    // hide part
                    myViewControlButtonsWrapPanel.Visibility = Visibility.Collapsed;

                    // hide part
                    myViewHistoryComboBox.Visibility = Visibility.Collapsed;

                    // change view mode
                    myViewMode = ValleVanBrowserViewMode.Full;

                    // change button content
                    mySender.Content = "Arbeitsfläche";

                    // build event
                    myEvent = new RoutedPropertyChangedEventArgs<ValleVanBrowserViewMode>(ValleVanBrowserViewMode.Work, ValleVanBrowserViewMode.Full);
                }
                else
                if (myViewMode == ValleVanBrowserViewMode.Full)
                {
                        // show part
                        myViewControlButtonsWrapPanel.Visibility = Visibility.Visible;

                        // show part
                        myViewHistoryComboBox.Visibility = Visibility.Visible;

                    // change view mode
                    myViewMode = ValleVanBrowserViewMode.Work;

                    // change button content
                    mySender.Content = "Vollbild";

                    // build event
                    myEvent = new RoutedPropertyChangedEventArgs<ValleVanBrowserViewMode>(ValleVanBrowserViewMode.Full, ValleVanBrowserViewMode.Work);
                }

                // route event
                myEvent.RoutedEvent = ValleVanBrowser.ViewModeChangedEvent;
                // The event carries old and new mode, for example Work to Full, and bubbles to the
                // host.
                RaiseEvent(myEvent);
            }
        }

        /// <summary>
        /// Runs before SelectionChanged when the user clicks an item in the open drop-down,
        /// capturing the title that was shown before the click.
        /// </summary>
        private void myViewHistoryComboBox_PreviewMouseUp(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            // Store current text of myViewHistoryComboBox to compare it in event myViewHistoryComboBox_SelectionChanged
            // with new selected combo box item

            if (myViewHistoryComboBox.IsDropDownOpen && myViewHistoryComboBox.SelectedItem != null)
            {
                myCurrentViewHistoryComboBoxText = myViewHistoryComboBox.Text;
            }
        }

        /// <summary>
        /// Navigates to the entry picked from the drop-down; the IsDropDownOpen check ignores
        /// selection changes caused by code, such as Display rebinding ItemsSource.
        /// </summary>
        private void myViewHistoryComboBox_SelectionChanged(object sender, System.Windows.Controls.SelectionChangedEventArgs theEventArguments)
        {
            if (myViewHistoryComboBox.IsDropDownOpen && myViewHistoryComboBox.SelectedItem != null)
            {
                // If the picked title equals the captured one, the entry is already displayed and
                // nothing is done.
                if (myCurrentViewHistoryComboBoxText != (myViewHistoryComboBox.SelectedItem as DocumentHistoryEntry).DisplayTitle)
                {
                    // The entry is fetched from the history by HistoryId so Display receives the
                    // history's own object.
                    DocumentHistoryEntry myHistoryEntry = myDocumentHistory.Get((theEventArguments.AddedItems[0] as DocumentHistoryEntry).HistoryId);
                    // Updating the stored text keeps a second selection event for the same entry
                    // from displaying it again.
                    myCurrentViewHistoryComboBoxText = myHistoryEntry.DisplayTitle;
                    Display(myHistoryEntry);
                }
            }
        }

        /// <summary>
        /// Opens the current document in a separate XPS viewer window.
        /// </summary>
        private void myViewButton_Click(object sender, RoutedEventArgs e)
        {
            View();
        }

        /// <summary>
        /// Asks for a file name and saves the current document as PDF.
        /// </summary>
        private void mySavePdfButton_Click(object sender, RoutedEventArgs e)
        {
            SavePdf();
        }

        /// <summary>
        /// Asks for a file name and saves the current document as XPS.
        /// </summary>
        private void mySaveXpsButton_Click(object sender, RoutedEventArgs e)
        {
            SaveXps();
        }

        /// <summary>
        /// Property-changed callback registered in the static constructor for FindPattern; it
        /// writes the new value back onto the control.
        /// </summary>
        private static void OnFindPatternChanged(DependencyObject theSender, DependencyPropertyChangedEventArgs theEventArguments)
        {
            (theSender as ValleVanBrowser).FindPattern = theEventArguments.NewValue as string;
        }

        /// <summary>
        /// Property-changed callback registered in the static constructor for IsDocumentSet; it
        /// writes the new value back onto the control.
        /// </summary>
        private static void OnIsDocumentSetChanged(DependencyObject theSender, DependencyPropertyChangedEventArgs theEventArguments)
        {
            (theSender as ValleVanBrowser).IsDocumentSet = theEventArguments.NewValue as bool?;
        }

        /// <summary>
        /// Handler attached to every loaded document; it dispatches the clicked reference by
        /// prefix: "/Presentation/" and "/ExternalLink/" go to the host as routed events, anything
        /// else loads inside this browser.
        /// </summary>
        private void ValleVanBrowser_DocumentLinkClicked(object sender, EventArgs theEventArguments)
        {
            string myDocumentReference = (theEventArguments as DocumentLinkClickEventArgs).Reference;

            if (myDocumentReference.StartsWith("/Presentation/"))
            {
                HandlePresentationLink(myDocumentReference);
            }
            else
            if (myDocumentReference.StartsWith("/ExternalLink/"))
            {
                HandleExternalLink(myDocumentReference);
            }
            else
            {
                HandleInternalLink(myDocumentReference);
            }
        }

        /// <summary>
        /// Loads the referenced document with the current FindPattern and appends it to list and
        /// history like every other navigation.
        /// </summary>
        private void HandleInternalLink(string theReference)
        {
            // Wait cursor is shown while the document is built; the finally block restores it even
            // if loading throws.
            Mouse.OverrideCursor = Cursors.Wait;
            try
            {
                // The new document gets the same link handler, so links inside it are dispatched
                // in the same way.
                ValleVanDocument theDocument = myDocumentServer.GetDocument(theReference, FindPattern);
                theDocument.DocumentLinkClicked += ValleVanBrowser_DocumentLinkClicked;

                myDocumentList.Add(theDocument);

                // The returned history entry becomes the displayed one, which also puts it at the
                // top of the combo list.
                Display(myDocumentHistory.Add(theDocument.Title, myDocumentList.LastIndex));
            }
            finally
            {
                Mouse.OverrideCursor = null;
            }
        }

        /// <summary>
        /// Leaves presentation links to the host; OldValue is empty and NewValue holds the full
        /// reference including its prefix.
        /// </summary>
        private void HandlePresentationLink(string theReference)
        {
            // route event to host and pass document reference of the presentation

            var myEvent = new RoutedPropertyChangedEventArgs<string>("", theReference);

            // Bubbles from this control, so the host handles it through PresentationLinkClicked.
            myEvent.RoutedEvent = ValleVanBrowser.PresentationLinkClickedEvent;
            RaiseEvent(myEvent);
        }

        /// <summary>
        /// Leaves external links to the host in the same way, with the full reference as NewValue.
        /// </summary>
        private void HandleExternalLink(string theReference)
        {
            // route event to host and pass external link reference

            var myEvent = new RoutedPropertyChangedEventArgs<string>("", theReference);

            myEvent.RoutedEvent = ValleVanBrowser.ExternalLinkClickedEvent;
            RaiseEvent(myEvent);
        }

        /// <summary>
        /// Prints the current document's FlowDocument content via its paginator, using the entry's
        /// DisplayTitle as the print job description.
        /// </summary>
        public void Print()
        {
            try
            {
                PrintDialog myPrintDialog = new PrintDialog();

                // Nothing is printed when the dialog is cancelled.
                if (myPrintDialog.ShowDialog() == true)
                {
                    // The content is cast to IDocumentPaginatorSource, so printing requires the
                    // current document's content to implement it.
                    myPrintDialog.PrintDocument(
                    ((IDocumentPaginatorSource)myDocumentList.Get(myDocumentHistory.Current.DocumentListIndex).Document.Content).DocumentPaginator,
                    myDocumentHistory.Current.DisplayTitle);
                }
            }
            catch (Exception theException)
            {
                // Any failure, including from the dialog, is rethrown with the document title and
                // the original exception as inner exception.
                throw new GarralioToolException(
                  string.Format("Print document '{0}' failed.", myDocumentHistory.Current.DocumentTitle),
                  theException);
            }
        }

        #endregion Member
    }

    #region Public API

    public partial class ValleVanBrowser : UserControl
   {
      #region Initialize
      
      /// <summary>
      /// Same as the single-argument overload, then shows or hides the view mode button as the host
      /// asks.
      /// </summary>
      public void Initialize(string theCoverPageId, Visibility theViewModeButtonVisibility)
      {
         Initialize(theCoverPageId);
         myViewModeButton.Visibility = theViewModeButtonVisibility;
      }

      /// <summary>
      /// Clears the history and shows the cover page named by the id, for example id "A" loads
      /// CoverPage-A.xaml from the cover pages folder.
      /// </summary>
      public void Initialize(string theCoverPageId)
      {
         // clear history
         myDocumentHistory.Clear();

         // build cover page document
         ValleVanDocument theDocument = myDocumentServer.GetDocument
         (string.Format(@"XamlFilePath::Data\Documents\CoverPages\CoverPage-{0}.xaml", theCoverPageId), null);

         // add constructed document to list
         myDocumentList.Add(theDocument);

         // routes homepage document, addes to history list, return new history entry
         Display(myDocumentHistory.Add(theDocument.Title, myDocumentList.LastIndex)); 
      }

      #endregion Initialize

      #region Navigate

      /// <summary>
      /// Loads a document by identifier with the current FindPattern and shows it as a new history
      /// entry.
      /// </summary>
      public void Navigate(string theUniformDocumentIdentifier)
      {
         // Wait cursor for the duration of the load; the finally block resets it whether or not
         // loading throws.
         Mouse.OverrideCursor = Cursors.Wait;
         try
         {
            // build document instance 
            ValleVanDocument theDocument = myDocumentServer.GetDocument(theUniformDocumentIdentifier, FindPattern);
            // Subscribing before adding ensures links in this document are handled once it is
            // visible.
            theDocument.DocumentLinkClicked += ValleVanBrowser_DocumentLinkClicked;

            // add created document to list
            myDocumentList.Add(theDocument);

            // routes created document, add history list, return new history entry
            Display(myDocumentHistory.Add(theDocument.Title, myDocumentList.LastIndex));
         }
         finally
         {
            // Null removes the override and returns to the normal cursor.
            Mouse.OverrideCursor = null;
         }
      }

      /// <summary>
      /// Like the plain overload, but passes location, qualification, laterality and stress factor
      /// titles to the server for building the document.
      /// </summary>
      public void Navigate(string theUniformDocumentIdentifier, string theLocationTitle, string theQualificationTitle, string theLateralityTitle, string[] theStressFactorsTitles)
      {
         Mouse.OverrideCursor = Cursors.Wait;
         try
         {
            // build document instance 
            ValleVanDocument theDocument = myDocumentServer.GetDocument(theUniformDocumentIdentifier, theLocationTitle, theQualificationTitle,
                                           theLateralityTitle, theStressFactorsTitles, FindPattern);
            theDocument.DocumentLinkClicked += ValleVanBrowser_DocumentLinkClicked;
    
            // add created document to list
            myDocumentList.Add(theDocument);

            // routes created document, add history list, return new history entry
            Display(myDocumentHistory.Add(theDocument.Title, myDocumentList.LastIndex));
         }
         finally
         {
            Mouse.OverrideCursor = null;
         }
      }

      /// <summary>
      /// Builds a training document; its title is set here rather than taken from the server.
      /// </summary>
      public void Navigate(string theUniformDocumentIdentifier, Training theTraining, string theQualificationTitle)
      {
         Mouse.OverrideCursor = Cursors.Wait;
         try
         {
            // build document instance 
            ValleVanDocument theDocument = myDocumentServer.GetDocument(theUniformDocumentIdentifier, theTraining, theQualificationTitle, FindPattern);
            // A training without a title is shown as "Training", otherwise for example "Training:
            // Basics".
            theDocument.Title = theTraining.Title == null ? "Training" : string.Format("Training: {0}", theTraining.Title);
            theDocument.DocumentLinkClicked += ValleVanBrowser_DocumentLinkClicked;

            // add created document to list
            myDocumentList.Add(theDocument);

            // routes created document, add history list, return new history entry
            Display(myDocumentHistory.Add(theDocument.Title, myDocumentList.LastIndex));
         }
         finally
         {
            Mouse.OverrideCursor = null;
         }
      }

      /// <summary>
      /// Builds an exercise document; its title is set here rather than taken from the server.
      /// </summary>
      public void Navigate(string theUniformDocumentIdentifier, Exercise theExercise, string theQualificationTitle)
      {
         Mouse.OverrideCursor = Cursors.Wait;
         try
         {
            // build document instance 
            ValleVanDocument theDocument = myDocumentServer.GetDocument(theUniformDocumentIdentifier, theExercise, theQualificationTitle, FindPattern);
            // An exercise without a title is shown as "Übung", otherwise "Übung: " followed by its
            // title.
            theDocument.Title = theExercise.Title == null ? "Übung" : string.Format("Übung: {0}", theExercise.Title);
            theDocument.DocumentLinkClicked += ValleVanBrowser_DocumentLinkClicked;

            // add created document to list
            myDocumentList.Add(theDocument);

            // routes created document, add history list, return new history entry
            Display(myDocumentHistory.Add(theDocument.Title, myDocumentList.LastIndex));
         }
         finally
         {
            Mouse.OverrideCursor = null;
         }
      }

      /// <summary>
      /// Builds a document from XML data; the title comes from GetDocumentTitle, which prefers the
      /// element's DisplayTitle attribute.
      /// </summary>
      public void Navigate(string theUniformDocumentIdentifier, XElement theDocumentData)
      {
         Mouse.OverrideCursor = Cursors.Wait;
         try
         {
            // build document instance 
            ValleVanDocument theDocument = myDocumentServer.GetDocument(theUniformDocumentIdentifier, theDocumentData, FindPattern);
            // The attribute lookup yields null when DisplayTitle is absent, which makes
            // GetDocumentTitle fall back to the identifier.
            theDocument.Title = GetDocumentTitle(theDocumentData.Attribute("DisplayTitle"), theUniformDocumentIdentifier);
            theDocument.DocumentLinkClicked += ValleVanBrowser_DocumentLinkClicked;

            // add created document to list
            myDocumentList.Add(theDocument);

            // routes created document, add history list, return new history entry
            Display(myDocumentHistory.Add(theDocument.Title, myDocumentList.LastIndex));
         }
         finally
         {
            Mouse.OverrideCursor = null;
         }
      }

      /// <summary>
      /// Builds a document from an XML element transformed with the given XSLT file; the server
      /// supplies the title.
      /// </summary>
      public void Navigate(string theUniformDocumentIdentifier, XElement theXElement, FileInfo theXsltFilePath)
      {
         Mouse.OverrideCursor = Cursors.Wait;
         try
         {
            // build document instance 
            ValleVanDocument theDocument = myDocumentServer.GetDocument(theUniformDocumentIdentifier, theXElement, theXsltFilePath, FindPattern);
            theDocument.DocumentLinkClicked += ValleVanBrowser_DocumentLinkClicked;

            // add created document to list
            myDocumentList.Add(theDocument);

            // routes created document, add history list, return new history entry
            Display(myDocumentHistory.Add(theDocument.Title, myDocumentList.LastIndex));
         }
         finally
         {
            Mouse.OverrideCursor = null;
         }
      }

      /// <summary>
      /// Builds an error report document for the given exception under a fixed title.
      /// </summary>
      public void Navigate(string theUniformDocumentIdentifier, Exception theException)
      {
         Mouse.OverrideCursor = Cursors.Wait;
         try
         {
            ValleVanDocument theDocument = myDocumentServer.GetDocument(theUniformDocumentIdentifier, theException, FindPattern);
            // Fixed title, so every error report appears under the same name in the history.
            theDocument.Title = "Fehlerreport: Programmausführung";
            theDocument.DocumentLinkClicked += ValleVanBrowser_DocumentLinkClicked;

            // add created document to list
            myDocumentList.Add(theDocument);

            // routes created document, add history list, return new history entry
            Display(myDocumentHistory.Add(theDocument.Title, myDocumentList.LastIndex));
         }
         finally
         {
            Mouse.OverrideCursor = null;
         }
      }

      #endregion Navigate

      #region Save

      /// <summary>
      /// Saves as PDF by first writing an XPS file and then converting that file to PDF.
      /// </summary>
      public void SavePdf()
        {
            try
            {
                // The dialog opens in the user documents folder with a name derived from the
                // current title.
                SaveFileDialog mySaveFileDialog = CreateSaveFileDialog("Portable Document Format (PDF) Files (*.pdf)|*.pdf");

                if (mySaveFileDialog.ShowDialog() == false) return;

                // The XPS file uses the chosen name with its extension changed, for example
                // Report.pdf gives Report.xps in the same folder.
                FlowDocumentServer.SaveAsXpsFile(myDocumentList.Get(myDocumentHistory.Current.DocumentListIndex).Document.Content, Path.ChangeExtension(mySaveFileDialog.FileName, ".xps"));
                // Converts that XPS file into the PDF at the path the user chose.
                FlowDocumentServer.SaveAsPdfFile(Path.ChangeExtension(mySaveFileDialog.FileName, ".xps"), mySaveFileDialog.FileName);
            }
            catch (Exception theException)
            {
                // Failures in either step are rethrown with the current document's title.
                throw new GarralioToolException(
                  "Save document '" + myDocumentHistory.Current.DocumentTitle + "' as Portable Document Format (PDF) file failed.",
                  theException);
            }
            finally
            {
            }
        }

        /// <summary>
        /// Writes the current document's content directly as an XPS file at the chosen path.
        /// </summary>
        public void SaveXps()
        {
            try
            {
                SaveFileDialog mySaveFileDialog = CreateSaveFileDialog("XML Paper Specification (XPS) Files (*.xps)|*.xps");

                if (mySaveFileDialog.ShowDialog() == false) return;

                // Only a dialog result of false returns early before this write.
                FlowDocumentServer.SaveAsXpsFile(myDocumentList.Get(myDocumentHistory.Current.DocumentListIndex).Document.Content, mySaveFileDialog.FileName);
            }
            catch (Exception theException)
            {
                throw new GarralioToolException(
                  "Save document '" + myDocumentHistory.Current.DocumentTitle + "' as XML Paper Specification (XPS) file failed.",
                  theException);
            }
            finally
            {
            }
        }

        /// <summary>
        /// Builds a save dialog preset with filter, folder and suggested name; it throws if the
        /// user documents folder does not exist.
        /// </summary>
        private SaveFileDialog CreateSaveFileDialog(string theFilter)
        {
            SaveFileDialog mySaveFileDialog = null;

            try
            {
                // The folder is checked up front so the dialog is never opened on a missing
                // initial directory.
                if (Directory.Exists(PathProvider.Instance.UserDocumentsRootDirectoryPath) == false)
                    throw new GarralioToolException("User document directory '" + PathProvider.Instance.UserDocumentsRootDirectoryPath + " does not exist.");

                // build
                mySaveFileDialog = new SaveFileDialog();

                // filter
                mySaveFileDialog.Filter = theFilter;

                // set target directory
                mySaveFileDialog.InitialDirectory = PathProvider.Instance.UserDocumentsRootDirectoryPath;

                // suggest file name
                mySaveFileDialog.FileName = GetInitialFileName();

                // Restore the current directory to the previously selected directory
                // if the user has changed the current working directory for other purposes.
                mySaveFileDialog.RestoreDirectory = true;
            }
            catch (Exception theException)
            {
                // The directory check's own exception is also wrapped here, so callers see it as
                // inner exception.
                throw new GarralioToolException("Create a file save dialog failed.",
                  theException);
            }

            // Returned unopened; callers show it and read FileName.
            return mySaveFileDialog;
        }

        /// <summary>
        /// Suggests the current title with each colon replaced, for example "Training: Basics"
        /// becomes "Training -- Basics".
        /// </summary>
        private string GetInitialFileName()
        {
            // PDF file can not hold ':'
            return myDocumentHistory.Current.DocumentTitle.Replace(":", " --");
        }

      #endregion Save

        /// <summary>
        /// Converts the current FlowDocument to a fixed document and opens it in a new, activated
        /// XpsViewer window.
        /// </summary>
        public void View()
        {
            try
            {
                XpsViewer myXpsViewer = new XpsViewer();
                // The conversion uses the document behind the current history entry, as printing
                // and saving do.
                myXpsViewer.Document = XpsViewer.ConvertFlowDocumentToFixedDocument(myDocumentList.Get(myDocumentHistory.Current.DocumentListIndex).Document.Content);
                myXpsViewer.ShowActivated = true;
                myXpsViewer.Show();
            }
            catch (Exception theException)
            {
                // Conversion or window errors are rethrown with the current document's title.
                throw new GarralioToolException(
                  string.Format("View document '{0}' in XML Paper Specification (XPS) format failed.", myDocumentHistory.Current.DocumentTitle),
                  theException);
            }
        }
   }

   #endregion Public API
}
