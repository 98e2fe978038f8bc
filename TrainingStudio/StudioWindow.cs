/*
 * Runs the main window of a training studio: a selection tab, a definition tab and an optional
 * archive tab all read shared provider singletons and show their output in one embedded browser
 * control, myViewValleVanBrowser. Choosing a training in the story-books list loads it twice, once
 * into mySelectionTabTraining for read-only views and once into myDefinitionTabTraining, which the
 * definition tab changes and writes back to a per-user XML file. The archive tab moves whole
 * directories of "*--*.*" files between Archive\Trainings and Data-Archive\Trainings and rebuilds
 * its lists after every move. Each change on disk is followed by a provider reload and then a
 * rebind of the list boxes, because the lists read their items from the providers.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Markup;
using System.Windows.Media;
using System.Windows.Shapes;
using System.Xml;
using System.Xml.Schema;
using System.Xml.Linq;
using System.IO;
using System.Xml.Xsl;
using System.ComponentModel;
using Microsoft.Win32;
using System.Windows.Xps.Packaging;
using Drawing = System.Drawing;
 
namespace TorneNex.SymeLix
{
    public partial class StudioWindow : Window
    {
        #region Definitions & Declarations

        /// <summary>
        /// State of the scene panel: Add or Edit is set by the add and edit buttons and read by the
        /// take button's switch, and FinishSceneCreation puts it back to View. Pressing take while
        /// still in View reaches the switch's default branch, which throws.
        /// </summary>
        enum DefinitionMode { View, Add, Edit };

        /// <summary>
        /// Built in SetSelectionData from the selected item's DataFilePath and used only by the
        /// selection-tab view buttons. ResetSelectionData does not null it, so the view guard also
        /// checks that the list still has a selection.
        /// </summary>
        Training mySelectionTabTraining = null;
        /// <summary>
        /// A second Training loaded from the same file as the selection-tab instance, so sequence
        /// moves, adds, edits and removals change only this object until it is saved. It is null
        /// after ResetDefinitionData and is created empty by PrepareDefinitionTrainingSave or
        /// TakeAddedScene when a new training is started.
        /// </summary>
        Training myDefinitionTabTraining = null;
        DefinitionMode myDefinitionMode = DefinitionMode.View;
        /// <summary>
        /// Created only in InitializeArchive, which runs only when the archive tab is visible;
        /// every RefreshArchive method reads it, so those methods are reached only through the
        /// archive tab.
        /// </summary>
        TrainingsArchiveListProvider myArchiveListProvider = null;

        #endregion

        #region Constructors

        /// <summary>
        /// InitializeComponent has to run before Initialize, because Initialize binds and hides the
        /// named controls that it creates.
        /// </summary>
        public StudioWindow()
        {
            InitializeComponent( );
            Initialize( );
            this.WindowState = WindowState.Maximized;
        }

        #endregion

        #region Methods

        /// <summary>
        /// Reports an error by showing it as an "Exception" page in the browser control, not in a
        /// dialog box.
        /// </summary>
        public void HandleException( Exception theException )
        {
            myViewValleVanBrowser.Navigate( "Exception", theException );
        }

        /// <summary>
        /// Printing and the PDF and XPS menu items all act on whatever the browser control is
        /// currently showing.
        /// </summary>
        void myFilePrintMenuItem_Click( object theSender, RoutedEventArgs theEventArguments )
        {
            myViewValleVanBrowser.Print( );
        }

        void myFileSavePdfMenuItem_Click( object theSender, RoutedEventArgs theEventArguments )
        {
            myViewValleVanBrowser.SavePdf( );
        }

        void myFileSaveXpsMenuItem_Click( object theSender, RoutedEventArgs theEventArguments )
        {
            myViewValleVanBrowser.SaveXps( );
        }

        private void myFileExitMenuItem_Click( object theSender, RoutedEventArgs theEventArguments )
        {
            System.Windows.Application.Current.Shutdown( );
        }

        /// <summary>
        /// Sets a wait cursor while both data sources are reloaded from disk.
        /// </summary>
        void myDataReloadMenuItem_Click( object theSender, RoutedEventArgs theEventArguments )
        {
            Mouse.OverrideCursor = Cursors.Wait;
            // Medical records are reloaded first and the scene panel's story-book grid is refilled
            // right after, because that grid and its letter navigator are built from the study
            // list.
            MedicalRecordProvider.Instance.ReloadData( );            FillDefinitionScenePanelStoryBooksGrid( );
            TrainingsProvider.Instance.ReloadData( );            
            // Training data has just been reloaded, so both the selection list and the archive
            // user list are rebound to see the new items.
            InitializeSelectionTrainingsStoryBooksListBox( );            InitializeArchiveUserTrainingsStoryBooksListBox( );
            Mouse.OverrideCursor = null;
        }

        /// <summary>
        /// Loads one or more training files picked in a dialog that starts in the user trainings
        /// directory and shows only names matching "Fallsammlung--*.xml". Any failure, including
        /// one thrown while the files are added, is wrapped in a GarralioToolException.
        /// </summary>
        void myTrainingDataFilesLoadMenuItem_Click( object theSender, RoutedEventArgs theEventArguments )
        {
            System.Windows.Forms.OpenFileDialog aOpenFileDialog = new System.Windows.Forms.OpenFileDialog( );
            try
            {
                aOpenFileDialog.Filter = "SymeLix Trainings (Fallsammlung--*.xml)|Fallsammlung--*.xml";
                aOpenFileDialog.Multiselect = true;
                aOpenFileDialog.InitialDirectory = PathProvider.Instance.UserTrainingsRootDirectoryPath;
                aOpenFileDialog.RestoreDirectory = true;
                if ( aOpenFileDialog.ShowDialog( ) == System.Windows.Forms.DialogResult.OK )
                {
                    AddTrainingFileData( aOpenFileDialog.FileNames );
                }
            }
            catch ( Exception theException )
            {
                throw new GarralioToolException( "Import trainings from XML specification files failed.", theException );
            }
        }

        /// <summary>
        /// Works like the training loader, but offers "Fallbeispiel--*.xml" files and passes them
        /// to AddStudyFileData, which loads them as medical cases.
        /// </summary>
        void myStudyDataFilesLoadMenuItem_Click( object theSender, RoutedEventArgs theEventArguments )
        {
            System.Windows.Forms.OpenFileDialog aOpenFileDialog = new System.Windows.Forms.OpenFileDialog( );
            try
            {
                aOpenFileDialog.Filter = "SymeLix Fallbeispiele (Fallbeispiel--*.xml)|Fallbeispiel--*.xml";
                aOpenFileDialog.Multiselect = true;
                aOpenFileDialog.InitialDirectory = PathProvider.Instance.UserTrainingsRootDirectoryPath;
                aOpenFileDialog.RestoreDirectory = true;
                if ( aOpenFileDialog.ShowDialog( ) == System.Windows.Forms.DialogResult.OK )
                {
                    AddStudyFileData( aOpenFileDialog.FileNames );
                }
            }
            catch ( Exception theException )
            {
                throw new GarralioToolException( "Import studies from XML specification files failed.", theException );
            }
        }
 
        void myHelpImpressumMenuItem_Click( object theSender, RoutedEventArgs theEventArguments )
        {
            // The "XhtmlFilePath::" prefix tells the browser to show a local XHTML file; the path
            // is relative to the working directory.
            myViewValleVanBrowser.Navigate( "XhtmlFilePath::Data\\Documents\\Text\\Impressum.xhtml" );
        }
        /// <summary>
        /// In Full mode columns 0 and 1 shrink to zero pixels, so column 2 takes the whole width;
        /// any other mode gives columns 0 and 2 one equal star share each, with a 3-pixel column
        /// between them.
        /// </summary>
        void myValleVanBrowserUserControl_ViewModeChanged( object sender, RoutedPropertyChangedEventArgs<ValleVanBrowser.ValleVanBrowserViewMode> theEventArguments )
        {
            if ( theEventArguments.NewValue == ValleVanBrowser.ValleVanBrowserViewMode.Full )
            {
                myWorkPlaneGrid.ColumnDefinitions[0].Width = new GridLength( 0, GridUnitType.Pixel );
                myWorkPlaneGrid.ColumnDefinitions[1].Width = new GridLength( 0, GridUnitType.Pixel );
                myWorkPlaneGrid.ColumnDefinitions[2].Width = new GridLength( 1, GridUnitType.Star );
            }
            else
            {
                myWorkPlaneGrid.ColumnDefinitions[0].Width = new GridLength( 1, GridUnitType.Star );
                myWorkPlaneGrid.ColumnDefinitions[1].Width = new GridLength( 3, GridUnitType.Pixel );
                myWorkPlaneGrid.ColumnDefinitions[2].Width = new GridLength( 1, GridUnitType.Star );
            }
        }
        /// <summary>
        /// The order matters: InitializeEdition has to run before the archive check, because it is
        /// the only code here that makes the archive tab visible.
        /// </summary>
        void Initialize( )
        {
            MedicalRecordProvider.Instance.LoadData( );            InitializeEdition( );
            InitializeBrowser( );
            InitializeSelection( );
            InitializeFind( );
            InitializeDefinition( );
            // In any edition that is not an administrator edition the archive tab stays as the
            // XAML defines it and myArchiveListProvider is never created.
            if ( myArchivTabItem.Visibility == Visibility.Visible ) InitializeArchive( );
        }

        void InitializeEdition( )
        {
            // Configuration.xml is read from the working directory and must contain an Edition
            // element, or the next line throws a NullReferenceException.
            XElement aConfiguration = XElement.Load( "Configuration.xml" );
            // Any Edition value that begins with "Administrator" hides the trainer data menu and
            // shows the administrator data menu and the archive tab; any other value keeps the
            // XAML defaults.
            if ( aConfiguration.Element( "Edition" ).Value.StartsWith( "Administrator" ) )
            {                myTrainerDataMenuItem.Visibility = Visibility.Collapsed;                myAdministratorDataMenuItem.Visibility = Visibility.Visible;                myArchivTabItem.Visibility = Visibility.Visible;            }        }                void InitializeBrowser( )        {            myViewValleVanBrowser.Initialize( "TrainingStudio" );
        }

        void InitializeSelection( )
        {
            InitializeSelectionTrainingsStoryBooksListBox( );
            InitializeSelectionQualificationListBox( );
        }
         /// <summary>
         /// Binds the training list to the provider's title items and sorts them by the text of
         /// each item's Title child; "Element[Title].Value" is a binding path through XElement's
         /// Element indexer.
         /// </summary>
         void InitializeSelectionTrainingsStoryBooksListBox( )
        {
            myTrainingsStoryBooksListBox.ItemsSource = TrainingsListProvider.TitleItems;
            ICollectionView aView = CollectionViewSource.GetDefaultView( myTrainingsStoryBooksListBox.ItemsSource );
            aView.SortDescriptions.Add( new SortDescription( "Element[Title].Value", ListSortDirection.Ascending ) );
        }

        void InitializeSelectionQualificationListBox( )
        {
            myQualificationListBox.ItemsSource = QualificationListProvider.TitleItems;
            // Starts with the item at index 2 selected, so the qualification-dependent views
            // always get a title without the user choosing one first.
            myQualificationListBox.SelectedIndex = 2;  
        }
        void InitializeFind( )
        {        }

        #region Definition Initialization

        void InitializeDefinition( )
        {
            InitializeDefinitionScenePanel( );
        }

        void InitializeDefinitionScenePanel( )
        {
            InitializeLateralityListBox( );
            InitializeStressFactorsListBox( );
        }

        /// <summary>
        /// Starts with laterality item 1 selected and gives the scene summary box an empty
        /// document.
        /// </summary>
        void InitializeLateralityListBox( )
        {
            myDefinitionScenePanelLateralityListBox.ItemsSource = LateralityListProvider.TitleItems;
            myDefinitionScenePanelLateralityListBox.SelectedIndex = 1;
            myDefinitionScenePanelRichTextBox.Document = new FlowDocument( );
        }

        /// <summary>
        /// Sorts stress factors by DisplayClass first and by Title second, and groups them by
        /// DisplayClass, so each group header comes up once, in alphabetical order, with its
        /// factors sorted inside it. ResetDefinitionScenePanelControls and the reset text block
        /// call this again to return the list to its bound state.
        /// </summary>
        void InitializeStressFactorsListBox( )
        {
            myDefinitionScenePanelStressFactorsListBox.ItemsSource = StressFactorListProvider.TitleItems;
            ICollectionView aView = CollectionViewSource.GetDefaultView( myDefinitionScenePanelStressFactorsListBox.ItemsSource );
            aView.SortDescriptions.Add( new SortDescription( "Element[DisplayClass].Value", ListSortDirection.Ascending ) );
            aView.SortDescriptions.Add( new SortDescription( "Element[Title].Value", ListSortDirection.Ascending ) );
            aView.GroupDescriptions.Add( new PropertyGroupDescription( "Element[DisplayClass].Value" ) );
        }

        #endregion

        #endregion // Methods

        #region Intraface User Data
        /// <summary>
        /// Rebinds the training list and selects the item whose DataFilePath equals the given path
        /// by exact string comparison, so the path must have the same form the provider stored.
        /// Items without a DataFilePath are skipped, and if several match, the last one wins.
        /// Setting SelectedItem raises SelectionChanged, which reloads both the selection and the
        /// definition panels for that training.
        /// </summary>
        void ReinitializeSelectionTrainingsStoryBooksListBox( string theTrainingFilePath )
        {
            InitializeSelectionTrainingsStoryBooksListBox( );
            foreach ( XElement aItem in myTrainingsStoryBooksListBox.Items )
            {
                if ( 
                        aItem.Element( "DataFilePath" ) != null 
                     && aItem.Element( "DataFilePath" ).Value == theTrainingFilePath 
                   ) myTrainingsStoryBooksListBox.SelectedItem = aItem;
            }
        }
        /// <summary>
        /// Expects at least one path. With several paths the list is only rebound; with exactly
        /// one, that file's entry is also selected, whether or not the file was accepted as a
        /// training.
        /// </summary>
        void InitializeDefinitionTrainingsStoryBooksListBox( string[] theTrainingFilePathList )
        {
            if ( theTrainingFilePathList.Length > 1 )
            {
                InitializeSelectionTrainingsStoryBooksListBox( );
            }
            else
            {
                ReinitializeSelectionTrainingsStoryBooksListBox( theTrainingFilePathList[ 0 ] );
            }
        }
        #endregion

        #region Intraface Archive Data
        void InitializeArchive( )
        {
            myArchiveListProvider = new TrainingsArchiveListProvider( );
            // The archive lists, shift buttons and archive trainings are refreshed before the user
            // training list is bound.
            RefreshArchiveArchiveControls( );            InitializeArchiveUserTrainingsStoryBooksListBox( );
        }

        /// <summary>
        /// Shows only the user's own trainings, sorted by Title the same way as the selection list.
        /// </summary>
        void InitializeArchiveUserTrainingsStoryBooksListBox( )        {            myArchiveUserTrainingsStoryBooksListBox.ItemsSource = TrainingsListProvider.UserTitleItems;            ICollectionView aView = CollectionViewSource.GetDefaultView( myArchiveUserTrainingsStoryBooksListBox.ItemsSource );            aView.SortDescriptions.Add( new SortDescription( "Element[Title].Value", ListSortDirection.Ascending ) );        }

        /// <summary>
        /// Each of the four shift buttons changes the files on disk first and then calls
        /// RefreshArchiveArchiveControls, so both lists and the button states follow the new
        /// directory contents.
        /// </summary>
        void myArchiveAddAllDataButton_Click( object sender, RoutedEventArgs e )
        {
            CopyAllDataDirectorysFromArchiveToDataArchive( );
            RefreshArchiveArchiveControls( );
        }

        void myArchiveAddSelectedDataButton_Click( object sender, RoutedEventArgs e )
        {
            CopySelectedDataDirectorysFromArchiveToDataArchive( );
            RefreshArchiveArchiveControls( );
        }

        void myArchiveRemoveSelectedDataButton_Click( object sender, RoutedEventArgs e )
        {
            RemoveSelectedDataDirectorysFromDataArchive( );
            RefreshArchiveArchiveControls( );
        }

        void myArchiveRemoveAllDataButton_Click( object sender, RoutedEventArgs e )
        {
            EmptyDataArchive( );
            RefreshArchiveArchiveControls( );
        }

        /// <summary>
        /// A left click on the pooled list clears the selection of its outer item panels.
        /// </summary>
        void myArchivePooledListBox_MouseLeftButtonDown( object sender, MouseButtonEventArgs e )
        {
            myArchivePooledListBox.SelectedItems.Clear( );
        }

        /// <summary>
        /// Same clearing for the used list.
        /// </summary>
        void myArchiveUsedListBox_MouseLeftButtonDown( object sender, MouseButtonEventArgs e )
        {
            myArchiveUsedListBox.SelectedItems.Clear( );
        }

        /// <summary>
        /// Attached to each item panel in GetArchiveListBoxItem; leaving any panel clears the outer
        /// selection in both lists.
        /// </summary>
        void ArchiveListBoxItemPanel_MouseLeave( object sender, MouseEventArgs e )
        {
            myArchivePooledListBox.SelectedItems.Clear( );
            myArchiveUsedListBox.SelectedItems.Clear( );
        }

        /// <summary>
        /// The sender is the inner file list inside an item's expander. A click that selected
        /// nothing leaves SelectedItem null and is ignored; otherwise the file becomes the only
        /// selected file in both archive lists and its summary opens in the browser.
        /// </summary>
        void myArchiveFileListBox_MouseLeftButtonUp( object theSender, MouseButtonEventArgs e )
        {
            ListBoxItem anArchiveTrainingDataDirectoryListBoxItem = ( theSender as ListBox ).SelectedItem as ListBoxItem;
            if ( anArchiveTrainingDataDirectoryListBoxItem == null ) return;
            SetArchiveFileListBoxesSelection( anArchiveTrainingDataDirectoryListBoxItem );
            ShowFileDataSummary( GetArchiveFileListBoxItemFileInfo( anArchiveTrainingDataDirectoryListBoxItem ) );
        }

        void ArchiveListBoxItemPanelCaption_MouseDown( object theSender, MouseButtonEventArgs e )
        {
            // Drags the header text, which is the data directory name, as plain string data; the
            // drop handlers use that string as the directory name.
            DragDrop.DoDragDrop( theSender as TextBlock, ( theSender as TextBlock ).Text, DragDropEffects.Move );
        }
 
        /// <summary>
        /// Accepts any string payload, so a directory dragged from either list can be dropped here.
        /// </summary>
        void myArchivePooledListBox_DragOver( object sender, DragEventArgs theEventArguments )
        {
            theEventArguments.Effects = DragDropEffects.None;
            if ( theEventArguments.Data.GetData( DataFormats.StringFormat ) != null )
                theEventArguments.Effects = DragDropEffects.Move;
            theEventArguments.Handled = true;
        }

        void myArchivePooledListBox_Drop( object sender, DragEventArgs theEventArguments )
        {
            // Dropping on the pooled list removes the directory from Data-Archive. A directory
            // dragged from the pooled list itself has no copy there, so the removal returns early
            // and only the refresh runs.
            RemoveDataDirectoryFromDataArchive( theEventArguments.Data.GetData( DataFormats.StringFormat ) as string );
            RefreshArchiveArchiveControls( );
        }

        void myArchiveUsedListBox_DragOver( object sender, DragEventArgs theEventArguments )
        {
            // Same acceptance rule as the pooled list.
            theEventArguments.Effects = DragDropEffects.None;
            if ( theEventArguments.Data.GetData( DataFormats.StringFormat ) != null )
                theEventArguments.Effects = DragDropEffects.Move;
            theEventArguments.Handled = true;
        }

        void myArchiveUsedListBox_Drop( object sender, DragEventArgs theEventArguments )
        {
            // Dropping on the used list copies the directory from Archive into Data-Archive and
            // overwrites files that are already there, so dropping a used item back onto the used
            // list copies it again.
            CopyDataDirectoryFromArchiveToDataArchive( theEventArguments.Data.GetData( DataFormats.StringFormat ) as string );
            RefreshArchiveArchiveControls( );
        }

        void myUserTrainingDataFileNameTextBox_MouseDown( object sender, MouseButtonEventArgs e )
        {
            // Shows the user training file whose full path is kept in the text box Tag as an XML
            // tree.
            myViewValleVanBrowser.Navigate( "XmlTree", XElement.Load( ( string ) myUserTrainingDataFileNameTextBox.Tag ) , null );
        }
        #region Definition Trainings Data File Management

        /// <summary>
        /// Deletes the chosen user training file and then reloads user data and rebinds both lists
        /// that show user trainings; the finally block clears the wait cursor even when the delete
        /// throws.
        /// </summary>
        void myArchiveUserDeleteButton_Click( object sender, RoutedEventArgs e )
        {
            try
            {
                Mouse.OverrideCursor = Cursors.Wait;
                RemoveUserTrainingDataFile( ( string ) myUserTrainingDataFileNameTextBox.Tag );
                TrainingsProvider.Instance.ReloadUserData( );
                InitializeArchiveUserTrainingsStoryBooksListBox( );
                InitializeSelectionTrainingsStoryBooksListBox( );
            }
            finally
            {
                Mouse.OverrideCursor = null;
            }
        }

        /// <summary>
        /// Same dialog setup as the training load menu, but the chosen files are copied into the
        /// user trainings data directory rather than loaded in place.
        /// </summary>
        void myArchiveUserImportButton_Click( object sender, RoutedEventArgs e )
        {
            System.Windows.Forms.OpenFileDialog aOpenFileDialog = new System.Windows.Forms.OpenFileDialog( );
            try
            {
                aOpenFileDialog.Filter = "SymeLix Trainings (Fallsammlung--*.xml)|Fallsammlung--*.xml";
                aOpenFileDialog.Multiselect = true;
                aOpenFileDialog.InitialDirectory = PathProvider.Instance.UserTrainingsRootDirectoryPath;
                aOpenFileDialog.RestoreDirectory = true;
                if ( aOpenFileDialog.ShowDialog( ) == System.Windows.Forms.DialogResult.OK )
                {
                    ImportTrainings( aOpenFileDialog.FileNames );
                }
            }
            catch ( Exception theException )
            {
                throw new GarralioToolException( "Import trainings from XML specification files failed.", theException );
            }
        }

        /// <summary>
        /// Export needs two confirmations: the files chosen from the user trainings data directory
        /// and then a target folder. Cancelling either dialog exports nothing.
        /// </summary>
        void myArchiveUserExportButton_Click( object sender, RoutedEventArgs e )
        {
            System.Windows.Forms.OpenFileDialog aOpenFileDialog = new System.Windows.Forms.OpenFileDialog( );
            System.Windows.Forms.FolderBrowserDialog aFolderBrowserDialog = new System.Windows.Forms.FolderBrowserDialog( );
            try
            {
                aOpenFileDialog.Filter = "SymeLix Trainings (Fallsammlung--*.xml)|Fallsammlung--*.xml";
                aOpenFileDialog.Multiselect = true;
                aOpenFileDialog.InitialDirectory = TrainingsProvider.Instance.UserTrainingsDataRootDirectoryPath;
                aOpenFileDialog.RestoreDirectory = true;
                if ( aOpenFileDialog.ShowDialog( ) == System.Windows.Forms.DialogResult.OK )
                {
                    aFolderBrowserDialog.ShowNewFolderButton = true;
                    aFolderBrowserDialog.RootFolder = Environment.SpecialFolder.MyComputer;
                    if ( aFolderBrowserDialog.ShowDialog( ) == System.Windows.Forms.DialogResult.OK )
                    {
                        ExportTrainings( aFolderBrowserDialog.SelectedPath, aOpenFileDialog.FileNames );
                    }
                }
            }
            catch ( Exception theException )
            {
                throw new GarralioToolException( "Export trainings to XML specification files failed.", theException );
            }
        }

        /// <summary>
        /// The files are copied first, and only then is user data reloaded and both lists rebound,
        /// so the new trainings appear at once.
        /// </summary>
        void ImportTrainings( string[] theSpecificationFilePaths )
        {
            CopyImportData( theSpecificationFilePaths );
            TrainingsProvider.Instance.ReloadUserData( );
            InitializeArchiveUserTrainingsStoryBooksListBox( );
            InitializeSelectionTrainingsStoryBooksListBox( );
        }

        /// <summary>
        /// Copies each file by its bare name into the user trainings data root and overwrites a
        /// file of the same name. For example, "C:\in\Fallsammlung--X.xml" becomes
        /// "&lt;root&gt;/Fallsammlung--X.xml".
        /// </summary>
        void CopyImportData( string[] theSpecificationFilePaths )
        {
            foreach ( string aSpecificationFilePath in theSpecificationFilePaths )
            {
                FileInfo anInputFileInfo = new FileInfo( aSpecificationFilePath );
                File.Copy (
                             anInputFileInfo.FullName
                           , string.Format( "{0}/{1}", TrainingsProvider.Instance.UserTrainingsDataRootDirectoryPath, anInputFileInfo.Name )
                           , true
                          );
            }
        }

        void ExportTrainings( string theTargetDirectory, string[] theSpecificationFilePaths )
        {
            CopyExportData( theTargetDirectory, theSpecificationFilePaths );
        }

        /// <summary>
        /// Same copy rule as the import, with the chosen folder as the target; existing files of
        /// the same name are overwritten.
        /// </summary>
        void CopyExportData( string theTargetDirectory, string[] theSpecificationFilePaths )
        {
            foreach ( string aSpecificationFilePath in theSpecificationFilePaths )
            {
                FileInfo anInputFileInfo = new FileInfo( aSpecificationFilePath );
                File.Copy (
                             anInputFileInfo.FullName
                           , string.Format( "{0}/{1}", theTargetDirectory, anInputFileInfo.Name )
                           , true
                          );
            }
        }

        #endregion

        #region Private Member

        /// <summary>
        /// A path with no file behind it is a silent no-op; any failure while checking or deleting
        /// is rethrown with the path in the message.
        /// </summary>
        void RemoveUserTrainingDataFile ( string theUserTrainingDataFilePath )
        {
            try
            {
                if ( File.Exists ( theUserTrainingDataFilePath ) )
                    File.Delete ( theUserTrainingDataFilePath );
            }
            catch ( Exception theException )
            {
                string anErrorInfo = string.Format ( "Remove user training data file '{0}' failed.", theUserTrainingDataFilePath );
                throw new GarralioToolException ( anErrorInfo, theException );
            }
        }

        /// <summary>
        /// Each archive list item is a StackPanel laid out by GetArchiveListBoxItem: child 0 is the
        /// check box and child 1 an Expander whose TextBlock header holds the directory name. These
        /// casts depend on that layout.
        /// </summary>
        void CopyAllDataDirectorysFromArchiveToDataArchive( )
        {
            foreach ( StackPanel ArchiveItem in myArchivePooledListBox.Items )
            {
                CopyDataDirectoryFromArchiveToDataArchive (
                                ( ( ( ArchiveItem.Children[ 1 ] as Expander ).Header ) as TextBlock ).Text
                          );
            }
        }

        void CopySelectedDataDirectorysFromArchiveToDataArchive( )
        {
            foreach ( StackPanel ArchiveItem in myArchivePooledListBox.Items )
            {
                // IsChecked.Value is read directly; these check boxes are created as plain
                // two-state boxes, so their value starts out false and is never null.
                if ( ( ArchiveItem.Children[ 0 ] as CheckBox ).IsChecked.Value )
                {
                    CopyDataDirectoryFromArchiveToDataArchive (
                                    ( ( ( ArchiveItem.Children[ 1 ] as Expander ).Header ) as TextBlock ).Text
                              );
                }
            }
        }

        void RemoveSelectedDataDirectorysFromDataArchive( )
        {
            // Removes only the checked directories of the used list.
            foreach ( StackPanel ArchiveItem in myArchiveUsedListBox.Items )
            {
                if ( ( ArchiveItem.Children[ 0 ] as CheckBox ).IsChecked.Value )
                {
                    RemoveDataDirectoryFromDataArchive (
                                    ( ( ( ArchiveItem.Children[ 1 ] as Expander ).Header ) as TextBlock ).Text
                              );
                }
            }
        }

        void EmptyDataArchive( )
        {
            // Removes every directory listed in the used list, checked or not.
            foreach ( StackPanel ArchiveItem in myArchiveUsedListBox.Items )
            {
                RemoveDataDirectoryFromDataArchive (
                                ( ( ( ArchiveItem.Children[ 1 ] as Expander ).Header ) as TextBlock ).Text
                          );
            }
        }

        /// <summary>
        /// Paths are relative to the working directory: files come from
        /// Archive\Trainings\&lt;name&gt; and go to Data-Archive\Trainings\&lt;name&gt;, which is
        /// created when missing. Only top-level files whose names contain "--" are copied, with
        /// overwrite; for example "Fallsammlung--X.xml" is copied and "notes.txt" is not.
        /// </summary>
        void CopyDataDirectoryFromArchiveToDataArchive( string theDataDirectoryName )
        {
            string aDataArchiveDirectoryPath = string.Format( @"Archive\Trainings\{0}", theDataDirectoryName );
            string anDataDirectoryPath = string.Format( @"Data-Archive\Trainings\{0}", theDataDirectoryName );
            if ( ! Directory.Exists ( anDataDirectoryPath ) ) Directory.CreateDirectory ( anDataDirectoryPath );
            foreach ( string aFilePath in Directory.GetFiles ( aDataArchiveDirectoryPath, "*--*.*", SearchOption.TopDirectoryOnly ) )
            {
                string aFileName = System.IO.Path.GetFileName( aFilePath );
                File.Copy (
                                string.Format( @"{0}\{1}", aDataArchiveDirectoryPath, aFileName ),
                                string.Format( @"{0}\{1}", anDataDirectoryPath, aFileName ),
                                true
                          );
            }
        }

        /// <summary>
        /// A directory that does not exist is ignored. Only its "*--*.*" files are deleted, and the
        /// directory delete that follows is not recursive, so it throws if any other file or a
        /// subdirectory is left.
        /// </summary>
        void RemoveDataDirectoryFromDataArchive( string theDataDirectoryName )
        {
            string anDataDirectoryPath = string.Format( @"Data-Archive\Trainings\{0}", theDataDirectoryName );
            if ( ! Directory.Exists ( anDataDirectoryPath ) ) return;
            foreach ( string aFilePath in Directory.GetFiles ( anDataDirectoryPath, "*--*.*", SearchOption.TopDirectoryOnly ) )
            {
                File.Delete ( aFilePath );
            }
            Directory.Delete ( anDataDirectoryPath );
        }

        /// <summary>
        /// Both lists are rebuilt before the shift buttons, because the buttons are enabled from
        /// the list counts; archive trainings are then reloaded and the selection list is rebound.
        /// </summary>
        void RefreshArchiveArchiveControls( )
        {
            RefreshArchivePooledListBox( );
            RefreshArchiveUsedListBox( );
            RefreshArchiveShiftButtons( );
            TrainingsProvider.Instance.ReloadArchiveData( );
            InitializeSelectionTrainingsStoryBooksListBox( );
        }

        void RefreshArchivePooledListBox( )
        {
            // Cleared and rebuilt from the provider's pool items every time, so the check box
            // state from before the refresh is lost.
            myArchivePooledListBox.Items.Clear( );
            foreach ( XElement anItemData in myArchiveListProvider.PoolItems )
            {
                myArchivePooledListBox.Items.Add ( GetArchiveListBoxItem ( anItemData ) );
            }
        }

        void RefreshArchiveUsedListBox( )
        {
            // Same rebuild for the items in use.
            myArchiveUsedListBox.Items.Clear( );
            foreach ( XElement anItemData in myArchiveListProvider.UsedItems )
            {
                myArchiveUsedListBox.Items.Add ( GetArchiveListBoxItem ( anItemData ) );
            }
        }

        void RefreshArchiveShiftButtons( )
        {
            // Add buttons work only when the pooled list has entries and remove buttons only when
            // the used list has entries; each "all" button follows its "selected" twin.
            myArchiveAddSelectedDataButton.IsEnabled = myArchivePooledListBox.Items.Count == 0 ? false : true;            myArchiveAddAllDataButton.IsEnabled = myArchiveAddSelectedDataButton.IsEnabled;
            myArchiveRemoveSelectedDataButton.IsEnabled = myArchiveUsedListBox.Items.Count == 0 ? false : true;            myArchiveRemoveAllDataButton.IsEnabled = myArchiveRemoveSelectedDataButton.IsEnabled;
        }

        /// <summary>
        /// The order of the two Add calls fixes the child indices that the other archive methods
        /// rely on: the check box at 0 and the expander at 1.
        /// </summary>
        StackPanel GetArchiveListBoxItem( System.Xml.Linq.XElement theItemData )
        {
            StackPanel anListBoxItemStackPanel = new StackPanel( );
            anListBoxItemStackPanel.Orientation = Orientation.Horizontal;
            anListBoxItemStackPanel.MouseLeave += new MouseEventHandler( ArchiveListBoxItemPanel_MouseLeave );
            anListBoxItemStackPanel.Children.Add( GetArchiveListBoxItemCheckBox( ) );
            anListBoxItemStackPanel.Children.Add( GetArchiveListBoxItemExpander( theItemData ) );
            return anListBoxItemStackPanel;
        }

        CheckBox GetArchiveListBoxItemCheckBox( )
        {
            return new CheckBox( );
        }

        Expander GetArchiveListBoxItemExpander( XElement theItemData )
        {
            Expander anExpander = new Expander( );
            anExpander.Header = GetArchiveListBoxItemExpanderHeader( theItemData );
            anExpander.Content = GetArchiveListBoxItemExpanderContent( theItemData );
            return anExpander;
        }

        TextBlock GetArchiveListBoxItemExpanderHeader( XElement theItemData )
        {
            TextBlock anExpanderHeaderTextBlock = new TextBlock( );
            // The item's Name attribute must exist; it becomes the directory name used for every
            // copy, delete and path lookup.
            anExpanderHeaderTextBlock.Text = theItemData.Attribute( "Name" ).Value;
            anExpanderHeaderTextBlock.MouseDown += new MouseButtonEventHandler( ArchiveListBoxItemPanelCaption_MouseDown );
            return anExpanderHeaderTextBlock;
        }

        /// <summary>
        /// Lists one entry per File child, showing its Name attribute, indented 30 pixels. An item
        /// with no File children gives an empty inner list.
        /// </summary>
        ListBox GetArchiveListBoxItemExpanderContent( XElement theItemData )
        {
            ListBox anExpanderContentListBox = new ListBox( );
            anExpanderContentListBox.BorderBrush = null;
            anExpanderContentListBox.Margin = new Thickness( 30, 0, 0, 0 );
            anExpanderContentListBox.MouseLeftButtonUp += new MouseButtonEventHandler( myArchiveFileListBox_MouseLeftButtonUp );
            foreach ( XElement aFileData in theItemData.Elements ( "File" ) )
            {
                TextBlock anExpanderContentListBoxItemContent = new TextBlock( );
                anExpanderContentListBoxItemContent.Text = aFileData.Attribute ( "Name" ).Value;
                ListBoxItem anExpanderContentListBoxItem = new ListBoxItem( );
                anExpanderContentListBoxItem.Content = anExpanderContentListBoxItemContent;
                anExpanderContentListBox.Items.Add ( anExpanderContentListBoxItem );
            }
            return anExpanderContentListBox;
        }

        void SetArchiveFileListBoxesSelection( ListBoxItem theNewSelectedItem )
        {
            // Every inner file list keeps its own selection, so all of them in both archive lists
            // are cleared before the new file is marked.
            ResetArchiveFileListBoxSelections ( myArchivePooledListBox );
            ResetArchiveFileListBoxSelections ( myArchiveUsedListBox );
            theNewSelectedItem.IsSelected = true;
        }

        void ResetArchiveFileListBoxSelections ( ListBox aArchiveListBox )
        {
            foreach ( StackPanel TrainingDataDirectory in aArchiveListBox.Items )
            {
                foreach ( ListBoxItem TrainingDataFile in ( ( TrainingDataDirectory.Children[ 1 ] as Expander ).Content as ListBox ).Items )
                {
                    TrainingDataFile.IsSelected = false;
                }
            }
        }

        FileInfo GetArchiveFileListBoxItemFileInfo( ListBoxItem theListBoxItem )
        {
            // Walks up the logical parents, from the file item through the inner list, the
            // expander and the item panel to the outer list, and takes the root from that list's
            // name: Archive/Trainings for the pooled list and Data-Archive/Trainings otherwise.
            string aRootDirectory = (( ( ( theListBoxItem.Parent as ListBox ).Parent as Expander ).Parent as StackPanel ).Parent as ListBox ).Name == myArchivePooledListBox.Name ? "Archive/Trainings" : "Data-Archive/Trainings";
            string aDataDirectory = ( ( ( theListBoxItem.Parent as ListBox ).Parent as Expander ).Header as TextBlock ).Text;
            string aDataFileName = ( theListBoxItem.Content as TextBlock ).Text;

            // For a file "Fallbeispiel--A.xml" under directory "T1" in the used list this gives
            // "Data-Archive/Trainings\T1\Fallbeispiel--A.xml", relative to the working directory.
            FileInfo aFileInfo = new FileInfo( string.Format( @"{0}\{1}\{2}", aRootDirectory, aDataDirectory, aDataFileName ) );

            return aFileInfo;
        }

        void ShowFileDataSummary( FileInfo theFileInfo )
        {
            // The extension is tested first, so "Fallbeispiel--A.xhtml" is shown as XHTML. XML
            // study and training files are rendered through their own summary XSLT, chosen by name
            // prefix, and any other file throws a NotImplementedException.
            if ( theFileInfo.Extension == ".xhtml" )
            {
                myViewValleVanBrowser.Navigate( string.Format( "XhtmlFilePath::{0}", theFileInfo.FullName ) );
            }
            else if ( theFileInfo.Name.StartsWith( "Fallbeispiel--" ) )
            {
                myViewValleVanBrowser.Navigate( "XmlData", XElement.Load( theFileInfo.FullName ), new FileInfo ( @"Data\Xslt\StudySummary-Xaml.xslt" ) );
            }
            else if ( theFileInfo.Name.StartsWith( "Fallsammlung--" ) )
            {
                myViewValleVanBrowser.Navigate( "XmlData", XElement.Load( theFileInfo.FullName ), new FileInfo ( @"Data\Xslt\TrainingSummary-Xaml.xslt" ) );
            }
            else
            {
                throw new NotImplementedException( string.Format( "Show File Data Summary of file '{0}' failed. File Type is not supported.", theFileInfo.FullName ) );
            }
        }

        #endregion // Intraface Archive Data

        #region Intraface Selection

        /// <summary>
        /// Both panels are cleared first, so deselecting a training, for example by setting
        /// SelectedIndex to -1, leaves them empty; a real selection fills both from the same item.
        /// </summary>
        void myTrainingsStoryBooksListBox_SelectionChanged( object sender, SelectionChangedEventArgs e )
        {
            ResetSelectionData( );
            ResetDefinitionData( );
            if ( myTrainingsStoryBooksListBox.SelectedItem != null )
            {
                SetSelectionData( myTrainingsStoryBooksListBox.SelectedItem as XElement );
                SetDefinitionData( myTrainingsStoryBooksListBox.SelectedItem as XElement );
            }
        }

        /// <summary>
        /// Offers a copy only when at least one dropped file starts with "Fallsammlung--" and has
        /// the extension ".xml"; the extension test is case-sensitive, so ".XML" alone is refused.
        /// </summary>
        void myTrainingsStoryBooksListBox_DragOver( object sender, DragEventArgs theEventArguments )
        {
            theEventArguments.Effects = DragDropEffects.None;
            if ( theEventArguments.Data.GetData( DataFormats.FileDrop ) != null )
            {
                foreach ( string TrainingDataFilePath in theEventArguments.Data.GetData( DataFormats.FileDrop ) as string[] )
                {
                    FileInfo aFileInfo =  new FileInfo( TrainingDataFilePath );
                    if ( aFileInfo.Name.StartsWith( "Fallsammlung--" ) && aFileInfo.Extension == ".xml" )
                    {
                        theEventArguments.Effects = DragDropEffects.Copy;
                        break;
                    }
                }
            }
            theEventArguments.Handled = true;
        }

        void myTrainingsStoryBooksListBox_Drop( object sender, DragEventArgs theEventArguments )
        {
            // Passes every dropped path on; AddTrainingFileData filters the names again and
            // ignores a null array when the drop carried no file list.
            AddTrainingFileData( theEventArguments.Data.GetData( DataFormats.FileDrop ) as string[] );
        }

        /// <summary>
        /// Shows the training file as an XML tree and then starts a file drag of the same file;
        /// DoDragDrop runs until that drag ends.
        /// </summary>
        void myTrainingDataFileNameTextBlock_MouseDown( object sender, System.Windows.RoutedEventArgs e )
        {
            ViewDataFile( );
            EnableDataFileDragDrop( );
        }

        void myTrainingInformationFileNameTextBlock_MouseDown( object sender, System.Windows.RoutedEventArgs e )
        {
            myViewValleVanBrowser.Navigate( string.Format( "XhtmlFilePath::{0}", ( string ) myTrainingInformationFileNameTextBlock.Tag ) );
        }

        void mySequencesStoryBooksListBox_SelectionChanged( object sender, SelectionChangedEventArgs e )
        {
            // Shows nothing when no sequence is selected or the item's Type attribute is "Error";
            // every item must carry a Type attribute for this test.
            if ( mySequencesStoryBooksListBox.SelectedIndex != -1 && ( mySequencesStoryBooksListBox.SelectedItem as XElement ).Attribute( "Type" ).Value != "Error" )
            {
                // The description is turned into XAML text by DocumentTransformer and parsed back
                // into a FlowDocument; a result that is not a FlowDocument becomes null through
                // the "as" cast.
                XElement aSceneSequenceDescription = mySelectionTabTraining.CreateSceneSequenceDescription( mySequencesStoryBooksListBox.SelectedIndex );
                StringWriter aWriter = DocumentTransformer.GetSequenceDescriptionXamlStringWriter( aSceneSequenceDescription );
                string anXaml = aWriter.ToString( );
                StringReader aStringReader = new StringReader( anXaml );
                XmlReader anXmlReader = XmlReader.Create( aStringReader );
                FlowDocument anFlowDocument = XamlReader.Load( anXmlReader ) as FlowDocument;
                mySequenceDescriptionRichTextBox.Document = anFlowDocument;
            }
            else
            {
                mySequenceDescriptionRichTextBox.Document = new FlowDocument( );
            }
        }

        void myScriptsButton_Click( object sender, System.Windows.RoutedEventArgs e )
        {
            // Every view button except data pages passes the selected qualification's Title as its
            // third argument; the index-2 preselection normally gives it a value.
            if ( IsViewSelectionActionOperable ( ) ) myViewValleVanBrowser.Navigate( "TrainingScripts", mySelectionTabTraining, ( myQualificationListBox.SelectedItem as XElement ).Element( "Title" ).Value );
        }

        void myDataPagesButton_Click( object sender, System.Windows.RoutedEventArgs e )
        {
            if ( IsViewSelectionActionOperable() )  myViewValleVanBrowser.Navigate( "TrainingDataPages", mySelectionTabTraining, null );
        }

        void myCallSheetsButton_Click( object sender, System.Windows.RoutedEventArgs e )
        {
            if ( IsViewSelectionActionOperable() )  myViewValleVanBrowser.Navigate( "TrainingCallSheets", mySelectionTabTraining, ( myQualificationListBox.SelectedItem as XElement ).Element( "Title" ).Value );
        }

        void myProcessingsButton_Click( object sender, System.Windows.RoutedEventArgs e )
        {
            if ( IsViewSelectionActionOperable() )  myViewValleVanBrowser.Navigate( "TrainingProcessings", mySelectionTabTraining, ( myQualificationListBox.SelectedItem as XElement ).Element( "Title" ).Value );
        }

        /// <summary>
        /// Passes only when a selection-tab training with a sequence collection exists and the
        /// list's selected item has no Error child. An empty but non-null sequence collection
        /// passes here, unlike in IsViewDefinitionActionOperable.
        /// </summary>
        bool IsViewSelectionActionOperable()
        {
            if ( 
                         mySelectionTabTraining != null
                      && mySelectionTabTraining.Sequences != null
                      && myTrainingsStoryBooksListBox.SelectedItems.Count > 0
                      && ( myTrainingsStoryBooksListBox.SelectedItem as XElement ).Element("Error") == null
               ) return true;
            else
            {
                MessageBox.Show ( "Anzeige nicht möglich. Training ist nicht ausreichend spezifiziert.", "Studio Training - Auswahl", MessageBoxButton.OK, MessageBoxImage.Warning );
                return false;
            }
        }

        /// <summary>
        /// A new Training is read from the file on every selection, and the sequence list is bound
        /// to its titles.
        /// </summary>
        void SetSelectionData( XElement theTraining )
        {
            mySelectionTabTraining = new Training( theTraining.Element( "DataFilePath" ).Value );
            mySequencesStoryBooksListBox.ItemsSource = new TrainingSequenceListProvider( mySelectionTabTraining ).TitleItems; 
        }

        void ResetSelectionData( )
        {
            mySequencesStoryBooksListBox.ItemsSource = null; 
        }

        /// <summary>
        /// File name and path are always filled in. For an item with an Error child the method
        /// stops there, so the title, information file and sequences stay reset and
        /// myDefinitionTabTraining stays null.
        /// </summary>
        void SetDefinitionData( XElement theTraining )
        {
            myDefinitionDataFilePathTextBox.Text = theTraining.Element( "DataFileName" ).Value;
            myDefinitionDataFilePathTextBox.Tag = theTraining.Element( "DataFilePath" ).Value;
            if ( ( myTrainingsStoryBooksListBox.SelectedItem as XElement ).Element("Error") != null ) return;
            myDefinitionTrainingTitleTextBox.Text = theTraining.Element( "DisplayTitle" ).Value;
            // A missing information file gives an empty name and path; the check box is ticked
            // only for the exact text "True", and an unticked box makes the name read-only.
            myDefinitionInformationFileNameTextBox.Text = theTraining.Element( "InformationFileName" ) == null ? "" : theTraining.Element( "InformationFileName" ).Value;
            myDefinitionInformationFileNameTextBox.Tag = theTraining.Element( "InformationFilePath" ) == null ? "" : theTraining.Element( "InformationFilePath" ).Value;
            myDefinitionInformationFileCheckBox.IsChecked = theTraining.Element( "InformationFileStatusFlag" ).Value == "True" ? true : false;
            myDefinitionInformationFileNameTextBox.IsReadOnly = ! myDefinitionInformationFileCheckBox.IsChecked.Value;
            myDefinitionTabTraining = new Training( theTraining.Element( "DataFilePath" ).Value );
            myDefinitionTrainingSequencesListBox.ItemsSource = new TrainingSequenceListProvider( myDefinitionTabTraining ).TitleItems;
        }

        void ResetDefinitionData( )
        {
            myDefinitionTabTraining = null;
            ResetDefinitionIdentificationControls( );
        }

        #endregion // Interface Selection

        #region Intraface Definition

        /// <summary>
        /// Null input is ignored and names that do not match "Fallsammlung--*.xml" are skipped
        /// without a message. Each matching file is loaded into the training provider; the first
        /// failure is wrapped and stops the rest. The selection list is rebound afterwards.
        /// </summary>
        void AddTrainingFileData( string[] theTrainingFilePathList )
        {
            if ( theTrainingFilePathList != null )
            {
                foreach ( string aTrainingFilePath in theTrainingFilePathList )
                {
                    FileInfo aTrainingFileInfo = new FileInfo ( aTrainingFilePath );
                    if ( aTrainingFileInfo.Name.StartsWith( "Fallsammlung--" ) && aTrainingFileInfo.Extension == ".xml" )
                    {
                        try
                        {
                            TrainingsProvider.Instance.LoadTrainingFileData( aTrainingFilePath );
                        }
                        catch ( Exception theException )
                        {
                            throw new GarralioToolException( string.Format( "Add training XML specification file '{0}' to trainings failed.", aTrainingFilePath ), theException );
                        }
                    }
                }
                InitializeDefinitionTrainingsStoryBooksListBox( theTrainingFilePathList );
            }
        }

        /// <summary>
        /// Like the training loader, but for "Fallbeispiel--*.xml" study files. Afterwards the
        /// story-book grid is refilled and the training selection is cleared, which resets both
        /// training panels through SelectionChanged.
        /// </summary>
        void AddStudyFileData( string[] theStudyFilePathList )
        {
            if ( theStudyFilePathList != null )
            {
                foreach ( string aStudyFilePath in theStudyFilePathList )
                {
                    FileInfo aStudyFileInfo = new FileInfo ( aStudyFilePath );
                    if ( aStudyFileInfo.Name.StartsWith( "Fallbeispiel--" ) && aStudyFileInfo.Extension == ".xml" )
                    {
                        try
                        {
                            MedicalRecordProvider.Instance.LoadStudyFileData( aStudyFilePath, "File", null );
                        }
                        catch ( Exception theException )
                        {
                            throw new GarralioToolException( string.Format( "Add study XML specification file '{0}' to medical cases failed.", aStudyFilePath ), theException );
                        }
                    }
                }
                FillDefinitionScenePanelStoryBooksGrid( );
                myTrainingsStoryBooksListBox.SelectedIndex = -1;
            }
        }

        void ViewDataFile( )
        {
            // The training file path is taken from the text block's Tag.
            XElement aTrainingData = XElement.Load( ( string ) myTrainingDataFileNameTextBlock.Tag );
            myViewValleVanBrowser.Navigate( "XmlTree", aTrainingData, null );
        }

        void EnableDataFileDragDrop( )
        {
            string aDataFilePath = ( string ) myTrainingDataFileNameTextBlock.Tag;
            // Nothing is dragged when the path in the Tag does not point to an existing file.
            if ( ! File.Exists( aDataFilePath ) ) return;
            DataObject aDataObject = new DataObject( DataFormats.FileDrop, new string[ ] { aDataFilePath } );
            DragDrop.DoDragDrop( this, aDataObject, DragDropEffects.Copy );
        }

        void myDefinitionTrainingSequencesListBox_SelectionChanged( object sender, SelectionChangedEventArgs e )
        {
            // The preview shows the selected sequence and is blanked when nothing is selected.
            if ( myDefinitionTrainingSequencesListBox.SelectedIndex != -1 )
            {
                myDefinitionScenePanelPreviewRichTextBox.Document = CreateSceneSequenceDescription( );
            }
            else
            {
                myDefinitionScenePanelPreviewRichTextBox.Document = new FlowDocument( );
            }
        }

        void myTrainingResetButton_Click( object sender, RoutedEventArgs e )
        {
            // The definition panel is cleared directly, and deselecting the training raises
            // SelectionChanged, which clears both panels again.
            ResetDefinitionData( );
            myTrainingsStoryBooksListBox.SelectedIndex = -1;
        }

        void myDefinitionShowButton_Click( object sender, RoutedEventArgs e )
        {
            // An empty sequence list does nothing; a list without a selection only shows a hint.
            if ( myDefinitionTrainingSequencesListBox.Items.Count > 0 )
            {
                if ( myDefinitionTrainingSequencesListBox.SelectedItems.Count > 0 )
                {
                    XElement aSceneSequenceDescription = myDefinitionTabTraining.CreateSceneSequenceDescription( myDefinitionTrainingSequencesListBox.SelectedIndex );
                    NavigateToStudy( aSceneSequenceDescription );
                }
                else
                {
                    MessageBox.Show ( "Bitte markieren Sie eine Szene in der Liste 'Szenen (Fallbeispiele)'.", "Studio Training - Szenen anzeigen", MessageBoxButton.OK, MessageBoxImage.Information );
                }
            }
        }

        void myDefinitionMoveDownButton_Click( object sender, RoutedEventArgs e )
        {
            if ( myDefinitionTrainingSequencesListBox.Items.Count > 0 )
            {
                if ( myDefinitionTrainingSequencesListBox.SelectedItems.Count > 0 )
                {
                    // Swaps the selected sequence with the next one and rebinds the list from a
                    // fresh provider, which drops the selection, then selects the moved item at
                    // its new place. For example, index 2 of 5 swaps with 3 and index 3 is
                    // selected; the last item does not move.
                    int aSelectedIndex = myDefinitionTrainingSequencesListBox.SelectedIndex;
                    if ( aSelectedIndex < myDefinitionTrainingSequencesListBox.Items.Count - 1 )
                    {
                        myDefinitionTabTraining.ToggleSequences ( aSelectedIndex, aSelectedIndex + 1 );
                        myDefinitionTrainingSequencesListBox.ItemsSource = new TrainingSequenceListProvider( myDefinitionTabTraining ).TitleItems;
                        myDefinitionTrainingSequencesListBox.SelectedIndex = aSelectedIndex + 1;
                    }
                }
                else
                {
                    MessageBox.Show ( "Bitte markieren Sie eine Szene in der Liste 'Szenen (Fallbeispiele)'.", "Studio Training - Szene nach unten verschieben", MessageBoxButton.OK, MessageBoxImage.Information );
                }
            }
        }

        void myDefinitionMoveUpButton_Click( object sender, RoutedEventArgs e )
        {
            if ( myDefinitionTrainingSequencesListBox.Items.Count > 0 )
            {
                if ( myDefinitionTrainingSequencesListBox.SelectedItems.Count > 0 )
                {
                    // The mirror of moving down: index 0 stays put, and index k swaps with k-1.
                    int aSelectedIndex = myDefinitionTrainingSequencesListBox.SelectedIndex;
                    if ( aSelectedIndex > 0 )
                    {
                        myDefinitionTabTraining.ToggleSequences ( aSelectedIndex, aSelectedIndex - 1 );
                        myDefinitionTrainingSequencesListBox.ItemsSource = new TrainingSequenceListProvider( myDefinitionTabTraining ).TitleItems;
                        myDefinitionTrainingSequencesListBox.SelectedIndex = aSelectedIndex - 1;
                    }
                }
                else
                {
                    MessageBox.Show ( "Bitte markieren Sie eine Szene in der Liste 'Szenen (Fallbeispiele)'.", "Studio Training - Szene nach oben verschieben", MessageBoxButton.OK, MessageBoxImage.Information );
                }
            }
        }

        void myDefinitionAddButton_Click( object sender, RoutedEventArgs e )
        {
            // Adding needs no selected sequence; the scene panel opens empty.
            myDefinitionMode = DefinitionMode.Add;
            EnableSceneAdding( );
        }

        void myDefinitionEditButton_Click( object sender, RoutedEventArgs e )
        {
            if ( myDefinitionTrainingSequencesListBox.Items.Count > 0 )
            {
                if ( myDefinitionTrainingSequencesListBox.SelectedItems.Count > 0 )
                {
                    // Editing needs a selected sequence, whose values are loaded into the scene
                    // panel.
                    myDefinitionMode = DefinitionMode.Edit;
                    EnableSceneEditing( );
                }
                else
                {
                    MessageBox.Show ( "Bitte markieren Sie eine Szene in der Liste 'Szenen (Fallbeispiele)'.", "Studio Training - Szene ändern", MessageBoxButton.OK, MessageBoxImage.Information );
                }
            }
        }

        void myDefinitionRemoveButton_Click( object sender, RoutedEventArgs e )
        {
            if ( myDefinitionTrainingSequencesListBox.Items.Count > 0 )
            {
                if ( myDefinitionTrainingSequencesListBox.SelectedItems.Count > 0 )
                {
                    // Removes the selected sequence; the rebind leaves the list with no selection.
                    int aSelectedIndex = myDefinitionTrainingSequencesListBox.SelectedIndex;
                    if ( aSelectedIndex != -1 )
                    {
                        myDefinitionTabTraining.RemoveSequence( aSelectedIndex );
                        myDefinitionTrainingSequencesListBox.ItemsSource = new TrainingSequenceListProvider( myDefinitionTabTraining ).TitleItems;
                    }
                }
                else
                {
                    MessageBox.Show ( "Bitte markieren Sie eine Szene in der Liste 'Szenen (Fallbeispiele)'.", "Studio Training - Szene löschen", MessageBoxButton.OK, MessageBoxImage.Information );
                }
            }
        }

        void myDefinitionDataPagesButton_Click( object sender, RoutedEventArgs e )
        {
            // The definition view buttons show myDefinitionTabTraining, including changes that
            // have not been saved, with the same qualification argument as the selection tab.
            if ( IsViewDefinitionActionOperable() )  myViewValleVanBrowser.Navigate( "TrainingDataPages", myDefinitionTabTraining, null );
        }

        void myDefinitionSequencesButton_Click( object sender, RoutedEventArgs e )
        {
            if ( IsViewDefinitionActionOperable() )  myViewValleVanBrowser.Navigate( "TrainingScripts", myDefinitionTabTraining, ( myQualificationListBox.SelectedItem as XElement ).Element( "Title" ).Value );
        }

        void myDefinitionCallSheetsButton_Click( object sender, RoutedEventArgs e )
        {
            if ( IsViewDefinitionActionOperable() )  myViewValleVanBrowser.Navigate( "TrainingCallSheets", myDefinitionTabTraining, ( myQualificationListBox.SelectedItem as XElement ).Element( "Title" ).Value );
        }

        void myDefinitionProcessingsButton_Click( object sender, RoutedEventArgs e )
        {
            if ( IsViewDefinitionActionOperable() )  myViewValleVanBrowser.Navigate( "TrainingProcessings", myDefinitionTabTraining, ( myQualificationListBox.SelectedItem as XElement ).Element( "Title" ).Value );
        }

        /// <summary>
        /// Requires a definition training with at least one sequence; otherwise it shows a warning
        /// and returns false.
        /// </summary>
        bool IsViewDefinitionActionOperable()
        {
            if ( 
                        myDefinitionTabTraining != null
                     && myDefinitionTabTraining.Sequences != null
                     && myDefinitionTabTraining.Sequences.Count() > 0
               ) return true;
            else
            {
                MessageBox.Show ( "Anzeige nicht möglich. Training ist nicht ausreichend spezifiziert.", "Studio Training - Definition", MessageBoxButton.OK, MessageBoxImage.Warning );
                return false;
            }
        }

        void NavigateToStudy( XElement theSceneSequenceDescription )
        {
            // Reads the scene's titles out of the description with Screenplay and opens
            // "StudyScript::<study title>", passing location, qualification, laterality and stress
            // factors in that order.
            string aStudyTitle = Screenplay.GetStudyTitle( theSceneSequenceDescription );
            string aLocationTitle = Screenplay.GetLocationTitle( theSceneSequenceDescription );
            string aLateralityTitle = Screenplay.GetLateralityTitle( theSceneSequenceDescription );
            string aQualificationTitle = ( myQualificationListBox.SelectedItem as XElement ).Element( "Title" ).Value;
            string[] aStressFactorTitles = Screenplay.GetStressFactorsTitles( theSceneSequenceDescription );
            myViewValleVanBrowser.Navigate( string.Format( "StudyScript::{0}", aStudyTitle ), aLocationTitle, aQualificationTitle, aLateralityTitle, aStressFactorTitles );
        }

        #region Definition Trainings Controls Management

        void ResetDefinitionIdentificationControls( )
        {
            myDefinitionTrainingTitleTextBox.Text = "";
            myDefinitionDataFilePathTextBox.Text = "";
            myDefinitionDataFilePathTextBox.Tag = null;
            myDefinitionInformationFileNameTextBox.Text = "";
            myDefinitionInformationFileNameTextBox.Tag = null;
            myDefinitionInformationFileCheckBox.IsChecked = false;
            // A null ItemsSource empties the sequence list.
            myDefinitionTrainingSequencesListBox.ItemsSource = null;
        }
        #endregion

        #region Definition Trainings Sequences Management

        FlowDocument CreateSceneSequenceDescription ( )
        {
            // Same XAML round trip as the selection tab's preview, here for the sequence selected
            // in the definition tab.
            XElement aSceneSequenceDescription = myDefinitionTabTraining.CreateSceneSequenceDescription( myDefinitionTrainingSequencesListBox.SelectedIndex );
            StringWriter aWriter = DocumentTransformer.GetSequenceDescriptionXamlStringWriter( aSceneSequenceDescription );
            string anXaml = aWriter.ToString( );
            StringReader aStringReader = new StringReader( anXaml );
            XmlReader anXmlReader = XmlReader.Create( aStringReader );
            FlowDocument anFlowDocument = XamlReader.Load( anXmlReader ) as FlowDocument;
            return anFlowDocument;
        }
                
        void EnableSceneAdding( )
        {
            EnableSceneModifying( );
        }

        void EnableSceneEditing( )
        {
            // The panel is shown first and then filled from the selected sequence; the selection
            // changes made by SetScene refresh the scene summary.
            EnableSceneModifying( );
            SetScene( myDefinitionTabTraining.GetSequence ( myDefinitionTrainingSequencesListBox.SelectedIndex ) );
        }

        void EnableSceneModifying( )
        {
            // The scene panel row grows to three star shares and the study grid appears.
            // EnableModifying disables the title box and both training grids, so the training and
            // its files cannot be changed while a scene is open.
            EnableModifying( );
            myDefinitionScenePanelRowDefinition.Height = ( GridLength ) new GridLengthConverter( ).ConvertFromString( "3*" );
            myDefinitionScenePanelStudyGrid.Visibility = Visibility.Visible;
        }
        #endregion

        #region Definition Trainings Personal Folder Management

        void EnableModifying( )
        {
            myDefinitionScenePanelPreviewRichTextBox.Visibility = Visibility.Collapsed;
            myDefinitionTrainingTitleTextBox.IsEnabled = false;
            myTrainingFilesGrid.IsEnabled = false;
            myTrainingWorkGrid.IsEnabled = false;
        }

        void FinishSceneModifying( )
        {
            // Undoes EnableSceneModifying: the controls are enabled again, the study grid is
            // hidden and the row goes back to one star share.
            FinishModifying( );
            myDefinitionScenePanelStudyGrid.Visibility = Visibility.Collapsed;
            myDefinitionScenePanelRowDefinition.Height = ( GridLength ) new GridLengthConverter( ).ConvertFromString( "1*" );
        }

        void FinishModifying( )
        {
            myDefinitionScenePanelPreviewRichTextBox.Visibility = Visibility.Visible;
            myDefinitionTrainingTitleTextBox.IsEnabled = true;
            myTrainingFilesGrid.IsEnabled = true;
            myTrainingWorkGrid.IsEnabled = true;
        }

        void myTrainingSaveButton_Click( object sender, RoutedEventArgs e )
        {
            try
            {
                // The wait cursor is cleared in the finally block on every path, including the
                // early returns.
                Mouse.OverrideCursor = Cursors.Wait;
                // Copies the title, creator and information file name into the training, creating
                // a new Training when none is loaded, before the checks read it.
                PrepareDefinitionTrainingSave( );
                if ( ! IsDefinitionTrainingTakeAble( true ) ) return;
                if ( ! IsDataFileDefined( ) )
                {
                    // With no file name set yet, the popup opens and asks for one, prefilled from
                    // the title only when its box is blank; the popup's take button does the
                    // actual saving.
                    if ( myTrainingSaveButtonPopupTextBox.Text.Trim() == "" ) myTrainingSaveButtonPopupTextBox.Text = NameGenerator.GetName( myDefinitionTrainingTitleTextBox.Text );
                    myTrainingSaveButtonPopup.IsOpen = true;
                }
                else
                {
                    // With a file name already set, the user path is rebuilt from the shown name
                    // and the training is saved there directly.
                    TakeDefinitionTraining( new FileInfo( CreateUserTrainingFilePath(myDefinitionDataFilePathTextBox.Text ) ).FullName );
                }
            }
            finally
            {
                Mouse.OverrideCursor = null;
            }
        }

        void myTrainingExportButton_Click( object sender, RoutedEventArgs e )
        {
            try
            {
                Mouse.OverrideCursor = Cursors.Wait;
                // Export requires a saved and applicable training; the title check that follows
                // skips the applicability test, which has already passed.
                if ( ! IsDefinitionTrainingExportAble() ) return;
                if ( ! IsDefinitionTrainingTakeAble( false ) ) return;
                FileInfo anInputFileInfo = new FileInfo( myDefinitionTabTraining.DataFilePath );
                Microsoft.Win32.SaveFileDialog aSaveFileDialog = new Microsoft.Win32.SaveFileDialog( );
                aSaveFileDialog.Filter = "SymeLix Trainings (Fallsammlung--*.xml)|Fallsammlung--*.xml";
                aSaveFileDialog.InitialDirectory = GetExportDefaultDirectoryPath( );
                aSaveFileDialog.FileName = anInputFileInfo.Name;
                aSaveFileDialog.RestoreDirectory = true;
                // The dialog suggests the training's own file name and overwrites any file of that
                // name in the chosen folder.
                if ( aSaveFileDialog.ShowDialog( ) == true )
                {
                    ExportDefinitionTraining( myDefinitionTabTraining.DataFilePath, aSaveFileDialog.FileName );
                }
            }
            finally
            {
                Mouse.OverrideCursor = null;
            }
        }

        void myTrainingImportButton_Click( object sender, RoutedEventArgs e )
        {
            try
            {
                Mouse.OverrideCursor = Cursors.Wait;
                Microsoft.Win32.OpenFileDialog anOpenFileDialog = new Microsoft.Win32.OpenFileDialog( );
                anOpenFileDialog.Filter = "SymeLix Trainings (Fallsammlung--*.xml)|Fallsammlung--*.xml";
                anOpenFileDialog.InitialDirectory = GetImportDefaultDirectoryPath( );
                anOpenFileDialog.RestoreDirectory = true;
                if ( anOpenFileDialog.ShowDialog( ) == true )
                {
                    // Takes one file, copies it into the data pool and selects it in the list.
                    ImportDefinitionTraining( anOpenFileDialog.FileName );
                }
            }
            finally
            {
                Mouse.OverrideCursor = null;
            }
        }

        void myTrainingDeleteButton_Click( object sender, RoutedEventArgs e )
        {
            // Does nothing unless the file in the path Tag exists; the file is deleted before the
            // lists are reloaded and the panel is reset.
            if ( ! IsDataFileExisting( ) ) return;
            RemoveDataFile( );
            DeleteDefinitionTraining( );
            ResetDefinitionData( );
        }

        void myTrainingSaveButtonPopup_MouseLeave(object sender, RoutedEventArgs e)
        {
            // Leaving the popup closes it and keeps the typed name; the reset button also clears
            // the name.
            myTrainingSaveButtonPopup.IsOpen = false;
        }

        void myTrainingSaveButtonPopupResetButton_Click(object sender, RoutedEventArgs e)
        {
            myTrainingSaveButtonPopupTextBox.Text = "";
            myTrainingSaveButtonPopup.IsOpen = false;
        }

        void myTrainingSaveButtonPopupTakeButton_Click(object sender, RoutedEventArgs e)
        {
            // A blank name is ignored. Otherwise a user file name is built from it, for example
            // "Knie" by creator "ab" gives "Data-User\Trainings\Fallsammlung--ab--Knie.xml", and
            // the training is saved there.
            if ( myTrainingSaveButtonPopupTextBox.Text.Trim() != "" )
            {
                FileInfo aTrainingDataFileInfo = new FileInfo( CreateUserTrainingFilePath( CreateUserTrainingFileName( myTrainingSaveButtonPopupTextBox.Text.Trim() ) ) );
                TakeDefinitionTraining( aTrainingDataFileInfo.FullName );
                // The path text box now points at the new file, so the next save writes straight
                // to it without opening the popup.
                myDefinitionDataFilePathTextBox.Text = aTrainingDataFileInfo.Name;
                myDefinitionDataFilePathTextBox.Tag = aTrainingDataFileInfo.FullName;
                myTrainingSaveButtonPopupTextBox.Text = "";
                myTrainingSaveButtonPopup.IsOpen = false;
            }
        }
        #endregion

        #region Commands - Private Members
        void PrepareDefinitionTrainingSave( )
        {
            if ( myDefinitionTabTraining == null ) myDefinitionTabTraining = new Training();
            myDefinitionTabTraining.Title = myDefinitionTrainingTitleTextBox.Text.Trim( );
            // The creator is USERNAME with every character outside A-Z, a-z and 0-9 removed; for
            // example "dev.user-2" becomes "devuser2".
            myDefinitionTabTraining.Creator = new System.Text.RegularExpressions.Regex( "[^A-Za-z0-9]" ).Replace( Environment.GetEnvironmentVariable( "USERNAME" ), "" );
            // The information file name is copied only when the box is ticked; unticked, the
            // training keeps whatever name it already had.
            if ( myDefinitionInformationFileCheckBox.IsChecked.Value ) myDefinitionTabTraining.InformationFileName = myDefinitionInformationFileNameTextBox.Text.Trim( );
        }

        bool IsDefinitionTrainingExportAble( )
        {
            // A training counts as saved only when it exists and has a DataFilePath; an unsaved
            // one gets a hint instead.
            if ( ! IsDataFileSaved( ) )
            {
                MessageBox.Show ( "Bitte speichern Sie das Training. Eine nicht gespeichertes Training kann nicht exportiert werden.", "Studio Training - Training exportieren", MessageBoxButton.OK, MessageBoxImage.Information );
                return false;
            }
            else if ( myDefinitionTabTraining.IsApplicable( ) ) return true;
            else
            {
                MessageBox.Show ( "Training ist fehlerhaft / unvollständig und kann ohne Korrektur nicht exportiert werden.", "Studio Training - Training exportieren", MessageBoxButton.OK, MessageBoxImage.Information );
                return false;
            }
        }
        
        /// <summary>
        /// A title is always required; the flag decides whether IsApplicable must also pass. Save
        /// passes true and export passes false.
        /// </summary>
        bool IsDefinitionTrainingTakeAble ( bool theApplicableCheckFlag )
        {
            if ( ! IsTrainingMinimalDefined( ) )
            {
                MessageBox.Show ( "Bitte geben Sie zumindest den Namen des Trainings an.", "Studio Training - Training speichern", MessageBoxButton.OK, MessageBoxImage.Information );
                return false;
            }
            else if ( ! theApplicableCheckFlag ) return true;
            else if ( myDefinitionTabTraining.IsApplicable( ) ) return true;
            else
            {
                MessageBox.Show ( "Training ist fehlerhaft und kann ohne Korrektur nicht gespeichert werden.", "Studio Training - Training speichern", MessageBoxButton.OK, MessageBoxImage.Information );
                return false;
            }
        }

        void TakeDefinitionTraining( string theTrainingFilePath )
        {
            // The list selection is stored first because the reselect below reloads the definition
            // panel and rebinds the sequence list; the same index is set again afterwards, so
            // index 3 stays index 3.
            int aSelectedIndex = myDefinitionTrainingSequencesListBox.SelectedIndex;
            SaveDefinitionTraining( theTrainingFilePath );
            ReloadAllData( );
            ReinitializeSelectionTrainingsStoryBooksListBox( theTrainingFilePath );            InitializeArchiveUserTrainingsStoryBooksListBox( );
            myDefinitionTrainingSequencesListBox.SelectedIndex = aSelectedIndex;
        }

        void ExportDefinitionTraining( string theSourceFilePath, string theTargetFilePath )
        {
            ExportDataFile ( theSourceFilePath, theTargetFilePath );
        }

        void ImportDefinitionTraining( string theSourceFilePath )
        {
            // The returned pool path is used to select the imported training, so it must match the
            // DataFilePath the provider reads back.
            string anUserDataFilePath = ImportDataFile( theSourceFilePath );
            ReloadAllData( );
            ReinitializeSelectionTrainingsStoryBooksListBox( anUserDataFilePath );            InitializeArchiveUserTrainingsStoryBooksListBox( );

        }

        void SaveDefinitionTraining( string theTrainingFilePath )
        {
            // The document is created, then filled by WriteDocument, then written to the given
            // path, in that order.
            XDocument aTrainingDocument = myDefinitionTabTraining.CreateDocument( );
            myDefinitionTabTraining.WriteDocument ( aTrainingDocument );
            myDefinitionTabTraining.SaveDocument ( aTrainingDocument, theTrainingFilePath );
        }

        void DeleteDefinitionTraining( )
        {
            // The file is already gone; all trainings are reloaded, both lists rebound and the
            // sequence selection cleared.
            ReloadAllData( );
            InitializeSelectionTrainingsStoryBooksListBox( );            InitializeArchiveUserTrainingsStoryBooksListBox( );
            myDefinitionTrainingSequencesListBox.SelectedIndex = -1;
        }

        void ReloadAllData( )
        {
            // User, pool and archive trainings are all reloaded, since a saved or imported file
            // may belong to any of them.
            TrainingsProvider.Instance.ReloadUserData( );
            TrainingsProvider.Instance.ReloadPoolData( );
            TrainingsProvider.Instance.ReloadArchiveData( );
        }

        string CreateUserTrainingFileName ( string theUserTrainingFileTitle )
        {
            // Builds "Fallsammlung--<creator>--<title>.xml" with the same cleaned creator name as
            // PrepareDefinitionTrainingSave.
            return string.Format( "Fallsammlung--{0}--{1}.xml", new System.Text.RegularExpressions.Regex( "[^A-Za-z0-9]" ).Replace( Environment.GetEnvironmentVariable( "USERNAME" ), "" ), theUserTrainingFileTitle );
        }

        string CreateUserTrainingFilePath( string theTrainingFileName )
        {
            string aCreatorPrefix = string.Format( "Fallsammlung--{0}--", new System.Text.RegularExpressions.Regex( "[^A-Za-z0-9]" ).Replace( Environment.GetEnvironmentVariable( "USERNAME" ), "" ) );
            // Adds the current user's prefix unless the name already has it, and returns a path
            // relative to the working directory. "Knie.xml" by creator "ab" gives
            // "Data-User\Trainings\Fallsammlung--ab--Knie.xml", while a name with another
            // creator's prefix keeps that prefix after the new one.
            if ( theTrainingFileName.StartsWith( aCreatorPrefix ) ) return string.Format( @"Data-User\Trainings\{0}", theTrainingFileName );
            else return string.Format( @"Data-User\Trainings\{0}{1}", aCreatorPrefix, theTrainingFileName );
        }
        
        bool IsDataFileExisting( )
        {
            // A null Tag makes File.Exists return false.
            return File.Exists( myDefinitionDataFilePathTextBox.Tag as string );
        }
         
        bool IsDataFileSaved( )
        {
            if ( myDefinitionTabTraining == null ) return false;
            else if ( myDefinitionTabTraining.DataFilePath == null ) return false;
            else return true;
        }
        
        bool IsTrainingMinimalDefined( )
        {
            // A title of only spaces counts as missing.
            if ( myDefinitionTrainingTitleTextBox.Text.Trim( ) == "" ) return false;
            else return true;
        }
        
        bool IsDataFileDefined( )
        {
            if ( myDefinitionDataFilePathTextBox.Text.Trim( ) == "" ) return false;
            else return true;
        }
        
        string GetExportDefaultDirectoryPath( )
        {
            // Uses the first of D:\tmp and C:\temp that exists and falls back to the drive root
            // "C:".
            if ( Directory.Exists ( "D:\\tmp" ) ) return "D:\\tmp";
            else if ( Directory.Exists ( "C:\\temp" ) ) return "C:\\temp";
            else return "C:";
        }
        
        string GetImportDefaultDirectoryPath( )
        {
            if ( Directory.Exists ( "D:\\tmp" ) ) return "D:\\tmp";
            else if ( Directory.Exists ( "C:\\temp" ) ) return "C:\\temp";
            else return "C:";
        }
        
        void ExportDataFile ( string theSourceFilePath, string theTargetFilePath )
        {
            try
            {
                // Overwrites the target; any failure is rethrown with both paths in the message.
                System.IO.File.Copy ( theSourceFilePath, theTargetFilePath, true );
            }
            catch ( Exception theException )
            {
                string anErrorInfo = string.Format ( "Copy training data file '{0}' as '{1}' failed.", theSourceFilePath, theTargetFilePath );
                throw new GarralioToolException ( anErrorInfo, theException );
            }
        }
        
        string ImportDataFile ( string theSourceFilePath )
        {
            string anTargetFilePath = null;
            try
            {
                // The target path is set before the copy so the error message can show it; if
                // building it throws, the target in the message is empty.
                anTargetFilePath = string.Format( @"{0}\Data-Pool\Trainings\{1}", PathProvider.Instance.ApplicationRootDirectoryPath, new FileInfo ( theSourceFilePath ).Name );
                System.IO.File.Copy ( theSourceFilePath, anTargetFilePath, true );
                return anTargetFilePath;
            }
            catch ( Exception theException )
            {
                string anErrorInfo = string.Format( "Copy training data file '{0}' as '{1}' failed.", theSourceFilePath, anTargetFilePath );
                throw new GarralioToolException ( anErrorInfo, theException );
            }
        }
        
        void RemoveDataFile( )
        {
            try
            {
                // The path comes from the Tag; the delete button calls this only after checking
                // that the file exists.
                System.IO.File.Delete ( myDefinitionDataFilePathTextBox.Tag as string );
            }
            catch ( Exception theException )
            {
                string anErrorInfo = string.Format ( "Remove training data file '{0}' failed.", myDefinitionDataFilePathTextBox.Tag as string );
                throw new GarralioToolException ( anErrorInfo, theException );
            }
        }
        #endregion
        #endregion

         #region Intraface Definition Scene Panel

        void myDefinitionScenePanelTakeButton_Click( object sender, RoutedEventArgs e )
        {
            // Dispatches on the mode set by the add or edit button.
            switch ( myDefinitionMode )
            {
                case DefinitionMode.Add:
                    TakeAddedScene( );
                    break;
                case DefinitionMode.Edit:
                    TakeEditScene( );
                    break;
                default:
                    throw new GarralioToolException( string.Format( "Take Study failed. Definition Mode '{0}' out of range.", myDefinitionMode.ToString( ) ) );
            }
        }

        void TakeAddedScene( )
        {
            // A new scene needs a selected story book. The index passed is the item count before
            // the rebind, which is the new last index: with 4 sequences the new one is appended
            // and index 4 is selected.
            if ( myDefinitionScenePanelStoryBooksListBox.SelectedItems.Count > 0 )
            {
                if ( myDefinitionTabTraining == null ) myDefinitionTabTraining = new Training();
                myDefinitionTabTraining.AddSequence( CreateScene( ) );
                FinishTrainingUpdate( myDefinitionTrainingSequencesListBox.Items.Count );
                FinishSceneCreation( );
            }
            else
            {
                MessageBox.Show( "Bitte wählen Sie zumindest eine Szene aus der Liste 'Fallbeispiele' oder verwerfen Sie die neue, unvollständige Szene.", "Studio Training - neue Szene definieren", MessageBoxButton.OK, MessageBoxImage.Information );
            }
        }

        void TakeEditScene( )
        {
            // Replaces the sequence at the selected index and selects it again after the rebind.
            int anIndex = myDefinitionTrainingSequencesListBox.SelectedIndex;
            myDefinitionTabTraining.ReplaceSequence( anIndex, CreateScene( ) );
            FinishTrainingUpdate( anIndex );
            FinishSceneCreation( );
        }

        void myDefinitionScenePanelResetButton_Click( object sender, RoutedEventArgs e )
        {
            // Discards the scene panel without changing the training.
            FinishSceneCreation( );
        }

        void myDefinitionScenePanelShowButton_Click( object sender, RoutedEventArgs e )
        {
            // Previews the scene as it stands in the controls; index -1 marks a scene that is not
            // part of the training.
            NavigateToStudy( Training.CreateSceneSequenceDescription( CreateScene( ), -1 ) );
        }
        #region DefinitionScenePanel Management

        void FinishSceneCreation( )
        {
            // Controls are reset before the panel is collapsed and the mode goes back to View, so
            // a later take without add or edit reaches the throwing default.
            ResetDefinitionScenePanelControls( );
            FinishSceneModifying( );
            myDefinitionMode = DefinitionMode.View;
        }

        void ResetDefinitionScenePanelControls( )
        {
            // Scrolls the story-book list to the first "A" entry by calling the letter handler
            // with a new Run; the handler reads only the sender's text, so null event arguments
            // are allowed.
            StoryBooksListNavigatorLetter_MouseDown( new Run( "A" ), null );
            myDefinitionScenePanelStoryBooksListBox.SelectedIndex = -1;

            // Rebinds the stress factors and restores laterality item 1, the same values as at
            // startup.
            InitializeStressFactorsListBox( );
            myDefinitionScenePanelLateralityListBox.SelectedIndex = 1;
            myDefinitionScenePanelRichTextBox.Document = new FlowDocument( );
            myDefinitionScenePanelShowButton.IsEnabled = false;
        }
 
        void FinishTrainingUpdate( int theIndexOfItemToSelect )
        {
            // Rebinds from a fresh provider, selects the given index and scrolls it into view.
            myDefinitionTrainingSequencesListBox.ItemsSource = new TrainingSequenceListProvider( myDefinitionTabTraining ).TitleItems;
            myDefinitionTrainingSequencesListBox.SelectedIndex = theIndexOfItemToSelect;
            myDefinitionTrainingSequencesListBox.ScrollIntoView( myDefinitionTrainingSequencesListBox.SelectedItem );
        }
        #endregion

        void myDefinitionTabItem_SelectorSelected( object sender, EventArgs e )
        {
            // Refills the story books each time the tab is selected, so studies loaded since
            // startup are listed.
            FillDefinitionScenePanelStoryBooksGrid( );
        }

        void myDefinitionScenePanelStoryBooksListBox_SelectionChanged( object sender, SelectionChangedEventArgs theEventArguments )
        {
            // The location list is rebuilt for each story book: "allgemein" first, then the book's
            // location titles in alphabetical order. Deselecting leaves it empty and leaves the
            // show button as it was.
            myDefinitionScenePanelLocationsListBox.Items.Clear( );
            if ( myDefinitionScenePanelStoryBooksListBox.SelectedItems.Count > 0 )
            {
                myDefinitionScenePanelLocationsListBox.Items.Add( "allgemein" );
                string aStoryBookTitle = ( myDefinitionScenePanelStoryBooksListBox.SelectedItems[0] as XElement ).Element("Title").Value;
                if ( MedicalRecordProvider.Instance.GetLocationTitles( aStoryBookTitle ) != null )
                {
                    foreach ( XAttribute aTitle in MedicalRecordProvider.Instance.GetLocationTitles( aStoryBookTitle ).OrderBy ( aTitle => aTitle.Value ) )
                    {
                        myDefinitionScenePanelLocationsListBox.Items.Add( aTitle.Value );
                    }
                }
                // Selecting the first location also raises the location handler, which refreshes
                // the summary before the direct call below.
                myDefinitionScenePanelLocationsListBox.SelectedIndex = 0;
                myDefinitionScenePanelShowButton.IsEnabled = true;
                UpdateSceneSummary( );
            }
        }

        /// <summary>
        /// Marks a hovered navigator letter red; MouseLeave sets it back to the starting blue.
        /// </summary>
        void StoryBooksListNavigatorLetter_MouseEnter( object theSender, MouseEventArgs e )
        {
            ( theSender as Run ).Foreground = System.Windows.Media.Brushes.Red;
        }

        void StoryBooksListNavigatorLetter_MouseLeave( object theSender, MouseEventArgs e )
        {
            ( theSender as Run ).Foreground = Brushes.Blue;
        }

        void StoryBooksListNavigatorLetter_MouseDown( object theSender, MouseButtonEventArgs e )
        {
            // Looks in the sorted view for the first story book whose NavigatorLetter equals the
            // clicked letter. Jumping to the end first means the second ScrollIntoView has to
            // scroll upward, which brings the target to the top of the visible area; UpdateLayout
            // applies each scroll before the next.
            ICollectionView aView = CollectionViewSource.GetDefaultView( myDefinitionScenePanelStoryBooksListBox.ItemsSource );
            foreach( XElement aStoryBook in aView )
            {
                if ( aStoryBook.Element( "NavigatorLetter" ).Value == ( theSender as Run ).Text )
                {
                    aView.MoveCurrentToLast( );
                    myDefinitionScenePanelStoryBooksListBox.ScrollIntoView ( aView.CurrentItem );
                    myDefinitionScenePanelStoryBooksListBox.UpdateLayout( );
                    myDefinitionScenePanelStoryBooksListBox.ScrollIntoView ( aStoryBook );
                    myDefinitionScenePanelStoryBooksListBox.UpdateLayout( );
                    break;
                }
            }
        }

        void myDefinitionScenePanelLocationsListBox_SelectionChanged( object sender, SelectionChangedEventArgs theEventArguments )
        {
            // Clearing the location items also raises this event with no selection, which is
            // skipped.
            if ( myDefinitionScenePanelLocationsListBox.SelectedItem != null )
            {
                UpdateSceneSummary( );
            }
        }

        void myDefinitionScenePanelLateralityListBox_SelectionChanged( object sender, SelectionChangedEventArgs theEventArguments )
        {
            // Null selections are skipped as for locations.
            if ( myDefinitionScenePanelLateralityListBox.SelectedItem != null )
            {
                UpdateSceneSummary( );
            }
        }
 
        /// <summary>
        /// Each stress factor tick or untick rebuilds the summary.
        /// </summary>
        void myDefinitionScenePanelStressFactorCheckBox_StateChanged( object sender, RoutedEventArgs theEventArguments )
        {
            UpdateSceneSummary( );
        }
 
        void myDefinitionScenePanelStressFactorsResetTextBlock_MouseDown( object sender, RoutedEventArgs e )
        {
            // Rebinding the stress factor list is what resets them.
            InitializeStressFactorsListBox( );
        }
        #region DefinitionScenePanel Management

        void UpdateSceneSummary( )
        {
            // Builds a scene from the controls' current values and runs it through the same XAML
            // round trip as the sequence previews.
            XElement aSceneSequenceDescription = Training.CreateSceneSequenceDescription( CreateScene( ), -1 );
            StringWriter aWriter = DocumentTransformer.GetSequenceDescriptionXamlStringWriter( aSceneSequenceDescription );
            string anXaml = aWriter.ToString( );
            StringReader aStringReader = new StringReader( anXaml );
            XmlReader anXmlReader = XmlReader.Create( aStringReader );
            myDefinitionScenePanelRichTextBox.Document = XamlReader.Load( anXmlReader ) as FlowDocument;
        }

        XElement CreateScene( )
        {
            // Each value is null when its list has no selection; locations are plain strings,
            // while story books and lateralities are elements with a Title child.
            string aStoryBookTitle = myDefinitionScenePanelStoryBooksListBox.SelectedIndex == -1 ? null : ( myDefinitionScenePanelStoryBooksListBox.SelectedItem as XElement ).Element( "Title" ).Value;
            string aLocationTitle = myDefinitionScenePanelLocationsListBox.SelectedIndex == -1 ? null : myDefinitionScenePanelLocationsListBox.SelectedItem.ToString( );
            string aLateralityTitle = myDefinitionScenePanelLateralityListBox.SelectedIndex == -1 ? null : ( myDefinitionScenePanelLateralityListBox.SelectedItem as XElement ).Element( "Title" ).Value;
            // Stress factors are the Titles of bound items whose IsRequired child is "True"; the
            // binding must be a List<XElement> for this cast.
            string[] aRequiredStressFactorTitles = myDefinitionScenePanelStressFactorsListBox.ItemsSource == null ? new string[] { } : ( ( myDefinitionScenePanelStressFactorsListBox.ItemsSource as List<XElement> ).Where( StressFactor => StressFactor.Element( "IsRequired" ).Value == "True" ).Select( StressFactor => StressFactor.Element( "Title" ).Value ) ).ToArray( );
            // With no factor required the scene gets the single value "keine"; for example two
            // ticked factors give their two titles, and none gives {"keine"}.
            return Training.CreateScene( aStoryBookTitle, aLocationTitle, aLateralityTitle, aRequiredStressFactorTitles.Count( ) == 0 ? new string[ ] { "keine" } : aRequiredStressFactorTitles );
        }

        void SetScene( XElement theScene )
        {
            // StoryBook and Location are required. The story book is selected first because its
            // SelectionChanged rebuilds the location list that the next call searches; laterality
            // and stress factors are optional.
            SetSceneTitle( theScene.Element( "StoryBook" ).Value );
            SetSceneLocationTitle( theScene.Element( "Location" ).Value );
            if ( theScene.Element( "Laterality" ) != null ) SetSceneLateralityTitle( theScene.Element( "Laterality" ).Value );
            if ( theScene.Descendants( "StressFactor" ).Count( ) > 0 ) SetSceneStressFactorTitles( theScene.Descendants( "StressFactor" ) );
        }

        /// <summary>
        /// Uses the same scroll-to-end-then-back trick as the letter navigator and then selects the
        /// matching story book; an unknown title leaves the selection as it was.
        /// </summary>
        void SetSceneTitle( string theStoryBookTitle )
        {
            ICollectionView aView = CollectionViewSource.GetDefaultView( myDefinitionScenePanelStoryBooksListBox.ItemsSource );
            foreach( XElement aStoryBook in aView )
            {
                if ( aStoryBook.Element( "Title" ).Value == theStoryBookTitle )
                {
                    aView.MoveCurrentToLast( );
                    myDefinitionScenePanelStoryBooksListBox.ScrollIntoView ( aView.CurrentItem );
                    myDefinitionScenePanelStoryBooksListBox.UpdateLayout( );
                    myDefinitionScenePanelStoryBooksListBox.ScrollIntoView( aStoryBook );
                    myDefinitionScenePanelStoryBooksListBox.UpdateLayout( );
                    myDefinitionScenePanelStoryBooksListBox.SelectedItem = aStoryBook;
                    break;
                }
            }
        }

        void SetSceneLocationTitle( string theLocationTitle )
        {
            // Exact string match; without one, the "allgemein" entry selected during the rebuild
            // stays selected.
            foreach( string aLocationTitle in myDefinitionScenePanelLocationsListBox.Items )
            {
                if ( aLocationTitle == theLocationTitle )
                {
                    myDefinitionScenePanelLocationsListBox.SelectedItem = aLocationTitle;
                    myDefinitionScenePanelLocationsListBox.ScrollIntoView( aLocationTitle );
                    break;
                }
            }
        }

        void SetSceneLateralityTitle( string theLateralityTitle )
        {
            // Compares the scene value with each laterality element's whole text Value, not with
            // its Title child.
            foreach( XElement aLaterality in myDefinitionScenePanelLateralityListBox.Items )
            {
                if ( aLaterality.Value == theLateralityTitle )
                {
                    myDefinitionScenePanelLateralityListBox.SelectedItem = aLaterality;
                    break;
                }
            }
        }

        /// <summary>
        /// Sets IsRequired to "True" on every bound factor whose Title matches; it never clears a
        /// flag, so factors already ticked stay ticked.
        /// </summary>
        void SetSceneStressFactorTitles( IEnumerable<XElement> theStressFactorTitles )
        {
            foreach ( XElement aTitle in theStressFactorTitles )
            {
                foreach ( XElement aStressFactor in myDefinitionScenePanelStressFactorsListBox.ItemsSource )
                {
                    if ( aStressFactor.Element( "Title" ).Value == aTitle.Value ) 
                    { 
                        aStressFactor.Element( "IsRequired" ).Value = "True";
                    }
                }
            }
        }

        void FillDefinitionScenePanelStoryBooksGrid( )
        {
            // Binds the study titles sorted by Title and rebuilds the letter navigator, because
            // which letters are active depends on these items.
            myDefinitionScenePanelStoryBooksListBox.ItemsSource = StudyListProvider.TitleItems;
            ICollectionView aView = CollectionViewSource.GetDefaultView( myDefinitionScenePanelStoryBooksListBox.ItemsSource );
            aView.SortDescriptions.Add( new SortDescription( "Element[Title].Value", ListSortDirection.Ascending ) );
            myDefinitionScenePanelStoryBooksNavigatorStackPanel.Children.Clear( );
            myDefinitionScenePanelStoryBooksNavigatorStackPanel.Children.Add( GetStoryBooksListNavigator() );
        }

        public TextBlock GetStoryBooksListNavigator()
        {
            // A fixed alphabet that includes the umlauts, each letter followed by a space run so
            // the text block can wrap between letters.
            string aNavigatorText = "AÄBCDEFGHIJKLMNOÖPQRSTUÜVWXYZ";
            char[] aNavigatorLetterArray = aNavigatorText.ToCharArray( );
            TextBlock anStoryBooksListNavigatorTextBlock = new TextBlock( );
            anStoryBooksListNavigatorTextBlock.TextWrapping = TextWrapping.Wrap;
            foreach ( char aNavigatorLetter in aNavigatorLetterArray )
            {
                Run anStoryBooksListNavigatorLetter = new Run( aNavigatorLetter.ToString() );
                anStoryBooksListNavigatorLetter.Foreground = System.Windows.Media.Brushes.Blue;
                // Only letters used by at least one story book are underlined, get a hand cursor
                // and react to the mouse; for example, with no book under "Q", Q stays plain blue
                // and cannot be clicked.
                if ( IsLetterInUse( aNavigatorLetter ) )
                { 
                    anStoryBooksListNavigatorLetter.TextDecorations.Add( TextDecorations.Underline );
                    anStoryBooksListNavigatorLetter.Cursor = Cursors.Hand;
                    anStoryBooksListNavigatorLetter.MouseEnter += new MouseEventHandler( StoryBooksListNavigatorLetter_MouseEnter );
                    anStoryBooksListNavigatorLetter.MouseLeave += new MouseEventHandler( StoryBooksListNavigatorLetter_MouseLeave );
                    anStoryBooksListNavigatorLetter.MouseDown += new MouseButtonEventHandler( StoryBooksListNavigatorLetter_MouseDown );
                }
                anStoryBooksListNavigatorTextBlock.Inlines.Add( anStoryBooksListNavigatorLetter );
                anStoryBooksListNavigatorTextBlock.Inlines.Add( new Run( " " ) );
            }
            return anStoryBooksListNavigatorTextBlock;
        }

        bool IsLetterInUse( char theLetter )
        {
            // Compares each story book's NavigatorLetter text with the letter and needs the
            // binding to be a List<XElement>.
            return ( ( myDefinitionScenePanelStoryBooksListBox.ItemsSource as List<XElement> ).Where( aStoryBook => aStoryBook.Element( "NavigatorLetter" ).Value == theLetter.ToString( ) ) ).Count( ) > 0;
        }
        #endregion

        #endregion

        #endregion
    }
}
