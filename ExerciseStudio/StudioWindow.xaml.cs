/*
 * Drives the main studio window, where exercises stored as XML files named 'Fallsammlung--*.xml'
 * are picked, inspected, built from story books, saved, imported, exported or deleted. In the
 * administrator edition it also moves archive directories between an archive pool and a data
 * archive. Every rendered view goes through myViewValleVanBrowser.Navigate with a page key and its
 * data, while the list boxes are filled from static list providers and singleton data providers.
 * The window holds two Exercise instances, one for the selection tab and one for the definition
 * tab, and rebuilds both from the data file whenever the exercise list selection changes. After
 * any change on disk the code calls ReloadAllData, rebuilds the affected lists and reselects the
 * changed file, so the selection handler refills both tabs.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Text;
using System.Xml;
using System.Xml.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;
using System.Windows.Documents;
using System.Windows.Markup;
using System.Windows.Media;
using Microsoft.Win32;

namespace TorneNex.SymeLix
{
  /// <summary>
  /// Interaktionslogik für StudioWindow.xaml
  /// </summary>
  public partial class StudioWindow : Window
  {
    /// <summary>
    /// Set to Add or Edit by the add and edit buttons and set back to View by FinishActorCreation;
    /// the actor panel's take button throws while the mode is View.
    /// </summary>
    private DefinitionMode myDefinitionMode = DefinitionMode.View;
    /// <summary>
    /// Exercise shown on the selection tab. SetSelectionData builds it fresh from the selected
    /// item's data file, and the script, data page, call sheet and processing buttons of that tab
    /// read it.
    /// </summary>
    Exercise mySelectionTabExercise = null;
    /// <summary>
    /// Exercise being edited on the definition tab. ResetDefinitionData clears it,
    /// SetDefinitionData recreates it from the data file, and the save, scene editor and add actor
    /// paths create an empty one on demand. Every sequence, scene and save operation acts on this
    /// instance, not on the file.
    /// </summary>
    Exercise myDefinitionTabExercise = null;
    /// <summary>
    /// Created only in InitializeArchive, which runs only when the edition makes the archive tab
    /// visible; the archive refresh methods read it, so they rely on that tab being shown.
    /// </summary>
    private ExercisesArchiveListProvider myArchiveListProvider = null;

    public StudioWindow()
    {
      // InitializeComponent must run first because Initialize reads and fills the named XAML
      // controls.
      InitializeComponent();
      Initialize();
      this.WindowState = WindowState.Maximized;
    }


    #region public methods

    /// <summary>
    /// Renders the exception inside the embedded browser rather than in a dialog, so the window
    /// stays usable after a failure that is passed here.
    /// </summary>
    public void HandleException(Exception theException)
    {
      myViewValleVanBrowser.Navigate
        (
          "Exception",
          theException
        );
    }

    #endregion public methods


    #region event handlers
    #region file menu event handlers

    private void myFilePrintMenuItem_Click(object theSender, RoutedEventArgs theEventArguments)
    {
      myViewValleVanBrowser.Print();
    }

    private void myFileSavePdfMenuItem_Click(object theSender, RoutedEventArgs theEventArguments)
    {
      myViewValleVanBrowser.SavePdf();
    }

    private void myFileSaveXpsMenuItem_Click(object theSender, RoutedEventArgs theEventArguments)
    {
      myViewValleVanBrowser.SaveXps();
    }

    private void myFileExitMenuItem_Click(object theSender, RoutedEventArgs theEventArguments)
    {
      Application.Current.Shutdown();
    }

    #endregion file menu event handlers
    #region administration menu event handlers

    private void myDataReloadMenuItem_Click(object theSender, RoutedEventArgs theEventArguments)
    {
      // The wait cursor is set globally through Mouse.OverrideCursor and cleared by assigning null
      // once all reloads are done.
      Mouse.OverrideCursor = Cursors.Wait;
      // Medical record data is reloaded before the story books grid is refilled, and exercise data
      // before the exercise lists are rebuilt, so each list reads fresh data.
      MedicalRecordProvider.Instance.ReloadData();
      FillDefinitionActorPanelStoryBooksGrid();
      ExercisesProvider.Instance.ReloadData();
      InitializeSelectionExercisesStoryBooksListBox();
      InitializeArchiveUserExercisesStoryBooksListBox();
      Mouse.OverrideCursor = null;
    }

    private void myExerciseDataFilesLoadMenuItem_Click(object theSender, RoutedEventArgs theEventArguments)
    {
      System.Windows.Forms.OpenFileDialog myOpenFileDialog = new System.Windows.Forms.OpenFileDialog();
      try
      {
        // Only 'Fallsammlung--*.xml' files are offered and several may be picked;
        // AddExerciseFileData checks the names once more before loading them in place.
        myOpenFileDialog.Filter = "SymeLix Exercises (Fallsammlung--*.xml)|Fallsammlung--*.xml";
        myOpenFileDialog.Multiselect = true;
        myOpenFileDialog.InitialDirectory = PathProvider.Instance.UserExercisesRootDirectoryPath;
        myOpenFileDialog.RestoreDirectory = true;
        if(myOpenFileDialog.ShowDialog() == System.Windows.Forms.DialogResult.OK)
        {
          AddExerciseFileData(myOpenFileDialog.FileNames);
        }
      }
      catch(Exception myExceptionObject)
      {
        // Any failure, from the dialog or from loading a file, reaches the caller wrapped in a
        // GarralioToolException; a load failure may already have been wrapped once by
        // AddExerciseFileData.
        throw new GarralioToolException("Import Exercises from XML specification files failed.", myExceptionObject);
      }
    }

    private void myStudyDataFilesLoadMenuItem_Click(object theSender, RoutedEventArgs theEventArguments)
    {
      System.Windows.Forms.OpenFileDialog myOpenFileDialog = new System.Windows.Forms.OpenFileDialog();
      try
      {
        // Studies use the 'Fallbeispiel--' prefix and, unlike exercises, are loaded into
        // MedicalRecordProvider.
        myOpenFileDialog.Filter = "SymeLix Fallbeispiele (Fallbeispiel--*.xml)|Fallbeispiel--*.xml";
        myOpenFileDialog.Multiselect = true;
        myOpenFileDialog.InitialDirectory = PathProvider.Instance.UserExercisesRootDirectoryPath;
        myOpenFileDialog.RestoreDirectory = true;
        if(myOpenFileDialog.ShowDialog() == System.Windows.Forms.DialogResult.OK)
        {
          AddStudyFileData(myOpenFileDialog.FileNames);
        }
      }
      catch(Exception myExceptionObject)
      {
        throw new GarralioToolException("Import studies from XML specification files failed.", myExceptionObject);
      }
    }

    #endregion administration menu event handlers
    #region help menu event handlers

    private void myHelpImpressumMenuItem_Click(object theSender, RoutedEventArgs theEventArguments)
    {
      // Uses the same 'XhtmlFilePath::' key format as ShowFileDataSummary, here with a relative
      // path.
      myViewValleVanBrowser.Navigate("XhtmlFilePath::Data\\Documents\\Text\\Impressum.xhtml");
    }

    #endregion help menu event handlers

    private void myValleVanBrowserUserControl_ViewModeChanged(object sender, RoutedPropertyChangedEventArgs<ValleVanBrowser.ValleVanBrowserViewMode> theEventArguments)
    {
      // In Full mode columns 0 and 1 shrink to zero width so column 2 takes the whole work plane;
      // any other mode restores the two star columns around the 3-pixel column 1.
      if(theEventArguments.NewValue == ValleVanBrowser.ValleVanBrowserViewMode.Full)
      {
        myWorkPlaneGrid.ColumnDefinitions[0].Width = new GridLength(0, GridUnitType.Pixel);
        myWorkPlaneGrid.ColumnDefinitions[1].Width = new GridLength(0, GridUnitType.Pixel);
        myWorkPlaneGrid.ColumnDefinitions[2].Width = new GridLength(1, GridUnitType.Star);
      }
      else
      {
        myWorkPlaneGrid.ColumnDefinitions[0].Width = new GridLength(1, GridUnitType.Star);
        myWorkPlaneGrid.ColumnDefinitions[1].Width = new GridLength(3, GridUnitType.Pixel);
        myWorkPlaneGrid.ColumnDefinitions[2].Width = new GridLength(1, GridUnitType.Star);
      }
    }
    #endregion event handlers


    #region initialization

    private void Initialize()
    {
      // Medical record data must be loaded before InitializeDefinition, which reads
      // LocationTitles, and InitializeEdition must run before the visibility test below because
      // only it can make the archive tab visible.
      MedicalRecordProvider.Instance.LoadData();
      InitializeEdition();
      InitializeBrowser();
      InitializeSelection();
      InitializeFind();
      InitializeDefinition();
      if(myArchivTabItem.Visibility == Visibility.Visible)
        InitializeArchive();
    }

    private void InitializeEdition()
    {
      // Configuration.xml is read from the working directory. An Edition value starting with
      // 'Administrator' swaps the trainer menu for the administrator menu and shows the archive
      // tab; any other value leaves the XAML defaults. A missing Edition element makes .Value
      // throw.
      XElement myXMLConfiguration = XElement.Load("Configuration.xml");
      if(myXMLConfiguration.Element("Edition").Value.StartsWith("Administrator"))
      {
        myTrainerDataMenuItem.Visibility = Visibility.Collapsed;
        myAdministratorDataMenuItem.Visibility = Visibility.Visible;
        myArchivTabItem.Visibility = Visibility.Visible;
      }
    }

    private void InitializeBrowser()
    {
      myViewValleVanBrowser.Initialize("ExerciseStudio");
    }

    private void InitializeSelection()
    {
      InitializeSelectionExercisesStoryBooksListBox();
      InitializeSelectionQualificationListBox();
    }

    private void InitializeSelectionExercisesStoryBooksListBox()
    {
      // Rebinding to ExercisesListProvider.TitleItems refreshes the list, and the sort is applied
      // on the collection's default view, keyed on the Title child's value through the indexer
      // path 'Element[Title].Value'.
      myExercisesStoryBooksListBox.ItemsSource = ExercisesListProvider.TitleItems;
      ICollectionView theView = CollectionViewSource.GetDefaultView(myExercisesStoryBooksListBox.ItemsSource);
      theView.SortDescriptions.Add(new SortDescription("Element[Title].Value", ListSortDirection.Ascending));
    }

    private void InitializeSelectionQualificationListBox()
    {
      myQualificationListBox.ItemsSource = QualificationListProvider.TitleItems;
      // Preselects index 2. The script, call sheet, processing and study views read the Title of
      // this selection, so a selection must exist here when they run.
      myQualificationListBox.SelectedIndex = 2;
    }

    private void InitializeFind()
    {
    }

    private void InitializeDefinition()
    {
      InitializeDefinitionLocationIdComboBox();
      InitializeDefinitionScenePanel();
    }

    private void InitializeDefinitionLocationIdComboBox()
    {
      // The leading empty entry offers an empty Id in the scene editor, and the location titles
      // follow in alphabetical order.
      myDefinitionLocationSceneEditorIdComboBox.Items.Add("");
      foreach(XAttribute myTitle in MedicalRecordProvider.Instance.LocationTitles.OrderBy(aTitle => aTitle.Value))
      {
        myDefinitionLocationSceneEditorIdComboBox.Items.Add(myTitle.Value);
      }
    }

    private void InitializeDefinitionScenePanel()
    {
      InitializeLateralityListBox();
      InitializeStressFactorsListBox();
    }

    private void InitializeLateralityListBox()
    {
      myDefinitionActorPanelLateralityListBox.ItemsSource = LateralityListProvider.TitleItems;
      // Index 1 is the default laterality; ResetDefinitionActorPanelControls restores the same
      // index, so both places must change together.
      myDefinitionActorPanelLateralityListBox.SelectedIndex = 1;
      myDefinitionActorPanelRichTextBox.Document = new FlowDocument();
    }

    private void InitializeStressFactorsListBox()
    {
      myDefinitionActorPanelStressFactorsListBox.ItemsSource = StressFactorListProvider.TitleItems;
      // Sorting first by DisplayClass and then by Title keeps the entries in title order inside
      // each DisplayClass group added below.
      ICollectionView theListView = CollectionViewSource.GetDefaultView(myDefinitionActorPanelStressFactorsListBox.ItemsSource);
      theListView.SortDescriptions.Add(new SortDescription("Element[DisplayClass].Value", ListSortDirection.Ascending));
      theListView.SortDescriptions.Add(new SortDescription("Element[Title].Value", ListSortDirection.Ascending));
      theListView.GroupDescriptions.Add(new PropertyGroupDescription("Element[DisplayClass].Value"));
    }

    private void ReinitializeSelectionExercisesStoryBooksListBox(string theExerciseFilePath)
    {
      // Rebuilding first and then setting SelectedItem fires the selection handler, which refills
      // both tabs from the matching file. If several items share the path the last one wins; with
      // no match nothing is selected.
      InitializeSelectionExercisesStoryBooksListBox();
      foreach(XElement myItem in myExercisesStoryBooksListBox.Items)
      {
        if(myItem.Element("DataFilePath") != null && myItem.Element("DataFilePath").Value == theExerciseFilePath)
          myExercisesStoryBooksListBox.SelectedItem = myItem;
      }
    }

    private void InitializeDefinitionExercisesStoryBooksListBox(string[] theExerciseFilePathList)
    {
      // With several files none is selected. With exactly one, the list reselects it whether or
      // not it passed the name filter in AddExerciseFileData.
      if(theExerciseFilePathList.Length > 1)
      {
        InitializeSelectionExercisesStoryBooksListBox();
      }
      else
      {
        ReinitializeSelectionExercisesStoryBooksListBox(theExerciseFilePathList[0]);
      }
    }

    private void InitializeArchive()
    {
      myArchiveListProvider = new ExercisesArchiveListProvider();
      // The provider must exist before RefreshArchiveArchiveControls reads its PoolItems and
      // UsedItems.
      RefreshArchiveArchiveControls();
      InitializeArchiveUserExercisesStoryBooksListBox();
    }

    private void InitializeArchiveUserExercisesStoryBooksListBox()
    {
      // Lists only user exercises, from UserTitleItems, sorted by title like the selection list.
      myArchiveUserExercisesStoryBooksListBox.ItemsSource = ExercisesListProvider.UserTitleItems;
      ICollectionView myUserExercisesView = CollectionViewSource.GetDefaultView(myArchiveUserExercisesStoryBooksListBox.ItemsSource);
      myUserExercisesView.SortDescriptions.Add(new SortDescription("Element[Title].Value", ListSortDirection.Ascending));
    }

    #endregion initialization

    #region archive handling

    private void myArchiveAddAllDataButton_Click(object sender, RoutedEventArgs e)
    {
      // Each archive button first changes the directories on disk and then rebuilds both lists,
      // the button states and the exercise selection list from the new state.
      CopyAllDataDirectorysFromArchiveToDataArchive();
      RefreshArchiveArchiveControls();
    }

    private void myArchiveAddSelectedDataButton_Click(object sender, RoutedEventArgs e)
    {
      CopySelectedDataDirectorysFromArchiveToDataArchive();
      RefreshArchiveArchiveControls();
    }

    private void myArchiveRemoveSelectedDataButton_Click(object sender, RoutedEventArgs e)
    {
      RemoveSelectedDataDirectorysFromDataArchive();
      RefreshArchiveArchiveControls();
    }

    private void myArchiveRemoveAllDataButton_Click(object sender, RoutedEventArgs e)
    {
      EmptyDataArchive();
      RefreshArchiveArchiveControls();
    }

    private void myArchivePooledListBox_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
    {
      // Clicking the outer list only clears its selection; the add and remove buttons act on the
      // entries whose check box is set, never on the list selection.
      myArchivePooledListBox.SelectedItems.Clear();
    }

    private void myArchiveUsedListBox_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
    {
      myArchiveUsedListBox.SelectedItems.Clear();
    }

    private void ArchiveListBoxItemPanel_MouseLeave(object sender, MouseEventArgs e)
    {
      // Wired to every entry panel in GetArchiveListBoxItem, so leaving any entry clears the outer
      // selection in both lists.
      myArchivePooledListBox.SelectedItems.Clear();
      myArchiveUsedListBox.SelectedItems.Clear();
    }

    private void myArchiveFileListBox_MouseLeftButtonUp(object theSender, MouseButtonEventArgs e)
    {
      // The sender is one entry's inner file list. SelectedItem is null when the click missed a
      // file item, and then nothing happens.
      ListBoxItem mySelectedFileListBoxItem = (theSender as ListBox).SelectedItem as ListBoxItem;
      if(mySelectedFileListBoxItem == null) return;
      SetArchiveFileListBoxesSelection(mySelectedFileListBoxItem);
      ShowFileDataSummary(GetArchiveFileListBoxItemFileInfo(mySelectedFileListBoxItem));
    }

    private void ArchiveListBoxItemPanelCaption_MouseDown(object theSender, MouseButtonEventArgs e)
    {
      // Starts a move drag whose data is the caption text, which is the directory name. DoDragDrop
      // blocks until the drop ends, and the target handlers read the text back as 'System.String'.
      DragDrop.DoDragDrop
        (
          theSender as TextBlock,
          (theSender as TextBlock).Text,
          DragDropEffects.Move
        );
    }

    private void myArchivePooledListBox_DragOver(object sender, DragEventArgs theEventArguments)
    {
      // Any drag that carries string data is accepted as a move. Marking the event handled keeps
      // the list box's default drag handling from replacing this effect.
      theEventArguments.Effects = DragDropEffects.None;
      if(theEventArguments.Data.GetData("System.String") != null)
        theEventArguments.Effects = DragDropEffects.Move;
      theEventArguments.Handled = true;
    }

    private void myArchivePooledListBox_Drop(object sender, DragEventArgs theEventArguments)
    {
      // Dropping on the pooled list takes the named directory out of the data archive; the string
      // is used as the directory name as it comes.
      RemoveDataDirectoryFromDataArchive(theEventArguments.Data.GetData("System.String") as string);
      RefreshArchiveArchiveControls();
    }

    private void myArchiveUsedListBox_DragOver(object sender, DragEventArgs theEventArguments)
    {
      theEventArguments.Effects = DragDropEffects.None;
      if(theEventArguments.Data.GetData("System.String") != null)
        theEventArguments.Effects = DragDropEffects.Move;
      theEventArguments.Handled = true;
    }

    private void myArchiveUsedListBox_Drop(object sender, DragEventArgs theEventArguments)
    {
      // Dropping on the used list copies the named directory from the archive into the data
      // archive.
      CopyDataDirectoryFromArchiveToDataArchive(theEventArguments.Data.GetData("System.String") as string);
      RefreshArchiveArchiveControls();
    }



    #region user exercises

    #region event handlers
    #region user exercise handling

    private void myUserExerciseDataFileNameTextBox_MouseDown(object sender, MouseButtonEventArgs e)
    {
      // The text box's Tag holds the full path of the selected user exercise file, which is loaded
      // and shown as an XML tree.
      myViewValleVanBrowser.Navigate("XmlTree", XElement.Load(myUserExerciseDataFileNameTextBox.Tag as string), null);
    }

    private void myArchiveUserDeleteButton_Click(object sender, RoutedEventArgs e)
    {
      try
      {
        Mouse.OverrideCursor = Cursors.Wait;
        // Deletes the file named in Tag, then reloads all exercise data before rebuilding the user
        // list and the selection list, so neither shows the removed file.
        RemoveUserExerciseDataFile(myUserExerciseDataFileNameTextBox.Tag as string);
        ReloadAllData();
        InitializeArchiveUserExercisesStoryBooksListBox();
        InitializeSelectionExercisesStoryBooksListBox();
      }
      finally
      {
        Mouse.OverrideCursor = null;
      }
    }

    private void myArchiveUserImportButton_Click(object sender, RoutedEventArgs e)
    {
      System.Windows.Forms.OpenFileDialog myOpenFileDialog = new System.Windows.Forms.OpenFileDialog();
      try
      {
        myOpenFileDialog.Filter = "SymeLix Exercises (Fallsammlung--*.xml)|Fallsammlung--*.xml";
        myOpenFileDialog.Multiselect = true;
        myOpenFileDialog.InitialDirectory = PathProvider.Instance.UserExercisesRootDirectoryPath;
        myOpenFileDialog.RestoreDirectory = true;
        if(myOpenFileDialog.ShowDialog() == System.Windows.Forms.DialogResult.OK)
        {
          // Unlike the menu import, which loads files in place into ExercisesProvider, this copies
          // them into the user exercises data directory and then reloads.
          ImportExercises(myOpenFileDialog.FileNames);
        }
      }
      catch(Exception myExceptionObject)
      {
        throw new GarralioToolException("Import Exercises from XML specification files failed.", myExceptionObject);
      }
    }

    private void myArchiveUserExportButton_Click(object sender, RoutedEventArgs e)
    {
      System.Windows.Forms.OpenFileDialog myOpenDirectoryDialog = new System.Windows.Forms.OpenFileDialog();
      System.Windows.Forms.FolderBrowserDialog myFolderBrowserDialog = new System.Windows.Forms.FolderBrowserDialog();
      try
      {
        myOpenDirectoryDialog.Filter = "SymeLix Exercises (Fallsammlung--*.xml)|Fallsammlung--*.xml";
        myOpenDirectoryDialog.Multiselect = true;
        // The first dialog picks the files to export from the user exercises data directory, and
        // only after that is the target folder asked for; canceling either dialog exports nothing.
        myOpenDirectoryDialog.InitialDirectory = ExercisesProvider.Instance.UserExercisesDataRootDirectoryPath;
        myOpenDirectoryDialog.RestoreDirectory = true;
        if(myOpenDirectoryDialog.ShowDialog() == System.Windows.Forms.DialogResult.OK)
        {
          myFolderBrowserDialog.ShowNewFolderButton = true;
          myFolderBrowserDialog.RootFolder = System.Environment.SpecialFolder.MyComputer;
          if(myFolderBrowserDialog.ShowDialog() == System.Windows.Forms.DialogResult.OK)
          {
            ExportExercises(myFolderBrowserDialog.SelectedPath, myOpenDirectoryDialog.FileNames);
          }
        }
      }
      catch(Exception myExceptionObject)
      {
        throw new GarralioToolException("Export Exercises to XML specification files failed.", myExceptionObject);
      }
    }

    #endregion user exercise handling
    #endregion event handlers


    #region user exercise import / export copy methods

    private void ImportExercises(string[] theSpecificationFilePaths)
    {
      // Copies first, then reloads all data, then rebuilds the lists; rebuilding before the reload
      // would show the old set.
      CopyImportData(theSpecificationFilePaths);
      ReloadAllData();
      InitializeArchiveUserExercisesStoryBooksListBox();
      InitializeSelectionExercisesStoryBooksListBox();
    }

    private void CopyImportData(string[] theSpecificationFilePaths)
    {
      foreach(string mySpecificationFilePath in theSpecificationFilePaths)
      {
        FileInfo myFileInfo = new FileInfo(mySpecificationFilePath);
        // Each file keeps its name and overwrites a file of the same name in the user exercises
        // data directory.
        File.Copy(myFileInfo.FullName, String.Format("{0}/{1}", ExercisesProvider.Instance.UserExercisesDataRootDirectoryPath, myFileInfo.Name), true);
      }
    }

    private void ExportExercises(string theTargetDirectory, string[] theSpecificationFilePaths)
    {
      CopyExportData(theTargetDirectory, theSpecificationFilePaths);
    }

    private void CopyExportData(string theTargetDirectory, string[] theSpecificationFilePaths)
    {
      foreach(string mySpecificationFilePath in theSpecificationFilePaths)
      {
        FileInfo myFileInfo = new FileInfo(mySpecificationFilePath);
        // The same copy as CopyImportData, but into the chosen folder, overwriting files of the
        // same name.
        File.Copy(myFileInfo.FullName, String.Format("{0}/{1}", theTargetDirectory, myFileInfo.Name), true);
      }
    }

    private void RemoveUserExerciseDataFile(string theUserExerciseDataFilePath)
    {
      try
      {
        // A missing or null path is skipped because File.Exists returns false for it; a failing
        // delete is wrapped in a GarralioToolException.
        if(File.Exists(theUserExerciseDataFilePath))
          File.Delete(theUserExerciseDataFilePath);
      }
      catch(Exception myExceptionObject)
      {
        throw new GarralioToolException(String.Format("Remove user Exercise data file '{0}' failed.", theUserExerciseDataFilePath), myExceptionObject);
      }
    }

    #endregion user exercise import / export copy methods
    #endregion user exercises


    private void CopyAllDataDirectorysFromArchiveToDataArchive()
    {
      // Each entry is the StackPanel from GetArchiveListBoxItem: Children[0] is the check box and
      // Children[1] the expander whose header text is the directory name. All archive loops rely
      // on that child order.
      foreach(StackPanel myStackPanel in myArchivePooledListBox.Items)
      {
        CopyDataDirectoryFromArchiveToDataArchive((((myStackPanel.Children[1] as Expander).Header as TextBlock).Text));
      }
    }

    private void CopySelectedDataDirectorysFromArchiveToDataArchive()
    {
      foreach(StackPanel myStackPanel in myArchivePooledListBox.Items)
      {
        // IsChecked.Value is read directly; the check boxes are created as plain two-state boxes.
        if((myStackPanel.Children[0] as CheckBox).IsChecked.Value)
        {
          CopyDataDirectoryFromArchiveToDataArchive((((myStackPanel.Children[1] as Expander).Header as TextBlock).Text));
        }
      }
    }

    private void RemoveSelectedDataDirectorysFromDataArchive()
    {
      // Removes only the checked entries of the used list, so unchecked directories stay in the
      // data archive.
      foreach(StackPanel myStackPanel in myArchiveUsedListBox.Items)
      {
        if((myStackPanel.Children[0] as CheckBox).IsChecked.Value)
        {
          RemoveDataDirectoryFromDataArchive((((myStackPanel.Children[1] as Expander).Header as TextBlock).Text));
        }
      }
    }

    private void EmptyDataArchive()
    {
      // Iterates the current items without changing them; the caller rebuilds the list only after
      // all directories are removed.
      foreach(StackPanel myStackPanel in myArchiveUsedListBox.Items)
      {
        RemoveDataDirectoryFromDataArchive((((myStackPanel.Children[1] as Expander).Header as TextBlock).Text));
      }
    }

    private void CopyDataDirectoryFromArchiveToDataArchive(string theDataDirectoryName)
    {
      // Both paths are relative to the working directory, with the directory name appended
      // unchanged.
      string mySourceDataDirectory = String.Format("Archive\\Übungen\\{0}", theDataDirectoryName);
      string myTargetDataDirectory = String.Format("Data-Archive\\Übungen\\{0}", theDataDirectoryName);
      if(!Directory.Exists(myTargetDataDirectory)) Directory.CreateDirectory(myTargetDataDirectory);
      // Only top-level files whose names contain '--' are copied, overwriting existing copies. For
      // a directory 'X' holding 'Fallsammlung--a.xml' and 'notes.txt', only the first reaches
      // Data-Archive\Übungen\X.
      foreach(string mySourceDataFile in Directory.GetFiles(mySourceDataDirectory, "*--*.*", SearchOption.TopDirectoryOnly))
      {
        string myDataFileName = Path.GetFileName(mySourceDataFile);
        File.Copy
          (
            String.Format("{0}\\{1}", mySourceDataDirectory, myDataFileName),
            String.Format("{0}\\{1}", myTargetDataDirectory, myDataFileName),
            true
          );
      }
    }

    private void RemoveDataDirectoryFromDataArchive(string theDataDirectoryName)
    {
      string myDataDirectory = String.Format("Data-Archive\\Übungen\\{0}", theDataDirectoryName);
      // A directory that is not in the data archive is left alone, so a second removal of the same
      // name does nothing.
      if(!Directory.Exists(myDataDirectory)) return;
      foreach(string myDataFile in Directory.GetFiles(myDataDirectory, "*--*.*", SearchOption.TopDirectoryOnly))
      {
        File.Delete(myDataFile);
      }
      // Directory.Delete without recursion throws an IOException when anything not matched by
      // '*--*.*' remains, so the directory is removed only when it held such files alone.
      Directory.Delete(myDataDirectory);
    }

    private void RefreshArchiveArchiveControls()
    {
      // Both lists are rebuilt before the buttons, which read their item counts. The archive data
      // is then reloaded so the selection list shows the current data archive.
      RefreshArchivePooledListBox();
      RefreshArchiveUsedListBox();
      RefreshArchiveShiftButtons();
      ExercisesProvider.Instance.ReloadArchiveData();
      InitializeSelectionExercisesStoryBooksListBox();
    }

    private void RefreshArchivePooledListBox()
    {
      myArchivePooledListBox.Items.Clear();
      foreach(XElement myArchiveListItem in myArchiveListProvider.PoolItems)
      {
        myArchivePooledListBox.Items.Add(GetArchiveListBoxItem(myArchiveListItem));
      }
    }

    private void RefreshArchiveUsedListBox()
    {
      myArchiveUsedListBox.Items.Clear();
      foreach(XElement myArchiveListItem in myArchiveListProvider.UsedItems)
      {
        myArchiveUsedListBox.Items.Add(GetArchiveListBoxItem(myArchiveListItem));
      }
    }

    private void RefreshArchiveShiftButtons()
    {
      // The add buttons need at least one pooled entry and the remove buttons at least one used
      // entry; each pair shares one state.
      myArchiveAddSelectedDataButton.IsEnabled = !(myArchivePooledListBox.Items.Count == 0);
      myArchiveAddAllDataButton.IsEnabled = myArchiveAddSelectedDataButton.IsEnabled;
      myArchiveRemoveSelectedDataButton.IsEnabled = !(myArchiveUsedListBox.Items.Count == 0);
      myArchiveRemoveAllDataButton.IsEnabled = myArchiveRemoveSelectedDataButton.IsEnabled;
    }

    private StackPanel GetArchiveListBoxItem(XElement theItemData)
    {
      // Builds the entry layout that every archive loop relies on: check box first, expander
      // second.
      StackPanel myReturnValue = new StackPanel();
      myReturnValue.Orientation = Orientation.Horizontal;
      myReturnValue.MouseLeave += ArchiveListBoxItemPanel_MouseLeave;
      myReturnValue.Children.Add(GetArchiveListBoxItemCheckBox());
      myReturnValue.Children.Add(GetArchiveListBoxItemExpander(theItemData));
      return myReturnValue;
    }

    private CheckBox GetArchiveListBoxItemCheckBox()
    {
      return new CheckBox();
    }

    private Expander GetArchiveListBoxItemExpander(XElement theItemData)
    {
      Expander myReturnValue = new Expander();
      myReturnValue.Header = GetArchiveListBoxItemExpanderHeader(theItemData);
      myReturnValue.Content = GetArchiveListBoxItemExpanderContent(theItemData);
      return myReturnValue;
    }

    private TextBlock GetArchiveListBoxItemExpanderHeader(XElement theItemData)
    {
      TextBlock myReturnValue = new TextBlock();
      // The Name attribute serves as both the shown caption and the directory name used by the
      // copy, remove and drag operations.
      myReturnValue.Text = theItemData.Attribute("Name").Value;
      myReturnValue.MouseDown += ArchiveListBoxItemPanelCaption_MouseDown;
      return myReturnValue;
    }

    private ListBox GetArchiveListBoxItemExpanderContent(XElement theItemData)
    {
      ListBox myReturnValue = new ListBox();
      myReturnValue.BorderBrush = null;
      myReturnValue.Margin = new Thickness(30, 0, 0, 0);
      // Each expander holds its own ListBox of file names, whose click handler resolves the file
      // and shows it.
      myReturnValue.MouseLeftButtonUp += myArchiveFileListBox_MouseLeftButtonUp;
      foreach(XElement myFileData in theItemData.Elements("File"))
      {
        TextBlock myFileName = new TextBlock();
        myFileName.Text = myFileData.Attribute("Name").Value;
        ListBoxItem myListBoxItem = new ListBoxItem();
        myListBoxItem.Content = myFileName;
        myReturnValue.Items.Add(myListBoxItem);
      }
      return myReturnValue;
    }

    private void SetArchiveFileListBoxesSelection(ListBoxItem theNewSelectedItem)
    {
      ResetArchiveFileListBoxSelections(myArchivePooledListBox);
      ResetArchiveFileListBoxSelections(myArchiveUsedListBox);
      // Clearing every inner list first leaves exactly one file selected across both archive
      // lists.
      theNewSelectedItem.IsSelected = true;
    }

    private void ResetArchiveFileListBoxSelections(ListBox aArchiveListBox)
    {
      foreach(StackPanel myArchiveListBoxItemStackPanel in aArchiveListBox.Items)
      {
        // Reaches each entry's inner file list through the Children[1] expander, the same layout
        // GetArchiveListBoxItem builds.
        foreach(ListBoxItem myArchiveListBoxItemExpanderListBoxItem in ((myArchiveListBoxItemStackPanel.Children[1] as Expander).Content as ListBox).Items)
        {
          myArchiveListBoxItemExpanderListBoxItem.IsSelected = false;
        }
      }
    }

    private FileInfo GetArchiveFileListBoxItemFileInfo(ListBoxItem theListBoxItem)
    {
      // Walks the parent chain from file item to inner list, expander, entry panel and outer list,
      // and the outer list's name picks the archive pool or the data archive. File
      // 'Fallsammlung--a.xml' under entry 'X' in the pooled list gives
      // 'Archive/Übungen\X\Fallsammlung--a.xml', relative to the working directory.
      string myRepositoryType = ((((theListBoxItem.Parent as ListBox).Parent as Expander).Parent as StackPanel).Parent as ListBox).Name == myArchivePooledListBox.Name
        ? "Archive/Übungen"
        : "Data-Archive/Übungen";
      string myRepositoryName = (((theListBoxItem.Parent as ListBox).Parent as Expander).Header as TextBlock).Text;
      string myFileName = (theListBoxItem.Content as TextBlock).Text;
      return new FileInfo(String.Format("{0}\\{1}\\{2}", myRepositoryType, myRepositoryName, myFileName));
    }

    private void ShowFileDataSummary(FileInfo theFileInfo)
    {
      // XHTML files are shown directly. XML files are told apart by name prefix, and studies and
      // exercises each go through their own XSLT summary stylesheet; any other file raises
      // NotImplementedException.
      if(theFileInfo.Extension == ".xhtml")
      {
        myViewValleVanBrowser.Navigate(String.Format("XhtmlFilePath::{0}", theFileInfo.FullName));
      }
      else if(theFileInfo.Name.StartsWith("Fallbeispiel--"))
      {
        myViewValleVanBrowser.Navigate("XmlData", XElement.Load(theFileInfo.FullName), new FileInfo("Data\\Xslt\\StudySummary-Xaml.xslt"));
      }
      else if(theFileInfo.Name.StartsWith("Fallsammlung--"))
      {
        myViewValleVanBrowser.Navigate("XmlData", XElement.Load(theFileInfo.FullName), new FileInfo("Data\\Xslt\\ExerciseSummary-Xaml.xslt"));
      }
      else
      {
        throw new NotImplementedException(String.Format("Show File Data Summary of file '{0}' failed. File Type is not supported.", theFileInfo.FullName));
      }
    }
    #endregion archive handling


    #region selection event handlers
    #region selection list box event handlers

    private void myExercisesStoryBooksListBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
    {
      // Both tabs are cleared before anything is set, so a null selection or an item with an Error
      // element keeps no values from the previous exercise.
      ResetSelectionData();
      ResetDefinitionData();
      if(myExercisesStoryBooksListBox.SelectedItem != null)
      {
        // The selection tab builds an Exercise even for an item marked with Error;
        // IsViewSelectionActionOperable later refuses to show it.
        SetSelectionData(myExercisesStoryBooksListBox.SelectedItem as XElement);
        SetDefinitionData(myExercisesStoryBooksListBox.SelectedItem as XElement);
      }
    }

    private void myExercisesStoryBooksListBox_DragOver(object sender, DragEventArgs theEventArguments)
    {
      theEventArguments.Effects = DragDropEffects.None;
      // Copy is offered when at least one dropped path is a 'Fallsammlung--*.xml' file;
      // AddExerciseFileData later skips the other paths of the same drop.
      if(theEventArguments.Data.GetData("FileDrop") != null)
      {
        foreach(string myFilePath in theEventArguments.Data.GetData("FileDrop") as string[])
        {
          FileInfo myFile = new FileInfo(myFilePath);
          if((myFile.Name.StartsWith("Fallsammlung--")) && (myFile.Extension == ".xml"))
          {
            theEventArguments.Effects = DragDropEffects.Copy;
            break;
          }
        }
      }
      theEventArguments.Handled = true;
    }

    private void myExercisesStoryBooksListBox_Drop(object sender, DragEventArgs theEventArguments)
    {
      AddExerciseFileData(theEventArguments.Data.GetData("FileDrop") as string[]);
    }

    #endregion selection list box event handlers
    #region exercise information event handlers

    private void myExerciseDataFileNameTextBlock_MouseDown(object sender, RoutedEventArgs e)
    {
      // Shows the data file first and then starts a file drag of it, so pressing on the name both
      // previews the file and lets it be dragged out.
      ViewDataFile();
      EnableDataFileDragDrop();
    }

    private void myExerciseInformationFileNameTextBlock_MouseDown(object sender, RoutedEventArgs e)
    {
      // The text block's Tag holds the information file path shown in the browser.
      myViewValleVanBrowser.Navigate(String.Format("XhtmlFilePath::{0}", myExerciseInformationFileNameTextBlock.Tag as string));
    }

    #endregion exercise information event handlers
    #region sequences list event handlers

    private void mySequencesStoryBooksListBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
    {
      // An empty selection and a sequence whose Type attribute is 'Error' both show a blank
      // document.
      if((mySequencesStoryBooksListBox.SelectedIndex != -1) && ((mySequencesStoryBooksListBox.SelectedItem as XElement).Attribute("Type").Value != "Error"))
      {
        // DocumentTransformer turns the sequence description into a XAML string, which XamlReader
        // parses back; the 'as' cast yields null when the root is not a FlowDocument.
        XElement myActorSequenceDescription = mySelectionTabExercise.CreateActorSequenceDescription(mySequencesStoryBooksListBox.SelectedIndex);
        StringWriter myStringWriter = DocumentTransformer.GetSequenceDescriptionXamlStringWriter(myActorSequenceDescription);
        string myXamlString = myStringWriter.ToString();
        StringReader myStringReader = new StringReader(myXamlString);
        XmlReader myXmlReader = XmlReader.Create(myStringReader);
        FlowDocument myFlowDocument = XamlReader.Load(myXmlReader) as FlowDocument;
        mySequenceDescriptionRichTextBox.Document = myFlowDocument;
      }
      else
      {
        mySequenceDescriptionRichTextBox.Document = new FlowDocument();
      }
    }

    #endregion sequences list event handlers
    #region exercise action event handlers

    private void myScriptsButton_Click(object sender, RoutedEventArgs e)
    {
      // Each selection action first runs the check below, which shows a message and returns false
      // when it fails.
      if(IsViewSelectionActionOperable())
        myViewValleVanBrowser.Navigate("ExerciseScripts", mySelectionTabExercise, (myQualificationListBox.SelectedItem as XElement).Element("Title").Value);
    }

    private void myDataPagesButton_Click(object sender, RoutedEventArgs e)
    {
      if(IsViewSelectionActionOperable())
        myViewValleVanBrowser.Navigate("ExerciseDataPages", mySelectionTabExercise, null);
    }

    private void myCallSheetsButton_Click(object sender, RoutedEventArgs e)
    {
      if(IsViewSelectionActionOperable())
        myViewValleVanBrowser.Navigate("ExerciseCallSheets", mySelectionTabExercise, (myQualificationListBox.SelectedItem as XElement).Element("Title").Value);
    }

    private void myProcessingsButton_Click(object sender, RoutedEventArgs e)
    {
      if(IsViewSelectionActionOperable())
        myViewValleVanBrowser.Navigate("ExerciseProcessings", mySelectionTabExercise, (myQualificationListBox.SelectedItem as XElement).Element("Title").Value);
    }

    private bool IsViewSelectionActionOperable()
    {
      // All four conditions must hold: an exercise is loaded, it has sequences, a list item is
      // selected and that item has no Error element. A null Sequences fails here, while an empty
      // one passes.
      if((mySelectionTabExercise != null) && (mySelectionTabExercise.Sequences != null) && (myExercisesStoryBooksListBox.SelectedItems.Count > 0) && ((myExercisesStoryBooksListBox.SelectedItem as XElement).Element("Error") == null))
        return true;
      else
      {
        MessageBox.Show("Anzeige nicht möglich. Übung ist nicht ausreichend spezifiziert.", "Studio Übung - Auswahl", MessageBoxButton.OK, MessageBoxImage.Exclamation);
        return false;
      }
    }

    #endregion exercise action event handlers
    #endregion selection event handlers

    private void SetSelectionData(XElement theExercise)
    {
      // DataFilePath is required here; an item without it makes .Value throw.
      mySelectionTabExercise = new Exercise(theExercise.Element("DataFilePath").Value);
      mySequencesStoryBooksListBox.ItemsSource = new ExerciseSequenceListProvider(mySelectionTabExercise).TitleItems;
    }

    private void ResetSelectionData()
    {
      mySequencesStoryBooksListBox.ItemsSource = null;
    }

    #region definition event handling
    #region definition tab event handlers
    #region definition general information event handlers

    private void SetDefinitionData(XElement theExercise)
    {
      // The file name and path are set before the Error test, so even a faulty exercise shows
      // which file it came from, while everything after it keeps the reset values.
      myDefinitionDataFilePathTextBox.Text = theExercise.Element("DataFileName").Value;
      myDefinitionDataFilePathTextBox.Tag = theExercise.Element("DataFilePath").Value;
      if(theExercise.Element("Error") != null)
        return;
      myDefinitionExerciseTitleTextBox.Text = theExercise.Element("DisplayTitle").Value;
      myDefinitionInformationFileNameTextBox.Text = theExercise.Element("InformationFileName") == null
        ? ""
        : theExercise.Element("InformationFileName").Value;
      myDefinitionInformationFileNameTextBox.Tag = theExercise.Element("InformationFilePath") == null
        ? ""
        : theExercise.Element("InformationFilePath").Value;
      // The information file name box is editable only while its check box is set, and the flag is
      // compared as the string 'True'.
      myDefinitionInformationFileCheckBox.IsChecked = theExercise.Element("InformationFileStatusFlag").Value == "True";
      myDefinitionInformationFileNameTextBox.IsReadOnly = !myDefinitionInformationFileCheckBox.IsChecked.Value;
      SetDefinitionLocationSceneData(theExercise.Element("LocationScene"));
      // A second Exercise is loaded from the same file, so edits on the definition tab never
      // change the selection tab's instance.
      myDefinitionTabExercise = new Exercise(theExercise.Element("DataFilePath").Value);
      myDefinitionExerciseSequencesListBox.ItemsSource = new ExerciseSequenceListProvider(myDefinitionTabExercise).TitleItems;
    }

    private void SetDefinitionLocationSceneData(XElement theLocationScene)
    {
      if(theLocationScene != null)
      {
        myDefinitionLocationSceneTextTextBox.Text = "";
        // Messages are joined with ' / ' and the trailing separator is cut off, so messages 'A'
        // and 'B' give 'A / B / ', trimmed to 'A / B'. With no messages the text stays empty and
        // the length test skips the cut.
        foreach(XElement myMessageElement in theLocationScene.Elements("Message"))
        {
          myDefinitionLocationSceneTextTextBox.Text = myDefinitionLocationSceneTextTextBox.Text + String.Format("{0} / ", myMessageElement.Value);
        }
        if(myDefinitionLocationSceneTextTextBox.Text.Length > 2) 
          myDefinitionLocationSceneTextTextBox.Text = myDefinitionLocationSceneTextTextBox.Text.Substring(0, myDefinitionLocationSceneTextTextBox.Text.Length - 3);
        // Id and display title are written only when the attributes exist, so a scene without them
        // keeps whatever the boxes held before.
        if(theLocationScene.Attribute("Id") != null)
          myDefinitionLocationSceneIdTextBox.Text = theLocationScene.Attribute("Id").Value;
        if(theLocationScene.Attribute("DisplayTitle") != null)
          myDefinitionLocationSceneDisplayTitleTextBox.Text = theLocationScene.Attribute("DisplayTitle").Value;
      }
    }

    private void ResetDefinitionData()
    {
      // Dropping the exercise reference together with the controls leaves the definition tab with
      // nothing to save or show until a new one is set or created.
      myDefinitionTabExercise = null;
      ResetDefinitionIdentificationControls();
    }

    private void AddExerciseFileData(string[] theExerciseFilePathList)
    {
      // A null list is ignored. Each matching file is loaded into ExercisesProvider, and a failure
      // is wrapped and stops the remaining files. Names without the prefix or without the '.xml'
      // extension are skipped.
      if(theExerciseFilePathList != null)
      {
        foreach(string myExerciseFilePath in theExerciseFilePathList)
        {
          FileInfo myFileInfo = new FileInfo(myExerciseFilePath);
          if((myFileInfo.Name.StartsWith("Fallsammlung--")) && (myFileInfo.Extension == ".xml"))
          {
            try
            {
              ExercisesProvider.Instance.LoadExerciseFileData(myExerciseFilePath);
            }
            catch(Exception myExceptionObject)
            {
              throw new GarralioToolException(String.Format("Add Exercise XML specification file '{0}' to Exercises failed.", myExerciseFilePath), myExceptionObject);
            }
          }
        }
        // The list is rebuilt once, after all files are loaded.
        InitializeDefinitionExercisesStoryBooksListBox(theExerciseFilePathList);
      }
    }

    private void AddStudyFileData(string[] theStudyFilePathList)
    {
      if(theStudyFilePathList != null)
      {
        foreach(string myStudyFilePath in theStudyFilePathList)
        {
          FileInfo myFileInfo = new FileInfo(myStudyFilePath);
          if((myFileInfo.Name.StartsWith("Fallbeispiel--")) && (myFileInfo.Extension == ".xml"))
          {
            try
            {
              // Study files are loaded with the source key 'File' and a null third argument.
              MedicalRecordProvider.Instance.LoadStudyFileData(myStudyFilePath, "File", null);
            }
            catch(Exception myExceptionObject)
            {
              throw new GarralioToolException(String.Format("Add study XML specification file '{0}' to medical cases failed.", myStudyFilePath), myExceptionObject);
            }
          }
        }
        FillDefinitionActorPanelStoryBooksGrid();
        // Clearing the exercise selection fires its handler, which resets both tabs now that the
        // story book list has changed.
        myExercisesStoryBooksListBox.SelectedIndex = -1;
      }
    }

    private void ViewDataFile()
    {
      myViewValleVanBrowser.Navigate("XmlTree", XElement.Load(myExerciseDataFileNameTextBlock.Tag as string), null);
    }

    private void EnableDataFileDragDrop()
    {
      // Tag holds the data file path; nothing is dragged when it is null or the file no longer
      // exists.
      string myDataFileName = myExerciseDataFileNameTextBlock.Tag as string;
      if(File.Exists(myDataFileName))
      {
        string[] myFile = {myDataFileName};
        // DoDragDrop blocks until the drop ends, and the FileDrop format carries the path so file
        // targets receive a copy.
        DragDrop.DoDragDrop(this, new DataObject(DataFormats.FileDrop, myFile), DragDropEffects.Copy);
      }
    }

    #endregion definition general information event handlers
    #region definition sequence event handlers

    private void myDefinitionExerciseSequencesListBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
    {
      // With a sequence selected, the preview and the patient location text are built from it;
      // otherwise both are cleared.
      if(myDefinitionExerciseSequencesListBox.SelectedIndex != -1)
      {
        myDefinitionActorPanelPreviewRichTextBox.Document = CreateActorSequenceDescription();
        myDefinitionActorPanelLocationPatientTextBox.Text = CreateActorLocationPatient();
      }
      else
      {
        myDefinitionActorPanelPreviewRichTextBox.Document = new FlowDocument();
        myDefinitionActorPanelLocationPatientTextBox.Text = "";
      }
    }

    #endregion definition sequence event handlers
    #region definition scene event handlers

    private void myDefinitionLocationSceneOpenEditorButton_Click(object sender, RoutedEventArgs e)
    {
      // With no exercise loaded a new empty one is created, as when adding an actor. A missing
      // LocationScene fills the editor with empty fields.
      if(myDefinitionTabExercise == null) myDefinitionTabExercise = new Exercise();
      // Each getter returns an empty string for a missing scene or attribute, so the editor never
      // shows null.
      myDefinitionLocationSceneEditorIdComboBox.Text = GetLocationSceneId(myDefinitionTabExercise.LocationScene);
      myDefinitionLocationSceneEditorDisplayTitleTextBox.Text = GetLocationSceneDisplayTitle(myDefinitionTabExercise.LocationScene);
      myDefinitionLocationSceneEditorTextTextBox.Text = GetLocationSceneText(myDefinitionTabExercise.LocationScene);
      EnableLocationSceneModifying();
    }

    private void myDefinitionLocationSceneEditorResetButton_Click(object sender, RoutedEventArgs e)
    {
      // Only closes the editor; nothing has been written to the exercise, so the edits are
      // dropped.
      FinishLocationSceneModifying();
    }

    private void myDefinitionLocationSceneEditorTakeButton_Click(object sender, RoutedEventArgs e)
    {
      FinishLocationSceneModifying();
      // The scene element is replaced before its attributes are set, so Id and display title land
      // on the new element, and the editor text replaces all earlier messages.
      myDefinitionTabExercise.LocationScene = SetLocationSceneText(myDefinitionLocationSceneEditorTextTextBox.Text);
      myDefinitionTabExercise.SetLocationSceneAttribute("Id", myDefinitionLocationSceneEditorIdComboBox.Text);
      myDefinitionTabExercise.SetLocationSceneAttribute("DisplayTitle", myDefinitionLocationSceneEditorDisplayTitleTextBox.Text);
      // Refreshes the read-only scene summary from the updated exercise.
      SetDefinitionLocationSceneData(myDefinitionTabExercise.LocationScene);
    }

    #endregion definition scene event handlers
    #region definition definition event handlers

    private void myExerciseResetButton_Click(object sender, RoutedEventArgs e)
    {
      // Clearing the list selection also fires the selection handler, which resets both tabs.
      ResetDefinitionData();
      myExercisesStoryBooksListBox.SelectedIndex = -1;
    }

    private void myDefinitionShowButton_Click(object sender, RoutedEventArgs e)
    {
      // An empty sequence list does nothing, while a filled list without a selection shows a hint;
      // the move, edit and remove buttons follow the same pattern.
      if(myDefinitionExerciseSequencesListBox.Items.Count > 0)
      {
        if(myDefinitionExerciseSequencesListBox.SelectedItems.Count > 0)
        {
          XElement myActorSequenceDescription = myDefinitionTabExercise.CreateActorSequenceDescription(myDefinitionExerciseSequencesListBox.SelectedIndex);
          NavigateToStudy(myActorSequenceDescription);
        }
        else
        {
          MessageBox.Show("Bitte markieren Sie einen Mimen in der Liste 'Mimen (Notfallarten)'.", "Studio Übung - Mimen anzeigen", MessageBoxButton.OK, MessageBoxImage.Asterisk);
        }
      }
    }

    private void myDefinitionMoveDownButton_Click(object sender, RoutedEventArgs e)
    {
      if(myDefinitionExerciseSequencesListBox.Items.Count > 0)
      {
        if(myDefinitionExerciseSequencesListBox.SelectedItems.Count > 0)
        {
          int myIndex = myDefinitionExerciseSequencesListBox.SelectedIndex;
          // The last entry cannot move down. Moving index 2 of 5 swaps sequences 2 and 3, rebuilds
          // the list and selects index 3, so the selection follows the moved sequence.
          if(myIndex < myDefinitionExerciseSequencesListBox.Items.Count - 1)
          {
            myDefinitionTabExercise.ToggleSequences(myIndex, myIndex + 1);
            myDefinitionExerciseSequencesListBox.ItemsSource = new ExerciseSequenceListProvider(myDefinitionTabExercise).TitleItems;
            myDefinitionExerciseSequencesListBox.SelectedIndex = myIndex + 1;
          }
        }
        else
        {
          MessageBox.Show("Bitte markieren Sie einen Mimen in der Liste 'Mimen (Notfallarten)'.", "Studio Übung - Mimen nach unten verschieben", MessageBoxButton.OK, MessageBoxImage.Asterisk);
        }
      }
    }

    private void myDefinitionMoveUpButton_Click(object sender, RoutedEventArgs e)
    {
      if(myDefinitionExerciseSequencesListBox.Items.Count > 0)
      {
        if(myDefinitionExerciseSequencesListBox.SelectedItems.Count > 0)
        {
          int myIndex = myDefinitionExerciseSequencesListBox.SelectedIndex;
          // The first entry cannot move up; moving index 3 swaps it with 2 and selects 2.
          if(myIndex > 0)
          {
            myDefinitionTabExercise.ToggleSequences(myIndex, myIndex - 1);
            myDefinitionExerciseSequencesListBox.ItemsSource = new ExerciseSequenceListProvider(myDefinitionTabExercise).TitleItems;
            myDefinitionExerciseSequencesListBox.SelectedIndex = myIndex - 1;
          }
        }
        else
        {
          MessageBox.Show("Bitte markieren Sie einen Mimen in der Liste 'Mimen (Notfallarten)'.", "Studio Übung - Mimen nach oben verschieben", MessageBoxButton.OK, MessageBoxImage.Asterisk);
        }
      }
    }

    private void myDefinitionAddButton_Click(object sender, RoutedEventArgs e)
    {
      // Add mode opens the actor panel with the values it holds, which
      // ResetDefinitionActorPanelControls set back to defaults after the last take or reset.
      myDefinitionMode = DefinitionMode.Add;
      EnableActorAdding();
    }

    private void myDefinitionEditButton_Click(object sender, RoutedEventArgs e)
    {
      if(myDefinitionExerciseSequencesListBox.Items.Count > 0)
      {
        if(myDefinitionExerciseSequencesListBox.SelectedItems.Count > 0)
        {
          myDefinitionMode = DefinitionMode.Edit;
          // Edit mode also loads the selected sequence into the actor panel.
          EnableActorEditing();
        }
        else
        {
          MessageBox.Show("Bitte markieren Sie einen Mimen in der Liste 'Mimen (Notfallarten)'.", "Studio Übung - Mimen ändern", MessageBoxButton.OK, MessageBoxImage.Asterisk);
        }
      }
    }

    private void myDefinitionRemoveButton_Click(object sender, RoutedEventArgs e)
    {
      if(myDefinitionExerciseSequencesListBox.Items.Count > 0)
      {
        if(myDefinitionExerciseSequencesListBox.SelectedItems.Count > 0)
        {
          int myIndex = myDefinitionExerciseSequencesListBox.SelectedIndex;
          if(myIndex != -1)
          {
            // After the removal the list is rebuilt with no selection.
            myDefinitionTabExercise.RemoveSequence(myIndex);
            myDefinitionExerciseSequencesListBox.ItemsSource = new ExerciseSequenceListProvider(myDefinitionTabExercise).TitleItems;
          }

        }
        else
        {
          MessageBox.Show("Bitte markieren Sie einen Mimen in der Liste 'Mimen (Notfallarten)'.", "Studio Übung - Mimen löschen", MessageBoxButton.OK, MessageBoxImage.Asterisk);
        }
      }
    }

    private void myDefinitionDataPagesButton_Click(object sender, RoutedEventArgs e)
    {
      if(IsViewDefinitionActionOperable())
        myViewValleVanBrowser.Navigate("ExerciseDataPages", myDefinitionTabExercise, null);
    }

    private void myDefinitionSequencesButton_Click(object sender, RoutedEventArgs e)
    {
      if(IsViewDefinitionActionOperable())
        myViewValleVanBrowser.Navigate("ExerciseScripts", myDefinitionTabExercise, (myQualificationListBox.SelectedItem as XElement).Element("Title").Value);
    }

    private void myDefinitionCallSheetsButton_Click(object sender, RoutedEventArgs e)
    {
      if(IsViewDefinitionActionOperable())
        myViewValleVanBrowser.Navigate("ExerciseCallSheets", myDefinitionTabExercise, (myQualificationListBox.SelectedItem as XElement).Element("Title").Value);
    }

    private void myDefinitionProcessingsButton_Click(object sender, RoutedEventArgs e)
    {
      if(IsViewDefinitionActionOperable())
        myViewValleVanBrowser.Navigate("ExerciseProcessings", myDefinitionTabExercise, (myQualificationListBox.SelectedItem as XElement).Element("Title").Value);
    }

    private bool IsViewDefinitionActionOperable()
    {
      // Unlike the selection check, this one requires at least one sequence and ignores Error
      // markers.
      if((myDefinitionTabExercise != null) && (myDefinitionTabExercise.Sequences != null) && (myDefinitionTabExercise.Sequences.Count() > 0))
        return true;
      else
      {
        MessageBox.Show("Anzeige nicht möglich. Übung ist nicht ausreichend spezifiziert.", "Studio Übung - Definition", MessageBoxButton.OK, MessageBoxImage.Exclamation);
        return false;
      }
    }

    void NavigateToStudy(XElement theActorSequenceDescription)
    {
      string myStudyTitle = Screenplay.GetStudyTitle(theActorSequenceDescription);
      // The gender passed to the study view is always the fixed 'allgemein'.
      string myGenderTitle = "allgemein";
      string myLateralityTitle = Screenplay.GetLateralityTitle(theActorSequenceDescription);
      // Reads the Title of the qualification list's selection, so a selection must exist there.
      string myQualificationTitle = (myQualificationListBox.SelectedItem as XElement).Element("Title").Value;
      string[] myStressFactorTitles = Screenplay.GetStressFactorsTitles(theActorSequenceDescription);
      // The study title is embedded in the page key after 'StudyCallSheet::', and the other values
      // follow as separate arguments.
      myViewValleVanBrowser.Navigate
        (
          String.Format("StudyCallSheet::{0}", myStudyTitle),
          myGenderTitle,
          myQualificationTitle,
          myLateralityTitle,
          myStressFactorTitles
        );
    }
    #endregion definition definition event handlers
    #endregion definition tab event handlers
    #region definition file event handlers

    private void ResetDefinitionIdentificationControls()
    {
      myDefinitionExerciseTitleTextBox.Text = "";
      myDefinitionDataFilePathTextBox.Text = "";
      // Tags are nulled along with the texts, so IsDataFileExisting and RemoveDataFile see no
      // stale path.
      myDefinitionDataFilePathTextBox.Tag = null;
      myDefinitionInformationFileNameTextBox.Text = "";
      myDefinitionInformationFileNameTextBox.Tag = null;
      myDefinitionInformationFileCheckBox.IsChecked = false;
      myDefinitionLocationSceneTextTextBox.Text = "";
      myDefinitionLocationSceneTextTextBox.Tag = null;
      myDefinitionLocationSceneIdTextBox.Text = "";
      myDefinitionLocationSceneDisplayTitleTextBox.Text = "";
      myDefinitionExerciseSequencesListBox.ItemsSource = null;
    }

    private FlowDocument CreateActorSequenceDescription()
    {
      // Uses the definition list's selected index; the only caller runs it when a sequence is
      // selected.
      XElement myActorSequenceDescription = myDefinitionTabExercise.CreateActorSequenceDescription(myDefinitionExerciseSequencesListBox.SelectedIndex);
      StringWriter myStringWriter = DocumentTransformer.GetSequenceDescriptionXamlStringWriter(myActorSequenceDescription);
      string myXamlString = myStringWriter.ToString();
      StringReader myStringReader = new StringReader(myXamlString);
      XmlReader myXmlReader = XmlReader.Create(myStringReader);
      FlowDocument myFlowDocument = XamlReader.Load(myXmlReader) as FlowDocument;
      return myFlowDocument;
    }

    private string CreateActorLocationPatient()
    {
      return myDefinitionTabExercise.CreateActorLocationPatient(myDefinitionExerciseSequencesListBox.SelectedIndex);
    }

    private string GetLocationSceneText(XElement theLocationScene)
    {
      // Messages are joined with line breaks and no trailing one, the inverse of
      // SetLocationSceneText: messages 'a' and 'b' give 'a', a line break, then 'b', which splits
      // back into the same two messages.
      if(theLocationScene == null)
        return "";
      else
      {
        StringBuilder myBuilder = new StringBuilder("");
        foreach(XElement myMessage in theLocationScene.Elements("Message"))
        {
          myBuilder.Append(myMessage.Value + System.Environment.NewLine);
        }
        if(theLocationScene.Elements("Message").Count() > 0)
          myBuilder.Remove(myBuilder.Length - System.Environment.NewLine.Length, System.Environment.NewLine.Length);
        return myBuilder.ToString();
      }
    }

    private string GetLocationSceneId(XElement theLocationScene)
    {
      if(theLocationScene == null)
        return "";
      else if(theLocationScene.Attribute("Id") == null)
        return "";
      else
        return theLocationScene.Attribute("Id").Value;
    }

    private string GetLocationSceneDisplayTitle(XElement theLocationScene)
    {
      if(theLocationScene == null)
        return "";
      else if(theLocationScene.Attribute("DisplayTitle") == null)
        return "";
      else
        return theLocationScene.Attribute("DisplayTitle").Value;
    }

    private XElement SetLocationSceneText(string theText)
    {
      // Empty text yields no scene at all. The split keeps empty parts, so blank lines become
      // empty Message elements and a trailing line break adds one.
      if(String.IsNullOrEmpty(theText))
        return null;
      else
      {
        XElement myNewLocationSceneElement = new XElement("LocationScene");
        foreach(string myMessage in theText.Split(new string[] {System.Environment.NewLine}, StringSplitOptions.None))
        {
          myNewLocationSceneElement.Add(new XElement("Message", myMessage));
        }
        return myNewLocationSceneElement;
      }
    }

    private void EnableActorAdding()
    {
      EnableActorModifying();
    }

    private void EnableActorEditing()
    {
      EnableActorModifying();
      // The panel is shown first and then filled with the selected sequence.
      SetActor(myDefinitionTabExercise.GetSequence(myDefinitionExerciseSequencesListBox.SelectedIndex));
    }

    private void EnableActorModifying()
    {
      EnableModifying();
      // The actor panel row grows to 3* while editing, and FinishActorModifying sets it back to
      // 1*.
      myDefinitionActorPanelRowDefinition.Height = (GridLength)new GridLengthConverter().ConvertFromString("3*");
      myDefinitionActorPanelStudyGrid.Visibility = Visibility.Visible;
    }

    private void EnableLocationSceneModifying()
    {
      EnableModifying();
      myDefinitionLocationSceneEditorGrid.Visibility = Visibility.Visible;
    }

    private void EnableModifying()
    {
      // Hides the previews and disables the title box, file grid and work grid so no other
      // definition action runs while an editor is open; FinishModifying undoes each step.
      myDefinitionActorPanelPreviewRichTextBox.Visibility = Visibility.Hidden;
      myDefinitionActorPanelLocationPatientTextBox.Visibility = Visibility.Hidden;
      myDefinitionExerciseTitleTextBox.IsEnabled = false;
      myExerciseFilesGrid.IsEnabled = false;
      myExerciseWorkGrid.IsEnabled = false;
    }

    private void FinishActorModifying()
    {
      FinishModifying();
      myDefinitionActorPanelStudyGrid.Visibility = Visibility.Hidden;
      myDefinitionActorPanelRowDefinition.Height = (GridLength)new GridLengthConverter().ConvertFromString("1*");
    }

    private void FinishLocationSceneModifying()
    {
      FinishModifying();
      myDefinitionLocationSceneEditorGrid.Visibility = Visibility.Hidden;
    }

    private void FinishModifying()
    {
      myDefinitionActorPanelPreviewRichTextBox.Visibility = Visibility.Visible;
      myDefinitionActorPanelLocationPatientTextBox.Visibility = Visibility.Visible;
      myDefinitionExerciseTitleTextBox.IsEnabled = true;
      myExerciseFilesGrid.IsEnabled = true;
      myExerciseWorkGrid.IsEnabled = true;
    }
    #endregion definition file event handlers

    #region exercise definition buttons event handlers

    private void myExerciseSaveButton_Click(object sender, RoutedEventArgs e)
    {
      try
      {
        Mouse.OverrideCursor = Cursors.Wait;
        // Copies the title, the creator and, if checked, the information file name from the
        // controls into the exercise, creating one if none is loaded. This runs before the checks
        // so that IsApplicable sees the current values.
        PrepareDefinitionExerciseSave();
        if(!IsDefinitionExerciseTakeAble(true))
          return;
        // Without a file name, the popup asks for one, prefilled from NameGenerator only when it
        // is empty, and the popup's take button then saves. With a file name the exercise is saved
        // at once.
        if(!IsDataFileDefined())
        {
          if(myExerciseSaveButtonPopupTextBox.Text.Trim() == "")
            myExerciseSaveButtonPopupTextBox.Text = NameGenerator.GetName(myDefinitionExerciseTitleTextBox.Text);
          myExerciseSaveButtonPopup.IsOpen = true;
        }
        else
        {
          // Saving always targets Data-User\Übungen under the current user's prefix, even for an
          // exercise loaded from elsewhere; CreateUserExerciseFilePath builds that path.
          TakeDefinitionExercise(new FileInfo(CreateUserExerciseFilePath(myDefinitionDataFilePathTextBox.Text)).FullName);
        }
      }
      finally
      {
        Mouse.OverrideCursor = null;
      }
    }

    private void myExerciseExportButton_Click(object sender, RoutedEventArgs e)
    {
      try
      {
        Mouse.OverrideCursor = Cursors.Wait;
        if(!IsDefinitionExerciseExportAble())
          return;
        // Applicability was already checked by IsDefinitionExerciseExportAble, so only the title
        // check is repeated here.
        if(!IsDefinitionExerciseTakeAble(false))
          return;
        // Export copies the file as last saved, so edits not yet saved are not in the copy.
        FileInfo myDataFile = new FileInfo(myDefinitionTabExercise.DataFilePath);
        SaveFileDialog myExportFileDialog = new SaveFileDialog();
        myExportFileDialog.Filter = "SymeLix Exercises (Fallsammlung--*.xml)|Fallsammlung--*.xml";
        myExportFileDialog.InitialDirectory = GetExportDefaultDirectoryPath();
        myExportFileDialog.FileName = myDataFile.Name;
        myExportFileDialog.RestoreDirectory = true;
        if((bool)myExportFileDialog.ShowDialog())
        {
          ExportDefinitionExercise(myDefinitionTabExercise.DataFilePath, myExportFileDialog.FileName);
        }
      }
      finally
      {
        Mouse.OverrideCursor = null;
      }
    }

    private void myExerciseImportButton_Click(object sender, RoutedEventArgs e)
    {
      try
      {
        Mouse.OverrideCursor = Cursors.Wait;
        OpenFileDialog myExportFileDialog = new OpenFileDialog();
        myExportFileDialog.Filter = "SymeLix Exercises (Fallsammlung--*.xml)|Fallsammlung--*.xml";
        // The chosen file is copied into the pool by ImportDataFile.
        myExportFileDialog.InitialDirectory = GetImportDefaultDirectoryPath();
        myExportFileDialog.RestoreDirectory = true;
        if((bool)myExportFileDialog.ShowDialog())
        {
          ImportDefinitionExercise(myExportFileDialog.FileName);
        }
      }
      finally
      {
        Mouse.OverrideCursor = null;
      }
    }

    private void myExerciseDeleteButton_Click(object sender, RoutedEventArgs e)
    {
      // Nothing happens unless the Tag of the file text box names an existing file. That file is
      // deleted, then the lists are reloaded and the tab is cleared, in this order.
      if(!IsDataFileExisting())
        return;
      RemoveDataFile();
      DeleteDefinitionExercise();
      ResetDefinitionData();
    }

    private void myExerciseSaveButtonPopup_MouseLeave(object sender, RoutedEventArgs e)
    {
      // Leaving the popup closes it but keeps the typed name for the next save.
      myExerciseSaveButtonPopup.IsOpen = false;
    }

    private void myExerciseSaveButtonPopupResetButton_Click(object sender, RoutedEventArgs e)
    {
      myExerciseSaveButtonPopupTextBox.Text = "";
      myExerciseSaveButtonPopup.IsOpen = false;
    }

    private void myExerciseSaveButtonPopupTakeButton_Click(object sender, RoutedEventArgs e)
    {
      // A blank name keeps the popup open. For user 'ab.cd', 'Test' becomes
      // 'Fallsammlung--abcd--Test.xml' under Data-User\Übungen.
      if(myExerciseSaveButtonPopupTextBox.Text.Trim() != "")
      {
        FileInfo myDataFile
          = new FileInfo(CreateUserExerciseFilePath(CreateUserExerciseFileName(myExerciseSaveButtonPopupTextBox.Text.Trim())));
        TakeDefinitionExercise(myDataFile.FullName);
        // Written directly, so a following save finds IsDataFileDefined true and reuses this file.
        myDefinitionDataFilePathTextBox.Text = myDataFile.Name;
        myDefinitionDataFilePathTextBox.Tag = myDataFile.FullName;
        myExerciseSaveButtonPopupTextBox.Text = "";
        myExerciseSaveButtonPopup.IsOpen = false;
      }
    }

    private void PrepareDefinitionExerciseSave()
    {
      if(myDefinitionTabExercise == null) myDefinitionTabExercise = new Exercise();
      myDefinitionTabExercise.Title = myDefinitionExerciseTitleTextBox.Text.Trim();
      // The creator is the USERNAME environment value with every character outside A-Z, a-z and
      // 0-9 removed, so 'ab.cd' becomes 'abcd'; the same rule builds the file name prefix.
      myDefinitionTabExercise.Creator = new System.Text.RegularExpressions.Regex("[^A-Za-z0-9]").Replace(Environment.GetEnvironmentVariable("USERNAME"), "");
      if((bool)myDefinitionInformationFileCheckBox.IsChecked)
        myDefinitionTabExercise.InformationFileName = myDefinitionInformationFileNameTextBox.Text.Trim();
    }

    private bool IsDefinitionExerciseExportAble()
    {
      // An exercise counts as saved only when it exists and has a DataFilePath.
      if(!IsDataFileSaved())
      {
        MessageBox.Show("Bitte speichern Sie die Übung. Eine nicht gespeicherte Übung kann nicht exportiert werden.", "Studio Übung - Übung exportieren", MessageBoxButton.OK, MessageBoxImage.Asterisk);
        return false;
      }
      if(myDefinitionTabExercise.IsApplicable())
        return true;
      MessageBox.Show("Übung ist fehlerhaft / unvollständig und kann ohne Korrektur nicht exportiert werden.", "Studio Übung - Übung exportieren", MessageBoxButton.OK, MessageBoxImage.Asterisk);
      return false;
    }

    private bool IsDefinitionExerciseTakeAble(bool theApplicableCheckFlag)
    {
      if(!IsExerciseMinimalDefined())
      {
        MessageBox.Show("Bitte geben Sie zumindest den Namen der Übung an.", "Studio Übung - Übung speichern", MessageBoxButton.OK, MessageBoxImage.Asterisk);
        return false;
      }
      // With the flag false, only the title is required.
      if(!theApplicableCheckFlag)
        return true;
      if(myDefinitionTabExercise.IsApplicable())
        return true;
      MessageBox.Show("Übung ist fehlerhaft und kann ohne Korrektur nicht gespeichert werden.", "Studio Übung - Übung speichern", MessageBoxButton.OK, MessageBoxImage.Asterisk);
      return false;
    }

    private void TakeDefinitionExercise(string theExerciseFilePath)
    {
      // The sequence selection is stored first because reselecting the exercise below fires the
      // selection handler, which rebuilds the definition tab from the saved file and clears the
      // selection.
      int myIndexOfItemToSelect = myDefinitionExerciseSequencesListBox.SelectedIndex;
      SaveDefinitionExercise(theExerciseFilePath);
      ReloadAllData();
      ReinitializeSelectionExercisesStoryBooksListBox(theExerciseFilePath);
      InitializeArchiveUserExercisesStoryBooksListBox();
      myDefinitionExerciseSequencesListBox.SelectedIndex = myIndexOfItemToSelect;
    }

    private void ExportDefinitionExercise(string theSourceFilePath, string theTargetFilePath)
    {
      ExportDataFile(theSourceFilePath, theTargetFilePath);
    }

    private void ImportDefinitionExercise(string theSourceFilePath)
    {
      // Selecting by the target path shows the imported exercise, which is found only if the
      // reloaded data lists it under that path.
      string myExerciseFilePath = ImportDataFile(theSourceFilePath);
      ReloadAllData();
      ReinitializeSelectionExercisesStoryBooksListBox(myExerciseFilePath);
      InitializeArchiveUserExercisesStoryBooksListBox();
    }

    private void SaveDefinitionExercise(string theExerciseFilePath)
    {
      // Builds the document, fills it from the exercise and writes it to the path, in that order.
      XDocument myXmlDocument = myDefinitionTabExercise.CreateDocument();
      myDefinitionTabExercise.WriteDocument(myXmlDocument);
      myDefinitionTabExercise.SaveDocument(myXmlDocument, theExerciseFilePath);
    }

    private void DeleteDefinitionExercise()
    {
      ReloadAllData();
      InitializeSelectionExercisesStoryBooksListBox();
      InitializeArchiveUserExercisesStoryBooksListBox();
      myDefinitionExerciseSequencesListBox.SelectedIndex = -1;
    }

    private void ReloadAllData()
    {
      // Reloads the user, pool and archive data, so a list rebuilt afterwards reflects every
      // exercise directory.
      ExercisesProvider.Instance.ReloadUserData();
      ExercisesProvider.Instance.ReloadPoolData();
      ExercisesProvider.Instance.ReloadArchiveData();
    }

    private string CreateUserExerciseFileName(string theUserExerciseFileTitle)
    {
      // Title 'Test' with USERNAME 'ab.cd' gives 'Fallsammlung--abcd--Test.xml'.
      return String.Format("Fallsammlung--{0}--{1}.xml", new System.Text.RegularExpressions.Regex("[^A-Za-z0-9]").Replace(Environment.GetEnvironmentVariable("USERNAME"), ""), theUserExerciseFileTitle);
    }

    private string CreateUserExerciseFilePath(string theExerciseFileName)
    {
      string myPattern = String.Format("Fallsammlung--{0}--", new System.Text.RegularExpressions.Regex("[^A-Za-z0-9]").Replace(Environment.GetEnvironmentVariable("USERNAME"), ""));
      // A name that already carries this user's prefix is kept, and any other name gets the prefix
      // in front, so 'Fallsammlung--xy--T.xml' from another creator becomes
      // 'Fallsammlung--abcd--Fallsammlung--xy--T.xml'. The result is relative to the working
      // directory.
      if(theExerciseFileName.StartsWith(myPattern))
        return String.Format("Data-User\\Übungen\\{0}", theExerciseFileName);
      else
        return String.Format("Data-User\\Übungen\\{0}{1}", myPattern, theExerciseFileName);
    }

    private bool IsDataFileExisting()
    {
      return File.Exists(myDefinitionDataFilePathTextBox.Tag as string);
    }

    private bool IsDataFileSaved()
    {
      if(myDefinitionTabExercise == null) return false;
      if(myDefinitionTabExercise.DataFilePath == null) return false;
      return true;
    }

    private bool IsExerciseMinimalDefined()
    {
      if(myDefinitionExerciseTitleTextBox.Text.Trim() == "") return false;
      return true;
    }

    private bool IsDataFileDefined()
    {
      if(myDefinitionDataFilePathTextBox.Text.Trim() == "") return false;
      return true;
    }

    private string GetExportDefaultDirectoryPath()
    {
      // Picks the first of two fixed temporary directories that exists, else the drive root; the
      // import default below uses the same order.
      if(Directory.Exists("D:\\tmp")) return "D:\\tmp";
      if(Directory.Exists("C:\\temp")) return "C:\\temp";
      return "C:";
    }

    private string GetImportDefaultDirectoryPath()
    {
      if(Directory.Exists("D:\\tmp")) return "D:\\tmp";
      if(Directory.Exists("C:\\temp")) return "C:\\temp";
      return "C:";
    }

    private void ExportDataFile(string theSourceFilePath, string theTargetFilePath)
    {
      try
      {
        File.Copy(theSourceFilePath, theTargetFilePath, true);
      }
      catch(Exception myExceptionObject)
      {
        throw new GarralioToolException(String.Format("Copy exercise data file '{0}' as '{1}' failed.", theSourceFilePath, theTargetFilePath), myExceptionObject);
      }
    }

    private string ImportDataFile(string theSourceFilePath)
    {
      string myTargetFilePath = null;
      try
      {
        // Imported files go into Data-Pool\Übungen under the application root, keeping their name
        // and overwriting an existing file; the target path is returned for reselection.
        myTargetFilePath = String.Format("{0}\\Data-Pool\\Übungen\\{1}", PathProvider.Instance.ApplicationRootDirectoryPath, new FileInfo(theSourceFilePath).Name);
        File.Copy(theSourceFilePath, myTargetFilePath, true);
        return myTargetFilePath;
      }
      catch(Exception myExceptionObject)
      {
        throw new GarralioToolException(String.Format("Copy exercise data file '{0}' as '{1}' failed.", theSourceFilePath, myTargetFilePath), myExceptionObject);
      }
    }

    private void RemoveDataFile()
    {
      try
      {
        File.Delete(myDefinitionDataFilePathTextBox.Tag as string);
      }
      catch(Exception myExceptionObject)
      {
        throw new GarralioToolException(String.Format("Remove exercise data file '{0}' failed.", myDefinitionDataFilePathTextBox.Tag as string), myExceptionObject);
      }
    }
    #endregion exercise definition buttons event handlers


    #region actor definition buttons event handlers

    private void myDefinitionActorPanelTakeButton_Click(object sender, RoutedEventArgs e)
    {
      // Reaching this point in View mode is treated as an error, because the add and edit buttons
      // set the mode before the panel is shown.
      switch(myDefinitionMode)
      {
        case DefinitionMode.Add:
          TakeAddedActor();
          break;
        case DefinitionMode.Edit:
          TakeEditActor();
          break;
        default:
          throw new GarralioToolException(String.Format("Take Study failed. Definition Mode '{0}' out of range.", myDefinitionMode.ToString()));
      }
    }

    private void TakeAddedActor()
    {
      // Adding needs a chosen story book; otherwise a message asks for one and the panel stays
      // open.
      if(myDefinitionActorPanelStoryBooksListBox.SelectedItems.Count > 0)
      {
        if(myDefinitionTabExercise == null) myDefinitionTabExercise = new Exercise();
        myDefinitionTabExercise.AddSequence(CreateActor());
        // Items.Count is read before FinishExerciseUpdate rebuilds the list, so with 3 entries
        // index 3, the new fourth line, is selected.
        FinishExerciseUpdate(myDefinitionExerciseSequencesListBox.Items.Count);
        FinishActorCreation();
      }
      else
      {
        MessageBox.Show("Bitte wählen Sie zumindest einen Mimen aus der Liste 'Fallbeispiele' oder verwerfen Sie den neuen, unvollständigen Mimen.", "Studio Exercise - neuen Mimen definieren", MessageBoxButton.OK, MessageBoxImage.Asterisk);
      }
    }

    private void TakeEditActor()
    {
      // The replaced sequence keeps its place and stays selected.
      int myIndexOfItemToSelect = myDefinitionExerciseSequencesListBox.SelectedIndex;
      myDefinitionTabExercise.ReplaceSequence(myIndexOfItemToSelect, CreateActor());
      FinishExerciseUpdate(myIndexOfItemToSelect);
      FinishActorCreation();
    }

    private void myDefinitionActorPanelResetButton_Click(object sender, RoutedEventArgs e)
    {
      FinishActorCreation();
    }

    private void myDefinitionActorPanelShowButton_Click(object sender, RoutedEventArgs e)
    {
      // Previews the actor as currently set in the panel without adding it to the exercise.
      NavigateToStudy(Exercise.CreateActorSequenceDescription(CreateActor(), -1));
    }

    private void FinishActorCreation()
    {
      ResetDefinitionActorPanelControls();
      FinishActorModifying();
      myDefinitionMode = DefinitionMode.View;
    }

    private void ResetDefinitionActorPanelControls()
    {
      // Calling the letter handler with a Run of 'A' scrolls the story book list back to its first
      // 'A' entry; the null event argument is never read.
      StoryBooksListNavigatorLetter_MouseDown(new Run("A"), null);
      myDefinitionActorPanelStoryBooksListBox.SelectedIndex = -1;
      myDefinitionActorPanelLocationPatientIdTextBox.Text = "";
      myDefinitionActorPanelLocationPatientTextTextBox.Text = "";
      InitializeStressFactorsListBox();
      myDefinitionActorPanelLateralityListBox.SelectedIndex = 1;
      myDefinitionActorPanelRichTextBox.Document = new FlowDocument();
      myDefinitionActorPanelShowButton.IsEnabled = false;
    }

    private void FinishExerciseUpdate(int theIndexOfItemToSelect)
    {
      // Rebuilds the list from the exercise, selects the given index and scrolls it into view.
      myDefinitionExerciseSequencesListBox.ItemsSource = new ExerciseSequenceListProvider(myDefinitionTabExercise).TitleItems;
      myDefinitionExerciseSequencesListBox.SelectedIndex = theIndexOfItemToSelect;
      myDefinitionExerciseSequencesListBox.ScrollIntoView(myDefinitionExerciseSequencesListBox.SelectedItem);
    }
    #endregion actor definition buttons event handlers


    #region actor definition story book event handlers

    private void myDefinitionTabItem_SelectorSelected(object sender, EventArgs e)
    {
      // The story book list and its navigator are refilled each time the definition tab is
      // selected, so newly loaded studies appear.
      FillDefinitionActorPanelStoryBooksGrid();
    }

    private void myDefinitionActorPanelStoryBooksListBox_SelectionChanged(object sender, SelectionChangedEventArgs theEventArguments)
    {
      // Only a new selection updates the preview and enables the show button; clearing the
      // selection leaves both as they are.
      if(myDefinitionActorPanelStoryBooksListBox.SelectedItems.Count > 0)
      {
        myDefinitionActorPanelShowButton.IsEnabled = true;
        UpdateActorSummary();
      }
    }

    #region story book navigator
    /// <summary>
    /// Hovering turns an active letter red, and leaving turns it back to the blue set in
    /// GetStoryBooksListNavigator.
    /// </summary>
    private void StoryBooksListNavigatorLetter_MouseEnter(object theSender, MouseEventArgs e)
    {
      (theSender as Run).Foreground = Brushes.Red;
    }

    private void StoryBooksListNavigatorLetter_MouseLeave(object theSender, MouseEventArgs e)
    {
      (theSender as Run).Foreground = Brushes.Blue;
    }

    private void StoryBooksListNavigatorLetter_MouseDown(object theSender, MouseButtonEventArgs e)
    {
      ICollectionView myCollectionView = CollectionViewSource.GetDefaultView(myDefinitionActorPanelStoryBooksListBox.ItemsSource);
      // Finds the first book in view order whose NavigatorLetter equals the clicked letter.
      // Scrolling to the last item first and then back up places the target at the top of the
      // visible area, since ScrollIntoView moves only as far as needed; UpdateLayout between the
      // calls lets each scroll take effect.
      foreach(XElement myStoryBook in myCollectionView)
      {
        if(myStoryBook.Element("NavigatorLetter").Value == (theSender as Run).Text)
        {
          myCollectionView.MoveCurrentToLast();
          myDefinitionActorPanelStoryBooksListBox.ScrollIntoView(myCollectionView.CurrentItem);
          myDefinitionActorPanelStoryBooksListBox.UpdateLayout();
          myDefinitionActorPanelStoryBooksListBox.ScrollIntoView(myStoryBook);
          myDefinitionActorPanelStoryBooksListBox.UpdateLayout();
          break;
        }
      }
    }
    #endregion story book navigator

    #endregion actor definition story book event handlers


    #region actor definition preview event handlers

    private void myDefinitionActorPanelLateralityListBox_SelectionChanged(object sender, SelectionChangedEventArgs theEventArguments)
    {
      // Ignores the deselection that happens while the list is rebound.
      if(myDefinitionActorPanelLateralityListBox.SelectedItem != null)
      {
        UpdateActorSummary();
      }
    }

    private void myDefinitionActorPanelStressFactorCheckBox_StateChanged(object sender, RoutedEventArgs theEventArguments)
    {
      // Wired to each stress factor check box, so any change rebuilds the preview from all current
      // panel values.
      UpdateActorSummary();
    }

    private void myDefinitionActorPanelStressFactorsResetTextBlock_MouseDown(object sender, RoutedEventArgs e)
    {
      InitializeStressFactorsListBox();
    }

    private void UpdateActorSummary()
    {
      // Builds the actor from the panel and renders it through DocumentTransformer and XamlReader,
      // like the sequence previews.
      XElement myActorSequenceDescription = Exercise.CreateActorSequenceDescription(CreateActor(), -1);
      StringWriter myStringWriter = DocumentTransformer.GetSequenceDescriptionXamlStringWriter(myActorSequenceDescription);
      string myXamlString = myStringWriter.ToString();
      StringReader myStringReader = new StringReader(myXamlString);
      XmlReader myXmlReader = XmlReader.Create(myStringReader);
      myDefinitionActorPanelRichTextBox.Document = XamlReader.Load(myXmlReader) as FlowDocument;
    }
    #endregion actor definition preview event handlers

    #region actor definition build event handlers

    private XElement CreateActor()
    {
      // A missing selection becomes a null title.
      string myStoryBookTitle = myDefinitionActorPanelStoryBooksListBox.SelectedIndex == -1
        ? null
        : (myDefinitionActorPanelStoryBooksListBox.SelectedItem as XElement).Element("Title").Value;
      XElement myLocationPatient = CreateDefinitionActorPanelLocationPatient();
      string myLateralityTitle = myDefinitionActorPanelLateralityListBox.SelectedIndex == -1
        ? null
        : (myDefinitionActorPanelLateralityListBox.SelectedItem as XElement).Element("Title").Value;
      // The checked stress factors are the items whose IsRequired element is 'True', and this cast
      // needs ItemsSource to be a List<XElement>. With none checked, the single title 'keine' is
      // passed instead of an empty list.
      string[] myStressFactorTitles = myDefinitionActorPanelStressFactorsListBox.ItemsSource == null
        ? new string[0]
        : (myDefinitionActorPanelStressFactorsListBox.ItemsSource as List<XElement>)
          .Where(StressFactor => StressFactor.Element("IsRequired").Value == "True")
          .Select(StressFactor => StressFactor.Element("Title").Value)
          .ToArray();
      return Exercise.CreateActor
      (
        myStoryBookTitle, 
        myLocationPatient, 
        myLateralityTitle, 
        myStressFactorTitles.Count() == 0
          ? new string[] {"keine"}
          : myStressFactorTitles
      );
    }

    private XElement CreateDefinitionActorPanelLocationPatient()
    {
      // Both boxes empty yields no LocationPatient. Otherwise the Id, when given, becomes a
      // DisplayTitleAdding attribute and each line of the text becomes one Message.
      if(String.IsNullOrEmpty(myDefinitionActorPanelLocationPatientIdTextBox.Text) && String.IsNullOrEmpty(myDefinitionActorPanelLocationPatientTextTextBox.Text))
        return null;
      else
      {
        XElement myLocationPatient = new XElement("LocationPatient");
        CreateDefinitionActorPanelLocationPatientId(myLocationPatient);
        CreateDefinitionActorPanelLocationPatientText(myLocationPatient);
        return myLocationPatient;
      }
    }

    private void CreateDefinitionActorPanelLocationPatientId(XElement theLocationPatient)
    {
      if(!String.IsNullOrEmpty(myDefinitionActorPanelLocationPatientIdTextBox.Text))
        theLocationPatient.Add(new XAttribute("DisplayTitleAdding", myDefinitionActorPanelLocationPatientIdTextBox.Text));
    }

    private void CreateDefinitionActorPanelLocationPatientText(XElement theLocationPatient)
    {
      if(String.IsNullOrEmpty(myDefinitionActorPanelLocationPatientTextTextBox.Text))
        return;
      // The split keeps empty parts, so blank lines become empty Message elements;
      // SetActorLocationPatientText builds the matching text.
      foreach(string myMessage in myDefinitionActorPanelLocationPatientTextTextBox.Text.Split(new string[] {System.Environment.NewLine}, StringSplitOptions.None))
      {
        theLocationPatient.Add(new XElement("Message", myMessage));
      }
    }
    #endregion actor definition build event handlers

    #region actor definition set event handlers

    private void SetActor(XElement theActor)
    {
      // The StoryBook element is required. Location, laterality and stress factors are applied
      // only when present, so absent ones keep the panel's current values.
      SetActorTitle(theActor.Element("StoryBook").Value);
      if(theActor.Element("LocationPatient") != null)
        SetActorLocationPatient(theActor.Element("LocationPatient"));
      if(theActor.Element("Laterality") != null)
        SetActorLateralityTitle(theActor.Element("Laterality").Value);
      // StressFactor elements are taken from any depth under the actor.
      if(theActor.Descendants("StressFactor").Count() > 0)
        SetActorStressFactorTitles(theActor.Descendants("StressFactor"));
    }

    private void SetActorTitle(string theStoryBookTitle)
    {
      ICollectionView myCollectionView = CollectionViewSource.GetDefaultView(myDefinitionActorPanelStoryBooksListBox.ItemsSource);
      foreach(XElement myStoryBook in myCollectionView)
      {
        // Uses the same scroll sequence as the letter navigator and then selects the book, which
        // fires the selection handler and updates the preview.
        if(myStoryBook.Element("Title").Value == theStoryBookTitle)
        {
          myCollectionView.MoveCurrentToLast();
          myDefinitionActorPanelStoryBooksListBox.ScrollIntoView(myCollectionView.CurrentItem);
          myDefinitionActorPanelStoryBooksListBox.UpdateLayout();
          myDefinitionActorPanelStoryBooksListBox.ScrollIntoView(myStoryBook);
          myDefinitionActorPanelStoryBooksListBox.UpdateLayout();
          myDefinitionActorPanelStoryBooksListBox.SelectedItem = myStoryBook;
          break;
        }
      }
    }

    private void SetActorLocationPatient(XElement theLocationPatient)
    {
      if(theLocationPatient.Attribute("DisplayTitleAdding") != null)
        SetActorLocationPatientId(theLocationPatient.Attribute("DisplayTitleAdding").Value);
      SetActorLocationPatientText(theLocationPatient);
    }

    private void SetActorLocationPatientId(string theLocationPatientId)
    {
      myDefinitionActorPanelLocationPatientIdTextBox.Text = theLocationPatientId;
    }

    private void SetActorLocationPatientText(XElement theLocationPatient)
    {
      StringBuilder myLocationPatientTextTextBoxText = new StringBuilder("");
      foreach(XElement myLocationPatientMessage in theLocationPatient.Elements("Message"))
      {
        myLocationPatientTextTextBoxText.AppendLine(myLocationPatientMessage.Value);
      }
      // No line break after the last message, so taking the text unchanged adds no empty Message.
      if(theLocationPatient.Elements("Message").Count() > 0)
        myLocationPatientTextTextBoxText.Remove(myLocationPatientTextTextBoxText.Length - System.Environment.NewLine.Length, System.Environment.NewLine.Length);
      myDefinitionActorPanelLocationPatientTextTextBox.Text = myLocationPatientTextTextBoxText.ToString();
    }

    private void SetActorLateralityTitle(string theLateralityTitle)
    {
      foreach(XElement myLateralityItem in myDefinitionActorPanelLateralityListBox.Items)
      {
        // Compares the item's whole text content, since XElement.Value joins all descendant text,
        // rather than a Title child.
        if(myLateralityItem.Value == theLateralityTitle)
        {
          myDefinitionActorPanelLateralityListBox.SelectedItem = myLateralityItem;
          break;
        }
      }
    }

    private void SetActorStressFactorTitles(IEnumerable<XElement> theStressFactorTitles)
    {
      foreach(XElement myStressFactorTitle in theStressFactorTitles)
      {
        // Matching items get IsRequired set to 'True', and nothing is set to false, so factors
        // checked earlier stay checked.
        foreach(XElement myItem in myDefinitionActorPanelStressFactorsListBox.ItemsSource)
        {
          if(myItem.Element("Title").Value == myStressFactorTitle.Value)
          {
            myItem.Element("IsRequired").Value = "True";
          }
        }
      }
    }
    #endregion actor definition set event handlers
    #endregion event handling


    #region Hilfsmethoden

    /// <summary>
    /// Fill the StoryBooks list of the study panel in the definition area.
    /// </summary>
    private void FillDefinitionActorPanelStoryBooksGrid()
    {
      // Rebinds the list, sorts it by title and rebuilds the navigator, whose active letters
      // depend on the books now bound.
      myDefinitionActorPanelStoryBooksListBox.ItemsSource = StudyListProvider.TitleItems;
      ICollectionView myListView = CollectionViewSource.GetDefaultView(myDefinitionActorPanelStoryBooksListBox.ItemsSource);
      myListView.SortDescriptions.Add(new SortDescription("Element[Title].Value", ListSortDirection.Ascending));
      myDefinitionActorPanelStoryBooksNavigatorStackPanel.Children.Clear();
      myDefinitionActorPanelStoryBooksNavigatorStackPanel.Children.Add(GetStoryBooksListNavigator());
    }

    /// <summary>
    /// Return the StructBook list navigator based on the alfabeth list of characters
    /// </summary>
    /// <returns>the set of interactive character letters in a text block</returns>
    public TextBlock GetStoryBooksListNavigator()
    {
      // The navigator offers 29 letters: the Latin alphabet with Ä, Ö and Ü in their alphabetical
      // places.
      string myNavigationCharacter = "AÄBCDEFGHIJKLMNOÖPQRSTUÜVWXYZ";
      char[] myNavigationLetters = myNavigationCharacter.ToCharArray();
      TextBlock myReturnValue = new TextBlock();
      myReturnValue.TextWrapping = TextWrapping.Wrap;
      foreach(char myLetter in myNavigationLetters)
      {
        Run myLetterRun = new Run(myLetter.ToString());
        myLetterRun.Foreground = Brushes.Blue;
        // Only letters that some story book uses get an underline, a hand cursor and the hover and
        // click handlers; the others stay plain blue text.
        if(IsLetterInUse(myLetter))
        {
          myLetterRun.TextDecorations.Add(TextDecorations.Underline);
          myLetterRun.Cursor = Cursors.Hand;
          myLetterRun.MouseEnter += new MouseEventHandler(StoryBooksListNavigatorLetter_MouseEnter);
          myLetterRun.MouseLeave += new MouseEventHandler(StoryBooksListNavigatorLetter_MouseLeave);
          myLetterRun.MouseDown += new MouseButtonEventHandler(StoryBooksListNavigatorLetter_MouseDown);
        }
        myReturnValue.Inlines.Add(myLetterRun);
        // A space run follows each letter so the wrapping text block can break between them.
        myReturnValue.Inlines.Add(new Run(" "));
      }
      return myReturnValue;
    }

    private bool IsLetterInUse(char theLetter)
    {
      // True when any bound story book's NavigatorLetter equals the letter; it needs ItemsSource
      // to be a List<XElement>.
      return (myDefinitionActorPanelStoryBooksListBox.ItemsSource as List<XElement>).Where(aStoryBook => aStoryBook.Element("NavigatorLetter").Value == theLetter.ToString()).Count() > 0;
    }
    #endregion Hilfsmethoden

    /// <summary>
    /// View is the idle state, and Add and Edit decide what the actor panel's take button does.
    /// </summary>
    private enum DefinitionMode { View, Add, Edit };
  }
}
