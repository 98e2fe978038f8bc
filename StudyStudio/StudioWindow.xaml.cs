/*
 * Drives the study studio window and keeps its tabs in step with the shared record providers. At
 * start it loads the medical records, fills the study list and the selection lists, and resets the
 * definition tab. The selected study plus location, laterality, qualification and required stress
 * factors are turned into browser addresses or record data for the script, data page,
 * presentation, call sheet and processing views. Study files can be imported, checked, reloaded
 * and deleted, a text query can be run, and query data can be built by a background worker that
 * reports progress. In the definition tab, myMedicalCaseDraft and its origin decide which edit
 * buttons are enabled, the checked scope radio button decides the editor type and the checks, and
 * saving ends in TakeDefinitionMedicalCase.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Data;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media;
using System.Xml.Linq;

namespace TorneNex.SymeLix
{
	public partial class StudioWindow : Window
	{
		/// <summary>
		/// Draft behind the definition tab: title, scope, origin and data file path. Reset and
		/// selection replace it with a new instance rather than clearing fields; the scope radio
		/// handlers then fill in scope and origin.
		/// </summary>
		private MedicalCaseDraft myMedicalCaseDraft = null;

		/// <summary>
		/// Case waiting to be written. SaveDefinitionDataFile and SaveDefinitionDataWithNewFileName
		/// set it, and TakeDefinitionMedicalCase writes it. When a file name is still needed, the
		/// write happens later from the popup's take button, so the field must outlive the save
		/// click.
		/// </summary>
		private XElement myMedicalCase = null;

		/// <summary>
		/// Record built by the presentation button and passed again to the browser when a
		/// presentation link is clicked. It is null until that button has been used with a valid
		/// selection.
		/// </summary>
		private XElement myPresentationMedicalRecord = null;

		/// <summary>
		/// Last definition action: "New", "Change", "ChangeCopy", "Remove" or "Reset", or empty
		/// after a scope change. CheckStudy and CheckEmergency pass it to Inspect, so the same case
		/// can give different findings depending on how the editor was opened.
		/// </summary>
		private string myEditMode = null;

		/// <summary>
		/// Worker for building query data. It stays null until the first start, and each start that
		/// finds no busy worker replaces it with a new one.
		/// </summary>
		private BackgroundWorker myStudyQueryDataCreatorBackgroundWorker = null;

		public StudioWindow()
		{
			// The named controls only exist after InitializeComponent, and Initialize uses them,
			// so this call must come first.
			InitializeComponent();

			Initialize();

			WindowState = WindowState.Maximized;
		}

		public void HandleException(Exception theException)
		{
			// Shows the exception in the browser's "Exception" view instead of a message box.
			myViewValleVanBrowser.Navigate("Exception", theException);
		}

		private void myFilePrintMenuItem_Click(object theSender, RoutedEventArgs theEventArguments)
		{
			// Printing and the PDF and XPS exports below all act on what the browser currently
			// shows.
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
			// Ends the whole application, not just this window.
			Application.Current.Shutdown();
		}

		private void myDataReloadMenuItem_Click(object theSender, RoutedEventArgs theEventArguments)
		{
			// The wait cursor is cleared in finally, so it is also reset when a reload throws.
			Mouse.OverrideCursor = Cursors.Wait;
			try
			{
				// Each provider reloads before the list that shows its data is rebuilt. The
				// supplements have no list here, so their reload comes last and is followed by no
				// rebuild.
				MedicalRecordProvider.Instance.ReloadData();
				InitializeStoryBooksGrid();
				StressFactorsProvider.Instance.ReloadData();
				InitializeStressFactorsListBox();
				SupplementProvider.Instance.ReloadData();
			}
			finally
			{
				Mouse.OverrideCursor = null;
			}
		}

		private void myDataFilesLoadMenuItem_Click(object theSender, RoutedEventArgs theEventArguments)
		{
			// The file dialog comes from Windows Forms. It allows several files, starts in the
			// user trainings folder and offers only XML files whose names begin with
			// "Fallbeispiel--".
			System.Windows.Forms.OpenFileDialog myOpenFileDialog = new System.Windows.Forms.OpenFileDialog();
			try
			{
				myOpenFileDialog.Filter = "Virtuelle LanbeVik Fallbeispiele (Fallbeispiel--*.xml)|Fallbeispiel--*.xml";

				myOpenFileDialog.Multiselect = true;
				myOpenFileDialog.InitialDirectory = PathProvider.Instance.UserTrainingsRootDirectoryPath;
				myOpenFileDialog.RestoreDirectory = true;

				if (myOpenFileDialog.ShowDialog() == System.Windows.Forms.DialogResult.OK)
				{
					// AddFileData reports errors of single files in the browser itself. Only
					// errors outside that per-file handling reach the catch below.
					AddFileData(myOpenFileDialog.FileNames);
				}
			}
			catch (Exception theException)
			{
				throw new GarralioToolException("Import studies from XML specification files failed.", theException);
			}
		}

		private void myShowSequenceXmlDataMenuItem_Click(object theSender, RoutedEventArgs theEventArguments)
		{
			Mouse.OverrideCursor = Cursors.Wait;
			try
			{
				// Items carrying an Error element are files that failed to load and have no usable
				// record, so no view is built for them.
				if (myStudysListBox.SelectedItem != null && (myStudysListBox.SelectedItem as XElement).Element("Error") == null)
				{
					string myMedicalCaseTitle = (myStudysListBox.SelectedItem as XElement).Element("Title").Value;
					// The location list always has "allgemein" at index 0, which SetSelectionData
					// selects, so after a study click a selected item exists.
					string myLocation = myLocationsListBox.SelectedItem.ToString();
					string myLaterality = (myLateralityListBox.SelectedItem as XElement).Element("Title").Value;
					string myQualification = (myQualificationListBox.SelectedItem as XElement).Element("Title").Value;
					// Only stress factors whose IsRequired element holds the text "True" are
					// passed on, by title. The compare is on the exact string.
					string[] myStressFactorList =
						(
							from StressFactor in (myStressFactorsListBox.ItemsSource as List<XElement>)
							where StressFactor.Element("IsRequired").Value == "True"
							select StressFactor.Element("Title").Value
						).ToArray<string>();
					// Shows the script data that MedicalRecordFactory builds for this selection as
					// an XML tree, not as a rendered document.
					myViewValleVanBrowser.Navigate("XmlTree", new MedicalRecordFactory().GetStudyScriptData(myMedicalCaseTitle, myLocation, myQualification, myLaterality, myStressFactorList), null);
				}
			}
			finally
			{
				Mouse.OverrideCursor = null;
			}
		}

		private void myShowSequenceXamlDataMenuItem_Click(object theSender, RoutedEventArgs theEventArguments)
		{
			Mouse.OverrideCursor = Cursors.Wait;
			try
			{
				if (myStudysListBox.SelectedItem != null && (myStudysListBox.SelectedItem as XElement).Element("Error") == null)
				{
					string myMedicalCaseTitle = (myStudysListBox.SelectedItem as XElement).Element("Title").Value;
					string myLocation = myLocationsListBox.SelectedItem.ToString();
					string myLaterality = (myLateralityListBox.SelectedItem as XElement).Element("Title").Value;
					string myQualification = (myQualificationListBox.SelectedItem as XElement).Element("Title").Value;
					string[] myStressFactorList =
						(
							from StressFactor in (myStressFactorsListBox.ItemsSource as List<XElement>)
							where StressFactor.Element("IsRequired").Value == "True"
							select StressFactor.Element("Title").Value
						).ToArray<string>();
					// Same selection as the XML variant, but shows the XAML that
					// MedicalStudyRecordXamlEngine builds, again as an XML tree.
					myViewValleVanBrowser.Navigate("XmlTree", MedicalStudyRecordXamlEngine.GetStudyScriptXamlXElement(myMedicalCaseTitle, myLocation, myQualification, myLaterality, myStressFactorList), null);
				}
			}
			finally
			{
				Mouse.OverrideCursor = null;
			}
		}

		private void myShowDataPageXmlDataMenuItem_Click(object theSender, RoutedEventArgs theEventArguments)
		{
			Mouse.OverrideCursor = Cursors.Wait;
			try
			{
				if (myStudysListBox.SelectedItem != null && (myStudysListBox.SelectedItem as XElement).Element("Error") == null)
				{
					string myMedicalCaseTitle = (myStudysListBox.SelectedItem as XElement).Element("Title").Value;
					// The data page depends only on the study title, so no location, laterality,
					// qualification or stress factors are gathered.
					myViewValleVanBrowser.Navigate("XmlTree", new MedicalRecordFactory().GetStudyDataPageData(myMedicalCaseTitle), null);
				}
			}
			finally
			{
				Mouse.OverrideCursor = null;
			}
		}

		private void myShowDataPageXamlDataMenuItem_Click(object theSender, RoutedEventArgs theEventArguments)
		{
			Mouse.OverrideCursor = Cursors.Wait;
			try
			{
				if (myStudysListBox.SelectedItem != null && (myStudysListBox.SelectedItem as XElement).Element("Error") == null)
				{
					string myMedicalCaseTitle = (myStudysListBox.SelectedItem as XElement).Element("Title").Value;
					myViewValleVanBrowser.Navigate("XmlTree", MedicalStudyRecordXamlEngine.GetStudyDataPageXamlXElement(myMedicalCaseTitle), null);
				}
			}
			finally
			{
				Mouse.OverrideCursor = null;
			}
		}

		private void myHelpImpressumMenuItem_Click(object theSender, RoutedEventArgs theEventArguments)
		{
			// Browser addresses have the form "type::argument". This one is a path relative to the
			// working directory.
			myViewValleVanBrowser.Navigate("XhtmlFilePath::Data\\Documents\\Text\\Impressum.xhtml");
		}

		private void myValleVanBrowserUserControl_ViewModeChanged(object sender, RoutedPropertyChangedEventArgs<ValleVanBrowser.ValleVanBrowserViewMode> theEventArguments)
		{
			// In full view the list column and the 3-pixel middle column get zero width and the
			// browser column takes all the space. Otherwise column 0 and column 2 share the width
			// equally.
			if (theEventArguments.NewValue == ValleVanBrowser.ValleVanBrowserViewMode.Full)
			{
				myWorkPlaneGrid.ColumnDefinitions[0].Width = new GridLength(0.0, GridUnitType.Pixel);
				myWorkPlaneGrid.ColumnDefinitions[1].Width = new GridLength(0.0, GridUnitType.Pixel);
				myWorkPlaneGrid.ColumnDefinitions[2].Width = new GridLength(1.0, GridUnitType.Star);
			}
			else
			{
				myWorkPlaneGrid.ColumnDefinitions[0].Width = new GridLength(1.0, GridUnitType.Star);
				myWorkPlaneGrid.ColumnDefinitions[1].Width = new GridLength(3.0, GridUnitType.Pixel);
				myWorkPlaneGrid.ColumnDefinitions[2].Width = new GridLength(1.0, GridUnitType.Star);
			}
		}

		private void myValleVanBrowserUserControl_PresentationLinkClicked(object sender, RoutedPropertyChangedEventArgs<string> theEventArguments)
		{
			// The address loses "/Presentation/" and is split at "::" to get its type. For example
			// "/Presentation/StudyPresentation::X##P" gives "StudyPresentation::X##P" with type
			// "StudyPresentation". Only that type is navigated, and it reuses the record kept by
			// the presentation button. Any other type throws.
			string[] myDocumentAddressParts = theEventArguments.NewValue.Replace("/Presentation/", "").Split(new string[] { "::" }, StringSplitOptions.None);
			if (myDocumentAddressParts[0] == "StudyPresentation") myViewValleVanBrowser.Navigate(theEventArguments.NewValue.Replace("/Presentation/", ""), myPresentationMedicalRecord);
			else throw new GarralioToolException(String.Format("Navigate to external link '{0}' failed. Uniform Document Identifier type '{1}' not supported.", theEventArguments.NewValue, myDocumentAddressParts[0]));
		}

		private void Initialize()
		{
			// The record data must be loaded before the lists are filled, because the list
			// providers read from it.
			MedicalRecordProvider.Instance.LoadData();
			InitializeEdition();

			InitializeBrowser();
			InitializeStoryBooksGrid();

			InitializeLateralityListBox();
			InitializeQualificationListBox();
			InitializeStressFactorsListBox();
			// A new empty draft plus ResetDefinitionShowData leaves the definition tab with no
			// scope and all its buttons disabled.
			myMedicalCaseDraft = new MedicalCaseDraft();
			ResetDefinitionShowData();
		}

		private void InitializeEdition()
		{
			// Configuration.xml is read from the working directory. An Edition value starting with
			// "Administrator" swaps the trainer data menu for the administrator one and shows the
			// emergency scope button. Any other value leaves the XAML settings as they are.
			XElement myConfiguration = XElement.Load("Configuration.xml");
			if (myConfiguration.Element("Edition").Value.StartsWith("Administrator"))
			{
				myTrainerDataMenuItem.Visibility = Visibility.Collapsed;
				myAdministratorDataMenuItem.Visibility = Visibility.Visible;
				myDefinitionScopeEmergencyRadioButton.Visibility = Visibility.Visible;
			}
		}

		private void InitializeBrowser()
		{
			myViewValleVanBrowser.Initialize("StudyStudio");
		}

		private void InitializeStoryBooksGrid()
		{
			// The list items are XElements. The sort path "Element[Title].Value" uses the XElement
			// indexer to sort by the Title element's text.
			myStudysListBox.ItemsSource = StudyListProvider.TitleItems;
			System.ComponentModel.ICollectionView myListDefaultView = CollectionViewSource.GetDefaultView(myStudysListBox.ItemsSource);
			myListDefaultView.SortDescriptions.Add(new SortDescription("Element[Title].Value", ListSortDirection.Ascending));
			// The navigator is rebuilt with the list, because which letters are underlined depends
			// on the current items.
			myStudysNavigatorStackPanel.Children.Clear();
			myStudysNavigatorStackPanel.Children.Add(GetStudysListNavigator());
		}

		private void InitializeLateralityListBox()
		{
			myLateralityListBox.ItemsSource = LateralityListProvider.TitleItems;
			// Preselects the second entry. The action handlers read this list's SelectedItem
			// without a null check, so something must stay selected.
			myLateralityListBox.SelectedIndex = 1;
		}

		private void InitializeQualificationListBox()
		{
			myQualificationListBox.ItemsSource = QualificationListProvider.TitleItems;
			// Preselects the third entry, for the same reason as the laterality list.
			myQualificationListBox.SelectedIndex = 2;
		}

		/// <summary>
		/// Also called by the reset text block, which rebinds the list from the provider.
		/// </summary>
		private void InitializeStressFactorsListBox()
		{
			myStressFactorsListBox.ItemsSource = StressFactorListProvider.TitleItems;
			System.ComponentModel.ICollectionView myListDefaultView = CollectionViewSource.GetDefaultView(myStressFactorsListBox.ItemsSource);
			// The list is sorted by DisplayClass first and then by title, and grouped by
			// DisplayClass, so each group shows its titles in order.
			myListDefaultView.SortDescriptions.Add(new SortDescription("Element[DisplayClass].Value", ListSortDirection.Ascending));
			myListDefaultView.SortDescriptions.Add(new SortDescription("Element[Title].Value", ListSortDirection.Ascending));
			myListDefaultView.GroupDescriptions.Add(new PropertyGroupDescription("Element[DisplayClass].Value"));
		}

		private void myStudysListBox_MouseLeftButtonUp(object sender, System.Windows.Input.MouseButtonEventArgs e)
		{
			// The location list and the definition tab are cleared before anything is set. A click
			// on an empty area or on an error item therefore leaves no data from the last study
			// behind.
			ResetSelectionData();
			ResetDefinitionData();
			if (myStudysListBox.SelectedItem != null)
			{
				if ((myStudysListBox.SelectedItem as XElement).Element("Error") == null)
				{
					// Valid studies fill both the locations and the definition tab.
					SetSelectionData(myStudysListBox.SelectedItem as XElement);
					SetDefinitionData(myStudysListBox.SelectedItem as XElement);
				}
				else
				{
					// Error items only fill the definition tab, using the data file name to pick
					// the scope. They get no locations.
					SetDefinitionDataFromError(myStudysListBox.SelectedItem as XElement);
				}
			}
		}

		private void myStudysListBox_DragOver(object sender, DragEventArgs theEventArguments)
		{
			// Starts from "no drop" and allows a copy only if at least one dropped file starts
			// with "Fallbeispiel--" or "Notfallart--" and has the exact extension ".xml". This
			// check is case-sensitive, unlike CheckFileName.
			theEventArguments.Effects = DragDropEffects.None;
			if (theEventArguments.Data.GetData("FileDrop") != null)
			{
				foreach (string myFileName in (string[])theEventArguments.Data.GetData("FileDrop"))
				{
					FileInfo myFileInfo = new FileInfo(myFileName);
					if ((myFileInfo.Name.StartsWith("Fallbeispiel--") || myFileInfo.Name.StartsWith("Notfallart--")) && myFileInfo.Extension == ".xml")
					{
						theEventArguments.Effects = DragDropEffects.Copy;
						break;
					}
				}
			}
			// Marks the event handled so the list box's own drag handling does not change the
			// effect set here.
			theEventArguments.Handled = true;
		}

		private void myStudysListBox_Drop(object sender, DragEventArgs theEventArguments)
		{
			// A drop without file data gives null here, and AddFileData then does nothing.
			// Emergency files pass the drag check but are rejected per file in AddFileData.
			AddFileData((string[])theEventArguments.Data.GetData("FileDrop"));
		}

		private void myStudyShowXmlContextMenuItem_Click(object theSender, RoutedEventArgs theEventArguments)
		{
			Mouse.OverrideCursor = Cursors.Wait;
			try
			{
				// The context menu's DataContext is the list item the menu was opened on, which
				// may differ from the selected item.
				XElement mySelectedItem = (theEventArguments.Source as MenuItem).DataContext as XElement;
				// Loads the file again from its path, so the tree shows what is on disk, not the
				// loaded record.
				myViewValleVanBrowser.Navigate("XmlTree", XElement.Load(mySelectedItem.Element("DataFilePath").Value), null);
			}
			catch (Exception theException)
			{
				throw new GarralioToolException("Show study XML specification file failed.", theException);
			}
			finally
			{
				Mouse.OverrideCursor = null;
			}
		}

		private void myStudyReloadContextMenuItem_Click(object theSender, RoutedEventArgs theEventArguments)
		{
			Mouse.OverrideCursor = Cursors.Wait;
			try
			{
				XElement mySelectedItem = (theEventArguments.Source as MenuItem).DataContext as XElement;
				// ReloadStudyFileData checks the file, replaces the record and rebuilds the list.
				ReloadStudyFileData(mySelectedItem);
			}
			catch (Exception theException)
			{
				throw new GarralioToolException("Reload study from XML specification file failed.", theException);
			}
			finally
			{
				Mouse.OverrideCursor = null;
			}
		}

		private void myStudyCheckContextMenuItem_Click(object theSender, RoutedEventArgs theEventArguments)
		{
			Mouse.OverrideCursor = Cursors.Wait;
			try
			{
				XElement mySelectedItem = (theEventArguments.Source as MenuItem).DataContext as XElement;
				// CheckStudyFile shows its own status report or exception view, and its result is
				// not used here.
				CheckStudyFile(mySelectedItem.Element("DataFilePath").Value);
			}
			catch (Exception theException)
			{
				throw new GarralioToolException("Check study XML specification file failed.", theException);
			}
			finally
			{
				Mouse.OverrideCursor = null;
			}
		}

		private void myStudyEditContextMenuItem_Click(object theSender, RoutedEventArgs theEventArguments)
		{
			Mouse.OverrideCursor = Cursors.Wait;
			try
			{
				XElement mySelectedItem = (theEventArguments.Source as MenuItem).DataContext as XElement;
				// The definition data is taken from the list's selected item.
				SetDefinitionData(myStudysListBox.SelectedItem as XElement);
				// Switches to the definition tab at index 2 before the scope is set and the editor
				// opened.
				myStudioTabControl.SelectedIndex = 2;
				// Setting IsChecked raises Checked only if the button was unchecked. In that case
				// the handler sets the draft's scope and origin and enables the buttons by origin.
				myDefinitionScopeStudyRadioButton.IsChecked = true;
				// Calls the change handler directly. It reads the scope radio button, so the scope
				// must be checked first.
				myDefinitionChangeButton_Click(this, null);
			}
			catch (Exception theException)
			{
				throw new GarralioToolException("Edit study XML specification file failed.", theException);
			}
			finally
			{
				Mouse.OverrideCursor = null;
			}
		}

		private void myStudyDeleteContextMenuItem_Click(object theSender, RoutedEventArgs theEventArguments)
		{
			Mouse.OverrideCursor = Cursors.Wait;
			try
			{
				XElement mySelectedItem = (theEventArguments.Source as MenuItem).DataContext as XElement;
				// Asks the user (in German) before deleting. Answering No leaves everything
				// unchanged.
				if (System.Windows.MessageBox.Show(String.Format("Wollen Sie die Datei '{0}' mit Fallbeispiel '{1}' wirklich löschen?", mySelectedItem.Element("DataFilePath").Value, mySelectedItem.Element("DisplayTitle").Value),
					"Auswahl - Definitionsdatei löschen", MessageBoxButton.YesNo, MessageBoxImage.Question) == MessageBoxResult.Yes)
				{
					// Deletes only an existing file, then reloads the records and rebuilds the
					// list so the entry disappears. If the file is already gone, the list is not
					// refreshed.
					if (File.Exists(mySelectedItem.Element("DataFilePath").Value))
					{
						File.Delete(mySelectedItem.Element("DataFilePath").Value);
						MedicalRecordProvider.Instance.ReloadData();
						InitializeStoryBooksGrid();
					}
				}
			}
			catch (Exception theException)
			{
				throw new GarralioToolException("Delete study XML specification file failed.", theException);
			}
			finally
			{
				Mouse.OverrideCursor = null;
			}
		}

		private void myStudyCopyFilePathContextMenuItem_Click(object theSender, RoutedEventArgs theEventArguments)
		{
			Mouse.OverrideCursor = Cursors.Wait;
			try
			{
				XElement mySelectedItem = (theEventArguments.Source as MenuItem).DataContext as XElement;
				// Puts the full data file path on the clipboard as plain text.
				System.Windows.Clipboard.SetText(mySelectedItem.Element("DataFilePath").Value);
			}
			catch (Exception theException)
			{
				throw new GarralioToolException("Copy study XML specification file path to clipboard failed.", theException);
			}
			finally
			{
				Mouse.OverrideCursor = null;
			}
		}

		private void myStressFactorsResetTextBlock_MouseDown(object sender, RoutedEventArgs e)
		{
			// Rebinds the stress factor list from its provider.
			InitializeStressFactorsListBox();
		}

		private void myScriptButton_Click(object sender, RoutedEventArgs e)
		{
			if (myStudysListBox.SelectedItem != null && (myStudysListBox.SelectedItem as XElement).Element("Error") == null)
			{
				string myCaseTitle = (myStudysListBox.SelectedItem as XElement).Element("Title").Value;
				string myLocation = myLocationsListBox.SelectedItem.ToString();
				string myLaterality = (myLateralityListBox.SelectedItem as XElement).Element("Title").Value;
				string myQualification = (myQualificationListBox.SelectedItem as XElement).Element("Title").Value;
				string[] myStressFactorList =
					(from StressFactor in (myStressFactorsListBox.ItemsSource as List<XElement>) where StressFactor.Element("IsRequired").Value == "True" select StressFactor.Element("Title").Value).ToArray<string>();
				// The browser builds the script itself from the address "StudyScript::title" and
				// the selection values passed after it.
				myViewValleVanBrowser.Navigate(String.Format("StudyScript::{0}", myCaseTitle), myLocation, myQualification, myLaterality, myStressFactorList);
			}
		}

		private void myDataPageButton_Click(object sender, RoutedEventArgs e)
		{
			if (myStudysListBox.SelectedItem != null && (myStudysListBox.SelectedItem as XElement).Element("Error") == null)
			{
				string myCaseTitle = (myStudysListBox.SelectedItem as XElement).Element("Title").Value;
				// The data page address needs only the title.
				myViewValleVanBrowser.Navigate(String.Format("StudyDataPage::{0}", myCaseTitle));
			}
		}

		private void myPresentationButton_Click(object sender, RoutedEventArgs e)
		{
			if (myStudysListBox.SelectedItem != null && (myStudysListBox.SelectedItem as XElement).Element("Error") == null)
			{
				string myMedicalCaseTitle = (myStudysListBox.SelectedItem as XElement).Element("Title").Value;
				string myLocation = myLocationsListBox.SelectedItem.ToString();
				string myLaterality = (myLateralityListBox.SelectedItem as XElement).Element("Title").Value;
				string myQualification = (myQualificationListBox.SelectedItem as XElement).Element("Title").Value;
				string[] myStressFactorList =
					(
						from StressFactor in (myStressFactorsListBox.ItemsSource as List<XElement>)
						where StressFactor.Element("IsRequired").Value == "True"
						select StressFactor.Element("Title").Value
					).ToArray<string>();
				// The record is built here and kept in myPresentationMedicalRecord, because later
				// presentation link clicks navigate with this same record.
				myPresentationMedicalRecord = new MedicalRecordFactory().GetStudyScriptData(myMedicalCaseTitle, myLocation, myQualification, myLaterality, myStressFactorList);
				// "##" in the address is followed by a part name within the presentation.
				myViewValleVanBrowser.Navigate(String.Format("StudyPresentation::{0}##Deckblatt", myMedicalCaseTitle), myPresentationMedicalRecord);
			}
		}

		private void myCallSheetButton_Click(object sender, RoutedEventArgs e)
		{
			if (myStudysListBox.SelectedItem != null && (myStudysListBox.SelectedItem as XElement).Element("Error") == null)
			{
				string myMedicalCaseTitle = (myStudysListBox.SelectedItem as XElement).Element("Title").Value;
				string myLocation = myLocationsListBox.SelectedItem.ToString();
				string myLaterality = (myLateralityListBox.SelectedItem as XElement).Element("Title").Value;
				string myQualification = (myQualificationListBox.SelectedItem as XElement).Element("Title").Value;
				string[] myStressFactorList =
					(
						from StressFactor in (myStressFactorsListBox.ItemsSource as List<XElement>)
						where StressFactor.Element("IsRequired").Value == "True"
						select StressFactor.Element("Title").Value
					).ToArray<string>();
				// Same pattern as the script button, with the "StudyCallSheet" address type.
				myViewValleVanBrowser.Navigate(String.Format("StudyCallSheet::{0}", myMedicalCaseTitle), myLocation, myQualification, myLaterality, myStressFactorList);
			}
		}

		private void myProcessingButton_Click(object sender, RoutedEventArgs e)
		{
			if (myStudysListBox.SelectedItem != null && (myStudysListBox.SelectedItem as XElement).Element("Error") == null)
			{
				string myMedicalCaseTitle = (myStudysListBox.SelectedItem as XElement).Element("Title").Value;
				string myLocation = myLocationsListBox.SelectedItem.ToString();
				string myLaterality = (myLateralityListBox.SelectedItem as XElement).Element("Title").Value;
				string myQualification = (myQualificationListBox.SelectedItem as XElement).Element("Title").Value;
				string[] myStressFactorList =
					(
						from StressFactor in (myStressFactorsListBox.ItemsSource as List<XElement>)
						where StressFactor.Element("IsRequired").Value == "True"
						select StressFactor.Element("Title").Value
					).ToArray<string>();
				// Same pattern, with the "StudyProcessing" address type.
				myViewValleVanBrowser.Navigate(String.Format("StudyProcessing::{0}", myMedicalCaseTitle), myLocation, myQualification, myLaterality, myStressFactorList);
			}
		}

		private void AddFileData(string[] theMedicalCaseFilePathList)
		{
			// A null list (for example a drop without file data) does nothing, and not even the
			// list is rebuilt.
			if (theMedicalCaseFilePathList != null)
			{
				foreach (string myMedicalCaseFilePath in theMedicalCaseFilePathList)
				{
					FileInfo myMedicalCaseFileInfo = new FileInfo(myMedicalCaseFilePath);
					// Each file has its own try block, so a bad file is reported in the browser
					// and the remaining files are still loaded.
					try
					{
						// CheckFileName throws for any name not starting with "Fallbeispiel--" or
						// not ending in ".xml", so only study files reach the load.
						CheckFileName(myMedicalCaseFileInfo);
						if (myMedicalCaseFileInfo.Name.StartsWith("Fallbeispiel--")) LoadStudyFileData(myMedicalCaseFilePath);
						if (myMedicalCaseFileInfo.Name.StartsWith("Notfallart--"))
							throw new GarralioToolException("To load medical cases of type emergency is not supported in the current version.");
					}
					catch(Exception theException)
					{
						myViewValleVanBrowser.Navigate("Exception", new GarralioToolException(String.Format("Add medical case XML specification file '{0}' to Studys failed.", myMedicalCaseFilePath), theException));
					}
				}
				// The list is rebuilt once, after all files are handled.
				InitializeStoryBooksGrid();
			}
		}

		private void LoadStudyFileData(string theFilePath)
		{
			// CheckStudyFile returns true whenever the file could be read and checked, even with
			// findings. Only unreadable files are skipped; findings only show in the report.
			if (CheckStudyFile(theFilePath))
			{
				// Files added this way get the origin "File".
				MedicalRecordProvider.Instance.LoadStudyFileData(theFilePath, "File", null);
			}
		}

		private void ReloadStudyFileData(XElement theStudy)
		{
			if (CheckStudyFile(theStudy.Element("DataFilePath").Value))
			{
				// Copies the record before removing it, so the copy survives the removal. The list
				// item has Title and DataFilePath elements, while the record itself has Titel and
				// DataFilePath attributes.
				XElement myStudy = new XElement(MedicalRecordProvider.Instance.GetStudy(theStudy.Element("Title").Value));
				MedicalRecordProvider.Instance.RemoveStudy(myStudy.Attribute("Titel").Value);
				// Adds the study again from its data file path. The origin is worked out from that
				// path, because the removed record's origin is not kept here.
				MedicalRecordProvider.Instance.AddStudy(myStudy.Attribute("DataFilePath").Value, ReconstructStudyOrigion(myStudy.Attribute("DataFilePath").Value), null);
			}
			// The list is rebuilt even when the check failed.
			InitializeStoryBooksGrid();
		}

		private string ReconstructStudyOrigion(string theDataFilePath)
		{
			// The origin comes from folder names in the path, checked in this order. For example
			// "C:\x\Data-Pool\a.xml" gives "Pool", and a path with none of the three names gives
			// "File".
			if (theDataFilePath.Contains("Data-Archive")) return "Archive";
			else if (theDataFilePath.Contains("Data-Pool")) return "Pool";
			else if (theDataFilePath.Contains("Data-User")) return "User";
			else return "File";
		}

		private void myQueryFindTextQueryPatternComboBox_KeyDown(object sender, KeyEventArgs theEventArguments)
		{
			if (theEventArguments.Key == Key.Return)
			{
				// The browser's find pattern gets every "&" replaced by "|", so "a&b" becomes
				// "a|b". The query itself is run with the original text.
				myViewValleVanBrowser.FindPattern = myQueryFindTextQueryPatternComboBox.Text.Replace("&", "|"); ;
				myQueryEngineProgressStartButton_Click(this, null);
			}
		}

		private void myQueryFindTextQueryPatternComboBox_LostFocus(object sender, RoutedEventArgs e)
		{
			// Keeps the browser's highlight pattern in step with the text when the box loses
			// focus, without running a query.
			myViewValleVanBrowser.FindPattern = myQueryFindTextQueryPatternComboBox.Text.Replace("&", "|"); ;
		}

		private void myQueryEngineProgressStartButton_Click(object sender, RoutedEventArgs e)
		{
			// An empty query shows a message and stops before any query work.
			if (!IsQueryText()) return;
			DoQueryWork();
			// The pattern joins the history only after the query has run.
			UpdateQueryPatternList();
		}

		private void myFindExpressionResetTextBlock_MouseDown(object sender, RoutedEventArgs e)
		{
			myQueryFindTextQueryPatternComboBox.Text = "";
			// Clears the browser's highlight pattern as well as the text.
			myViewValleVanBrowser.FindPattern = null;
		}

		private void myFindRegularExpressionHelpTextBlock_MouseDown(object sender, RoutedEventArgs e)
		{
			myViewValleVanBrowser.Navigate("XhtmlFilePath::Data\\Documents\\Text\\Help-RegularExpression.xhtml");
		}

		private void QueryResultRichTextBox_DocumentLinkClicked(object sender, EventArgs theEventArguments)
		{
			Mouse.OverrideCursor = Cursors.Wait;
			// Updates the highlight pattern only when there is query text, so an empty box keeps
			// the last pattern.
			if (myQueryFindTextQueryPatternComboBox.Text != "") myViewValleVanBrowser.FindPattern = myQueryFindTextQueryPatternComboBox.Text.Replace("&", "|"); ;
			// Each link in the query result carries a browser address as its Reference.
			myViewValleVanBrowser.Navigate(((DocumentLinkClickEventArgs)theEventArguments).Reference);
			Mouse.OverrideCursor = null;
		}

		private void myQueryDataCreatorProgressStartButton_Click(object sender, RoutedEventArgs e)
		{
			// A click while the worker is busy is ignored. Otherwise each run gets a new worker
			// with its handlers attached.
			if (myStudyQueryDataCreatorBackgroundWorker != null && myStudyQueryDataCreatorBackgroundWorker.IsBusy) return;
			myStudyQueryDataCreatorBackgroundWorker = GetStudyQueryDataCreatorProgressBackgroundWorker();
			myStudyQueryDataCreatorBackgroundWorker.RunWorkerAsync(null);
		}

		private void myQueryDataCreatorProgressCancelButton_Click(object sender, RoutedEventArgs e)
		{
			// CancelAsync only sets a flag. The DoWork loop checks it before each study, so the
			// study being processed is finished first.
			myStudyQueryDataCreatorBackgroundWorker.CancelAsync();
		}

		private bool IsQueryText()
		{
			// Only the exact empty string counts as empty, so a query of spaces passes.
			if (myQueryFindTextQueryPatternComboBox.Text == "")
			{
				System.Windows.MessageBox.Show("Bitte geben Sie einen Suchausdruck ein.", "Leerer Suchausdruck", MessageBoxButton.OK, MessageBoxImage.Asterisk);
				return false;
			}
			else return true;
		}

		private void DoQueryWork()
		{
			Mouse.OverrideCursor = Cursors.Wait;
			// The query engine returns XAML text, which is parsed and wrapped with the "&"-to-"|"
			// pattern for highlighting. The details checkbox chooses how much the result shows.
			ValleVanDocument myQueryResult = new ValleVanDocument(XElement.Parse(StudyQueryXamlEngine.GetQueryXamlDocument(myQueryFindTextQueryPatternComboBox.Text, (bool)myQueryFindTextDetailsCheckBox.IsChecked)),
				myQueryFindTextQueryPatternComboBox.Text.Replace("&", "|"));
			// Link clicks in the result go to QueryResultRichTextBox_DocumentLinkClicked, which
			// navigates the browser.
			myQueryResult.DocumentLinkClicked += QueryResultRichTextBox_DocumentLinkClicked;
			myQueryResultRichTextBox.Document = myQueryResult.Content;
			Mouse.OverrideCursor = null;
		}

		/// <summary>
		/// Keeps the used patterns with the newest first. Only the first entry is compared, so a
		/// pattern that appears further down is added again as a duplicate.
		/// </summary>
		private void UpdateQueryPatternList()
		{
			int mySelectedIndex = myQueryFindTextQueryPatternComboBox.SelectedIndex;
			string myQueryPattern = myQueryFindTextQueryPatternComboBox.Text;
			if (myQueryFindTextQueryPatternComboBox.Items.Count == 0)
			{
				myQueryFindTextQueryPatternComboBox.Items.Add(myQueryPattern);
			}
			else
			{
				if (myQueryFindTextQueryPatternComboBox.Items[0].ToString() != myQueryPattern)
				{
					// Appends a free slot, shifts every entry one place down from the end, then
					// writes the new pattern to index 0. For example [b, c] with pattern a becomes
					// [b, c, ""], then [b, c, c], then [b, b, c], and finally [a, b, c].
					myQueryFindTextQueryPatternComboBox.Items.Add("");
					for (int myReverseIndex = myQueryFindTextQueryPatternComboBox.Items.Count; myReverseIndex > 1; myReverseIndex--)
					{
						myQueryFindTextQueryPatternComboBox.Items[myReverseIndex - 1] = myQueryFindTextQueryPatternComboBox.Items[myReverseIndex - 2].ToString();
					}
					myQueryFindTextQueryPatternComboBox.Items[0] = myQueryPattern;
					myQueryFindTextQueryPatternComboBox.SelectedIndex = 0;
				}
			}
		}

		/// <summary>
		/// Progress and cancellation must be enabled here, because DoWork calls ReportProgress and
		/// checks CancellationPending.
		/// </summary>
		private BackgroundWorker GetStudyQueryDataCreatorProgressBackgroundWorker()
		{
			BackgroundWorker myBackgroundWorker = new BackgroundWorker();
			myBackgroundWorker.WorkerReportsProgress = true;
			myBackgroundWorker.WorkerSupportsCancellation = true;
			myBackgroundWorker.DoWork += new DoWorkEventHandler(myStudyQueryDataCreatorBackgroundWorker_DoWork);
			myBackgroundWorker.RunWorkerCompleted += new RunWorkerCompletedEventHandler(myStudyQueryDataCreatorBackgroundWorker_ProgressCompleted);
			myBackgroundWorker.ProgressChanged += new ProgressChangedEventHandler(myStudyQueryDataCreatorBackgroundWorker_ProgressChanged);
			return myBackgroundWorker;
		}

		private void myStudyQueryDataCreatorBackgroundWorker_DoWork(object theSender, DoWorkEventArgs theEventArguments)
		{
			// Runs on a worker thread, so it only reports progress and does not touch controls.
			// The UI updates happen in ProgressChanged.
			BackgroundWorker myBackgroundWorker = theSender as BackgroundWorker;
			IList<string> myStudyTitleList = (from aAttribute in MedicalRecordProvider.Instance.StudyTitles
											  orderby aAttribute.Value
											  select aAttribute.Value).ToList();
			// The first report with 0 percent makes ProgressChanged set the busy cursor and enable
			// the cancel button. The text shows "0/N".
			myBackgroundWorker.ReportProgress(0, new StudyQueryDataCreatorProgressData("", String.Format("0/{0}", myStudyTitleList.Count.ToString())));
			StudyQueryCreator myStudyQueryCreator = new StudyQueryCreator();
			for (int myStudysIndex = 0; myStudysIndex < myStudyTitleList.Count; myStudysIndex++)
			{
				if (myBackgroundWorker.CancellationPending)
				{
					// Setting Cancel makes the completed handler see Cancelled. Returning here
					// also skips SaveQueryData, so a cancelled run writes no query data.
					theEventArguments.Cancel = true;
					return;
				}
				// The percentage is reported before the study is processed. For example 4 studies
				// give 0, 25, 50 and 75 while the text counts 1/4 to 4/4. An empty list skips the
				// loop, so no division by zero happens.
				myBackgroundWorker.ReportProgress((int)(((double)myStudysIndex / (double)myStudyTitleList.Count) * 100), new StudyQueryDataCreatorProgressData(String.Format(": {0}", myStudyTitleList[myStudysIndex]), String.Format("{0}/{1}", (myStudysIndex + 1).ToString(), myStudyTitleList.Count.ToString())));
				myStudyQueryCreator.AddStudy(myStudyTitleList[myStudysIndex]);
			}

			// The 100 percent report comes before saving, so the bar is full while SaveQueryData
			// still runs.
			myBackgroundWorker.ReportProgress(100, new StudyQueryDataCreatorProgressData("", "..."));
			myStudyQueryCreator.SaveQueryData();
		}

		private void myStudyQueryDataCreatorBackgroundWorker_ProgressChanged(object sender, ProgressChangedEventArgs theEventArguments)
		{
			// Runs on the UI thread. A 0 percent report (the first report, and also the one for
			// the first study) sets the AppStarting cursor and enables the cancel button.
			if (theEventArguments.ProgressPercentage == 0)
			{
				Mouse.OverrideCursor = Cursors.AppStarting;
				myQueryDataCreatorProgressCancelButton.IsEnabled = true;
			}
			myStudyQueryDataCreatorProgressProgressBar.Value = theEventArguments.ProgressPercentage;
			myStudyQueryDataCreatorCurrentItemTextBlock.Text = (theEventArguments.UserState as StudyQueryDataCreatorProgressData).StudyTitle;
			myStudyQueryDataCreatorProgressTextBlock.Text = (theEventArguments.UserState as StudyQueryDataCreatorProgressData).ProgressText;
		}

		private void myStudyQueryDataCreatorBackgroundWorker_ProgressCompleted(object sender, RunWorkerCompletedEventArgs theEventArguments)
		{
			// A cancelled or failed run leaves an empty bar and no text. A finished run shows 100
			// and "fertig".
			myStudyQueryDataCreatorProgressProgressBar.Value = theEventArguments.Cancelled || theEventArguments.Error != null ? 0 : 100;
			myStudyQueryDataCreatorCurrentItemTextBlock.Text = "";
			myStudyQueryDataCreatorProgressTextBlock.Text = theEventArguments.Cancelled || theEventArguments.Error != null ? "" : "fertig";
			myQueryDataCreatorProgressCancelButton.IsEnabled = false;
			Mouse.OverrideCursor = null;
			// The error is rethrown only after the progress display, cursor and cancel button have
			// been reset.
			if (theEventArguments.Error != null) throw new GarralioToolException("Create study query data failed.", theEventArguments.Error);
		}

		/// <summary>
		/// Read-only pair passed as UserState from the worker thread to ProgressChanged: the study
		/// shown and the counter text.
		/// </summary>
		private class StudyQueryDataCreatorProgressData
		{
			private string myStudyTitle = null;
			private string myProgressText = null;

			public StudyQueryDataCreatorProgressData(string theStudyTitle, string theProgressText)
			{
				myStudyTitle = theStudyTitle;
				myProgressText = theProgressText;
			}

			public string StudyTitle
			{
				get { return myStudyTitle; }
			}

			public string ProgressText
			{
				get { return myProgressText; }
			}
		}

		private void myStudioTabControl_SelectionChanged(object sender, RoutedEventArgs e)
		{
			// Any tab change hides the editor group. The browser group is made visible for every
			// tab except index 2, the definition tab.
			myEditorGroupBox.Visibility = Visibility.Hidden;
			if (myStudioTabControl.SelectedIndex != 2) myBrowserGroupBox.Visibility = Visibility.Visible;
		}

		private void myDefinitionTitleTextBox_LostFocus(object sender, RoutedEventArgs e)
		{
			// The draft title is taken from the text box only when the box loses focus, not while
			// typing.
			myMedicalCaseDraft.Title = myDefinitionTitleTextBox.Text;
		}

		private void myDefinitionScopeStudyRadioButton_Checked(object sender, RoutedEventArgs e)
		{
			// If the draft title belongs to a known study, the origin comes from the records.
			// Otherwise the draft counts as a new case with origin "Editor".
			myMedicalCaseDraft.Scope = "Study";
			myMedicalCaseDraft.Origin = (myMedicalCaseDraft.Title != null && MedicalRecordProvider.Instance.IsStudyTitle(myMedicalCaseDraft.Title)) ?
				MedicalRecordProvider.Instance.GetStudyOrigin(myMedicalCaseDraft.Title) : "Editor";
			// This also locks both scope buttons until a reset.
			UpdateDefinitionShowDataToScope();
		}

		private void myDefinitionScopeEmergencyRadioButton_Checked(object sender, RoutedEventArgs e)
		{
			myMedicalCaseDraft.Scope = "Emergency";
			if (myMedicalCaseDraft.Title != null && MedicalRecordProvider.Instance.IsStudyTitle(myMedicalCaseDraft.Title))
			{
				// The study title is replaced by the title of its first emergency type.
				// ToArray()[0] throws if the study has none.
				myMedicalCaseDraft.Title = MedicalRecordProvider.Instance.GetEmergencys(myMedicalCaseDraft.Title).ToArray()[0].Attribute("Titel").Value;
				myMedicalCaseDraft.Origin = MedicalRecordProvider.Instance.GetEmergencyOrigin(myMedicalCaseDraft.Title);
				// The data file path is taken only if the emergency record carries a DataFilePath
				// attribute, and is null otherwise.
				myMedicalCaseDraft.DataFilePath = (MedicalRecordProvider.Instance.GetEmergency(myMedicalCaseDraft.Title).Attribute("DataFilePath") != null)
					? MedicalRecordProvider.Instance.GetEmergency(myMedicalCaseDraft.Title).Attribute("DataFilePath").Value : null;
			}
			else
			{
				// A title that is no study (including no title) starts a new emergency type with
				// no file.
				myMedicalCaseDraft.Origin = "Editor";
				myMedicalCaseDraft.DataFilePath = null;
			}
			UpdateDefinitionShowDataToScope();
		}

		private void myDefinitionNewButton_Click(object sender, RoutedEventArgs e)
		{
			myEditMode = "New";
			// The edit buttons are disabled first so a second editor cannot be added.
			// GetMedicalCase always reads Children[0].
			DisableDefinitionEditControlButtons();
			// The editor starts from an empty outline of the checked scope.
			myDefinitionEditControlAreaGrid.Children.Add(GetEditView());
		}

		private void myDefinitionChangeButton_Click(object sender, RoutedEventArgs e)
		{
			myEditMode = "Change";
			Mouse.OverrideCursor = Cursors.Wait;
			DisableDefinitionEditControlButtons();
			// The editor is filled from the records under the draft title, for the checked scope.
			myDefinitionEditControlAreaGrid.Children.Add(GetEditView(myMedicalCaseDraft.Title));
			Mouse.OverrideCursor = null;
		}

		private void myDefinitionChangeCopyButton_Click(object sender, RoutedEventArgs e)
		{
			myEditMode = "ChangeCopy";
			Mouse.OverrideCursor = Cursors.Wait;
			// Clearing the file name and its Tag makes IsDataFileDefined false. A later save then
			// asks for a new file name instead of overwriting the source file. The editor is still
			// filled from the original title.
			myDefinitionTitleTextBox.Text = "";
			myDefinitionDataFilePathTextBox.Text = "";
			myDefinitionDataFilePathTextBox.Tag = null;
			DisableDefinitionEditControlButtons();
			myDefinitionEditControlAreaGrid.Children.Add(GetEditView(myMedicalCaseDraft.Title));
			Mouse.OverrideCursor = null;
		}

		private void myDefinitionRemoveButton_Click(object sender, RoutedEventArgs e)
		{
			myEditMode = "Remove";
			// The confirmation names the file, the case type of the checked scope and the title.
			if (System.Windows.MessageBox.Show(String.Format("Wollen Sie die Datei '{0}' mit {1} '{2}' wirklich löschen?", myMedicalCaseDraft.DataFilePath, GetMedicalCaseType(), myMedicalCaseDraft.Title), "Definition - Definitionsdatei löschen", MessageBoxButton.YesNo, MessageBoxImage.Question) == MessageBoxResult.Yes)
			{
				// Only an existing file is deleted. The draft and definition display are then
				// reset, and the records and list are reloaded. Answering No, or a missing file,
				// leaves all of these unchanged.
				if (File.Exists(myMedicalCaseDraft.DataFilePath))
				{
					File.Delete(myMedicalCaseDraft.DataFilePath);
					myMedicalCaseDraft = new MedicalCaseDraft();
					ResetDefinitionShowData();
					MedicalRecordProvider.Instance.ReloadData();
					InitializeStoryBooksGrid();
				}
			}
		}

		private void myDefinitionResetButton_Click(object sender, RoutedEventArgs e)
		{
			myEditMode = "Reset";
			// A new draft plus ResetDefinitionShowData empties the tab and enables both scope
			// buttons again.
			myMedicalCaseDraft = new MedicalCaseDraft();
			ResetDefinitionShowData();
		}

		private void SetSelectionData(XElement theStudy)
		{
			// "allgemein" is always the first location, and index 0 selects it as the default.
			myLocationsListBox.Items.Add("allgemein");
			string myMedicalCaseTitle = theStudy.Element("Title").Value;
			if(MedicalRecordProvider.Instance.GetLocationTitles(myMedicalCaseTitle) != null)
			{
				// The study's own locations follow, sorted by title. A study with no location
				// titles gets only "allgemein".
				foreach (XAttribute theTitle in MedicalRecordProvider.Instance.GetLocationTitles(myMedicalCaseTitle).OrderBy((aTitle) => aTitle.Value))
				{
					myLocationsListBox.Items.Add(theTitle.Value);
				}
			}
			myLocationsListBox.SelectedIndex = 0;
		}

		private void ResetSelectionData()
		{
			myLocationsListBox.Items.Clear();
		}

		private void SetDefinitionData(XElement theStudy)
		{
			// The draft is set first because the display method reads from it.
			SetDefinitionWorkData(theStudy);
			SetDefinitionShowData();
		}

		private void SetDefinitionDataFromError(XElement theStudy)
		{
			SetDefinitionWorkData(theStudy);
			// The data file name decides the scope shown for an item that failed to load.
			SetDefinitionShowDataFromError(theStudy.Element("DataFileName").Value);
		}

		private void SetDefinitionWorkData(XElement theStudy)
		{
			// A new draft has no scope or origin yet; the scope radio handlers set them.
			myMedicalCaseDraft = new MedicalCaseDraft();
			myMedicalCaseDraft.Title = theStudy.Element("Title").Value;
			// The path is taken only when the item has a DataFilePath element.
			if (theStudy.Element("DataFilePath") != null) myMedicalCaseDraft.DataFilePath = theStudy.Element("DataFilePath").Value;
		}

		private void SetDefinitionShowData()
		{
			myDefinitionTitleTextBox.Text = myMedicalCaseDraft.Title;
			// File name and path are shown only if the draft's data file exists. The full path
			// goes in the Tag, where IsDataFileDefined and the save code read it.
			if (myMedicalCaseDraft.ExistsDataFile)
			{
				myDefinitionDataFilePathTextBox.Text = myMedicalCaseDraft.DataFileName;
				myDefinitionDataFilePathTextBox.Tag = myMedicalCaseDraft.DataFilePath;
			}
			// A combined case forces study scope. Checking the button raises its Checked handler
			// if it was unchecked, and the emergency scope is disabled.
			if (MedicalRecordProvider.Instance.IsCombined(myMedicalCaseDraft.Title))
			{
				myDefinitionScopeStudyRadioButton.IsChecked = true;
				myDefinitionScopeEmergencyRadioButton.IsEnabled = false;
			}
		}

		private void SetDefinitionShowDataFromError(string theDataFileName)
		{
			myDefinitionTitleTextBox.Text = myMedicalCaseDraft.Title;
			if (myMedicalCaseDraft.ExistsDataFile)
			{
				myDefinitionDataFilePathTextBox.Text = myMedicalCaseDraft.DataFileName;
				myDefinitionDataFilePathTextBox.Tag = myMedicalCaseDraft.DataFilePath;
			}
			// For example "Fallbeispiel--x.xml" checks study scope and disables the emergency
			// scope. "Notfallart--x.xml" leaves study unchecked and enables emergency.
			myDefinitionScopeStudyRadioButton.IsChecked = theDataFileName.StartsWith("Fallbeispiel--");
			myDefinitionScopeEmergencyRadioButton.IsEnabled = theDataFileName.StartsWith("Notfallart--");
		}

		private void ResetDefinitionData()
		{
			ResetDefinitionWorkData();
			ResetDefinitionShowData();
		}

		private void ResetDefinitionWorkData()
		{
			myMedicalCaseDraft = new MedicalCaseDraft();
		}

		/// <summary>
		/// Returns the tab to its no-scope state: both scope buttons enabled, every action button
		/// disabled and the editor removed.
		/// </summary>
		private void ResetDefinitionShowData()
		{
			myDefinitionTitleTextBox.Text = "";
			myDefinitionDataFilePathTextBox.Text = "";
			myDefinitionDataFilePathTextBox.Tag = null;
			myDefinitionScopeStudyRadioButton.IsChecked = false;
			myDefinitionScopeStudyRadioButton.IsEnabled = true;
			myDefinitionScopeEmergencyRadioButton.IsChecked = false;
			myDefinitionScopeEmergencyRadioButton.IsEnabled = true;
			myDefinitionNewButton.IsEnabled = false;
			myDefinitionChangeButton.IsEnabled = false;
			myDefinitionChangeCopyButton.IsEnabled = false;
			myDefinitionRemoveButton.IsEnabled = false;
			myDefinitionResetButton.IsEnabled = false;
			myDefinitionEditControlAreaGrid.Children.Clear();
			DisableDefinitionControlButtons();
		}

		private void UpdateDefinitionShowDataToScope()
		{
			// A scope change ends any edit action, so Inspect then runs with an empty mode.
			myEditMode = String.Empty;
			myDefinitionTitleTextBox.Text = myMedicalCaseDraft.Title;
			myDefinitionDataFilePathTextBox.Text = myMedicalCaseDraft.ExistsDataFile ? myMedicalCaseDraft.DataFileName : "";
			myDefinitionDataFilePathTextBox.Tag = myMedicalCaseDraft.ExistsDataFile ? myMedicalCaseDraft.DataFilePath : null;
			// Both scope buttons stay locked until a reset, so the scope cannot change under an
			// open editor.
			myDefinitionScopeStudyRadioButton.IsEnabled = false;
			myDefinitionScopeEmergencyRadioButton.IsEnabled = false;
			// Button states follow the draft's origin. This throws for an origin not in the table.
			UpdateDefinitionEditControlButtonsToScope();
			myDefinitionEditControlAreaGrid.Children.Clear();
			EnableDefinitionControlButtons();
		}

		private void DisableDefinitionControlButtons()
		{
			myDefinitionCheckButton.IsEnabled = false;
			myDefinitionShowButton.IsEnabled = false;
			myDefinitionSaveButton.IsEnabled = false;
			myDefinitionSaveAsButton.IsEnabled = false;
		}

		private void EnableDefinitionControlButtons()
		{
			myDefinitionCheckButton.IsEnabled = true;
			myDefinitionShowButton.IsEnabled = true;
			myDefinitionSaveButton.IsEnabled = true;
			myDefinitionSaveAsButton.IsEnabled = true;
		}

		/// <summary>
		/// New is only for a draft without a title. ValleVan, Archive and Pool cases can only be
		/// copied. User and File cases can be changed, copied and removed. Dublette can be changed,
		/// and copied or removed only in emergency scope. Editor allows none of these, and Error
		/// allows change and remove.
		/// </summary>
		private void UpdateDefinitionEditControlButtonsToScope()
		{
			myDefinitionNewButton.IsEnabled = (myMedicalCaseDraft.Title == null || myMedicalCaseDraft.Title == "");
			if(myMedicalCaseDraft.Origin == "ValleVan")
			{
				myDefinitionChangeButton.IsEnabled = false;
				myDefinitionChangeCopyButton.IsEnabled = true;
				myDefinitionRemoveButton.IsEnabled = false;
			}
			else if (myMedicalCaseDraft.Origin == "Archive")
			{
				myDefinitionChangeButton.IsEnabled = false;
				myDefinitionChangeCopyButton.IsEnabled = true;
				myDefinitionRemoveButton.IsEnabled = false;
			}
			else if (myMedicalCaseDraft.Origin == "Pool")
			{
				myDefinitionChangeButton.IsEnabled = false;
				myDefinitionChangeCopyButton.IsEnabled = true;
				myDefinitionRemoveButton.IsEnabled = false;
			}
			else if (myMedicalCaseDraft.Origin == "User")
			{
				myDefinitionChangeButton.IsEnabled = true;
				myDefinitionChangeCopyButton.IsEnabled = true;
				myDefinitionRemoveButton.IsEnabled = true;
			}
			else if(myMedicalCaseDraft.Origin == "File")
			{
				myDefinitionChangeButton.IsEnabled = true;
				myDefinitionChangeCopyButton.IsEnabled = true;
				myDefinitionRemoveButton.IsEnabled = true;
			}
			else if(myMedicalCaseDraft.Origin == "Dublette")
			{
				myDefinitionChangeButton.IsEnabled = true;
				myDefinitionChangeCopyButton.IsEnabled = (myMedicalCaseDraft.Scope == "Emergency");
				myDefinitionRemoveButton.IsEnabled = (myMedicalCaseDraft.Scope == "Emergency");
			}
			else if(myMedicalCaseDraft.Origin == "Editor")
			{
				myDefinitionChangeButton.IsEnabled = false;
				myDefinitionChangeCopyButton.IsEnabled = false;
				myDefinitionRemoveButton.IsEnabled = false;
			}
			else if(myMedicalCaseDraft.Origin == "Error")
			{
				myDefinitionChangeButton.IsEnabled = true;
				myDefinitionChangeCopyButton.IsEnabled = false;
				myDefinitionRemoveButton.IsEnabled = true;
			}
			else
			{
				throw new GarralioToolException(String.Format("Medical Case Draft Origin '{0}' out of range", myMedicalCaseDraft.Origin));
			}
			// Reset is enabled for every known origin.
			myDefinitionResetButton.IsEnabled = true;
			// Called only after a scope button was checked, so the tooltip lookup finds a scope.
			myDefinitionNewButton.ToolTip = GetNewButtonToolTip();
		}

		private void DisableDefinitionEditControlButtons()
		{
			myDefinitionNewButton.IsEnabled = false;
			myDefinitionChangeButton.IsEnabled = false;
			myDefinitionChangeCopyButton.IsEnabled = false;
			myDefinitionRemoveButton.IsEnabled = false;
		}

		private string GetNewButtonToolTip()
		{
			// The tooltip follows the checked scope. With no scope checked it throws.
			if (myDefinitionScopeStudyRadioButton.IsChecked == true) return ("neues Fallbeispiel entwerfen");
			else if (myDefinitionScopeEmergencyRadioButton.IsChecked == true) return ("neue Notfallart entwerfen");
			else throw new ArgumentOutOfRangeException("Get 'New' button tool tip failed, because no study draft scope selected.");
		}

		private EditView GetEditView()
		{
			// The checked scope decides the editor type. With no scope checked this throws.
			if (myDefinitionScopeStudyRadioButton.IsChecked == true) return (new StudyEditView());
			else if (myDefinitionScopeEmergencyRadioButton.IsChecked == true) return (new EmergencyEditView());
			else throw new ArgumentOutOfRangeException("Get Edit View to create a create new Story Book failed, because no study draft scope selected.");
		}

		private EditView GetEditView(string theMedicalCaseDraftTitle)
		{
			// Same choice of type as above, with the editor filled from the records under the
			// given title.
			if (myDefinitionScopeStudyRadioButton.IsChecked == true) return (new StudyEditView(theMedicalCaseDraftTitle));
			else if (myDefinitionScopeEmergencyRadioButton.IsChecked == true) return (new EmergencyEditView(theMedicalCaseDraftTitle));
			else throw new ArgumentOutOfRangeException(String.Format("Get Edit View to edit Story Book '{0}' failed, because no study draft scope selected.", theMedicalCaseDraftTitle));
		}

		private XElement GetMedicalCase()
		{
			// Returns null when no editor is open, and the callers then stop. The cast to the
			// editor type follows the checked scope. Reading the editor parses its text and throws
			// if it is no XML or has the wrong root element.
			if (myDefinitionEditControlAreaGrid.Children.Count == 0) return null;
			else if (myDefinitionScopeStudyRadioButton.IsChecked == true) return ((StudyEditView)myDefinitionEditControlAreaGrid.Children[0]).GetStudy();
			else if (myDefinitionScopeEmergencyRadioButton.IsChecked == true) return ((EmergencyEditView)myDefinitionEditControlAreaGrid.Children[0]).GetEmergency();
			else throw new ArgumentOutOfRangeException("Get Story Book from Edit View failed, because no study draft scope selected.");
		}

		private void myDefinitionCheckButton_Click(object sender, RoutedEventArgs e)
		{
			Mouse.OverrideCursor = Cursors.Wait;
			try
			{
				XElement myMedicalCase = GetMedicalCase();
				// Without an open editor, the check does nothing.
				if (myMedicalCase == null) return;
				XElement myFindings = Check(myMedicalCase);
				// The report is shown even without findings, which then means the case passed.
				ShowStatusReport(myMedicalCase, myFindings);
			}
			finally
			{
				Mouse.OverrideCursor = null;
			}
		}

		private bool CheckStudyFile(string theFilePath)
		{
			// Returns true when the file could be loaded and checked, whatever the findings. Any
			// exception is shown in the browser and gives false.
			Mouse.OverrideCursor = Cursors.Wait;
			try
			{
				XElement myStudy = XElement.Load(theFilePath);
				if (myStudy == null) return (false);
				// The path is added as an attribute to the loaded copy, so the status report can
				// name the file.
				myStudy.Add(new XAttribute("DataFilePath", theFilePath));
				// The check uses the current myEditMode, which may still be set from the
				// definition tab.
				ShowStudyStatusReport(myStudy, CheckStudy(myStudy));
				return (true);
			}
			catch (Exception theException)
			{
				GarralioToolException myException = new GarralioToolException(String.Format("Check medical case file '{0}' failed.", theFilePath), theException);
				myViewValleVanBrowser.Navigate("Exception", myException);
				return (false);
			}
			finally
			{
				Mouse.OverrideCursor = null;
			}
		}

		/// <summary>
		/// The extension is compared in lower case, so "Fallbeispiel--A.XML" passes. "Notfallart--"
		/// names and all other names throw.
		/// </summary>
		private void CheckFileName(FileInfo theFileInfo)
		{
			if (theFileInfo.Extension.ToLower() != ".xml")
				throw new GarralioToolException(String.Format("File extention of file '{0}' is not 'xml'; expected a XML file defining a medical case.", theFileInfo.Name));
			if (theFileInfo.Name.StartsWith("Fallbeispiel--")) return;
			if (theFileInfo.Name.StartsWith("Notfallart--"))
				throw new GarralioToolException(String.Format("File name '{0}' starting with 'Notfallart--' not supported in the current version; expected file name starts with 'Fallbeispiel--' defining a study.", theFileInfo.Name));
			throw new GarralioToolException(String.Format("File name '{0}' not supported; expected file name starts with 'Fallbeispiel--' defining a study.", theFileInfo.Name));
		}

		private XElement Check(XElement theMedicalCase)
		{
			if (myDefinitionScopeStudyRadioButton.IsChecked == true) return CheckStudy(theMedicalCase);
			else if (myDefinitionScopeEmergencyRadioButton.IsChecked == true) return CheckEmergency(theMedicalCase);
			else throw new ArgumentOutOfRangeException(String.Format("Check Medical Case failed, because no draft scope selected."));
		}

		private XElement CheckStudy(XElement theStudy)
		{
			// Inspect and Validate both add to the same Findings element. XContainer.Add ignores
			// null, so the result is null when neither reports anything.
			XElement myErrors = new XElement("Findings");
			myErrors.Add(Study.Inspect(theStudy, myEditMode));
			myErrors.Add(Study.Validate(theStudy));
			return (myErrors.HasElements ? myErrors : null);
		}

		private XElement CheckEmergency(XElement theEmergency)
		{
			// Same scheme for emergency types, with the emergency Inspect and Validate.
			XElement myErrors = new XElement("Findings");
			myErrors.Add(global::TorneNex.SymeLix.Emergency.Inspect(theEmergency, myEditMode));
			myErrors.Add(global::TorneNex.SymeLix.Emergency.Validate(theEmergency));
			return (myErrors.HasElements ? myErrors : null);
		}

		private void ShowStatusReport(XElement theMedicalCase, XElement theFindings)
		{
			// The status report type follows the checked scope.
			myViewValleVanBrowser.Navigate("StatusReport", GetStatusReport(theMedicalCase, theFindings));
		}

		private void ShowStudyStatusReport(XElement theStudy, XElement theFindings)
		{
			myViewValleVanBrowser.Navigate("StatusReport", GetStudyStatusReport(theStudy, theFindings));
		}

		private void ShowEmergencyStatusReport(XElement theEmergency, XElement theFindings)
		{
			myViewValleVanBrowser.Navigate("StatusReport", GetEmergencyStatusReport(theEmergency, theFindings));
		}

		private XElement GetStatusFailReport(XElement theErrors)
		{
			return theErrors;
		}

		/// <summary>
		/// A missing scope throws here too, though the callers have already used the scope in
		/// Check.
		/// </summary>
		private XElement GetStatusReport(XElement theMedicalCase, XElement theFindings)
		{
			if (myDefinitionScopeStudyRadioButton.IsChecked == true) return GetStudyStatusReport(theMedicalCase, theFindings);
			else if (myDefinitionScopeEmergencyRadioButton.IsChecked == true) return GetEmergencyStatusReport(theMedicalCase, theFindings);
			else throw new ArgumentOutOfRangeException(String.Format("Get status report failed, because no scope selected; expected {{'Study - Fallbeispiel', 'Emergency - Notfallart'}}."));
		}

		private XElement GetStudyStatusReport(XElement theMedicalCase, XElement theFindings)
		{
			// A case without a Titel attribute is reported as "undefined".
			string myTitle = GetMedicalCaseTitle(theMedicalCase);
			// DataFilePath is copied only if the case carries it. Files checked by CheckStudyFile
			// do, while editor cases usually do not, because EditView strips it from the editor
			// text.
			return new XElement("StatusReport",
							new XAttribute("DisplayTitle", String.Format("Statusreport: Definition Fallbeispiel '{0}'", myTitle)),
							new XAttribute("MedicalCaseType", "Study"),
							new XAttribute("MedicalCaseTitle", myTitle),
							theMedicalCase.Attribute("DataFilePath") != null ? new XAttribute(theMedicalCase.Attribute("DataFilePath")) : null,
							theFindings);
		}

		private XElement GetEmergencyStatusReport(XElement theMedicalCase, XElement theFindings)
		{
			string myTitle = GetMedicalCaseTitle(theMedicalCase);
			// The emergency report never includes a data file path.
			return new XElement("StatusReport",
							new XAttribute("DisplayTitle", String.Format("Statusreport: Definition Notfallart '{0}'", myTitle)),
							new XAttribute("MedicalCaseType", "Emergency"),
							new XAttribute("MedicalCaseTitle", myTitle),
							theFindings);
		}

		private string GetMedicalCaseTitle(XElement theMedicalCase)
		{
			// Only the Titel attribute counts; a missing one gives "undefined".
			return (theMedicalCase.Attribute("Titel") != null) ? theMedicalCase.Attribute("Titel").Value : "undefined";
		}

		private void myDefinitionSaveButton_Click(object sender, RoutedEventArgs e)
		{
			Mouse.OverrideCursor = Cursors.Wait;
			// Clears the case kept from an earlier save, so only the case of this click can be
			// written.
			myMedicalCase = null;
			try
			{
				XElement myMedicalCase = GetMedicalCase();
				if (myMedicalCase == null) return;
				XElement myFindings = Check(myMedicalCase);
				ShowStatusReport(myMedicalCase, myFindings);
				// Save writes only a case without findings. The report is shown either way.
				if (myFindings == null) SaveDefinitionDataFile(myMedicalCase);
			}
			finally
			{
				Mouse.OverrideCursor = null;
			}
		}

		private void myDefinitionSaveAsButton_Click(object sender, RoutedEventArgs e)
		{
			Mouse.OverrideCursor = Cursors.Wait;
			myMedicalCase = null;
			try
			{
				XElement myMedicalCase = GetMedicalCase();
				if (myMedicalCase == null) return;
				XElement myFindings = Check(myMedicalCase);
				ShowStatusReport(myMedicalCase, myFindings);
				// Save As writes even when there are findings. It only needs a Titel, which names
				// the file.
				if (myMedicalCase.Attribute("Titel") == null) return;
				SaveDefinitionDataWithNewFileName(myMedicalCase);
			}
			finally
			{
				Mouse.OverrideCursor = null;
			}
		}

		private void myDefinitionSaveButtonPopup_MouseLeave(object sender, RoutedEventArgs e)
		{
			// Leaving the popup closes it without saving, and the case in myMedicalCase stays
			// unsaved.
			myDefinitionSaveButtonPopup.IsOpen = false;
		}

		private void myDefinitionSaveButtonPopupResetButton_Click(object sender, RoutedEventArgs e)
		{
			// Cancels the file name choice: the name is cleared and nothing is written.
			myDefinitionSaveButtonPopupTextBox.Text = "";
			myDefinitionSaveButtonPopup.IsOpen = false;
		}

		private void myDefinitionSaveButtonPopupTakeButton_Click(object sender, RoutedEventArgs e)
		{
			// A blank or whitespace-only name is ignored, and the popup stays open.
			if (myDefinitionSaveButtonPopupTextBox.Text.Trim() != "")
			{
				// The trimmed name becomes "Fallbeispiel--user--name.xml" or
				// "Notfallart--user--name.xml" under Data-User\Fallbeispiele. FullName resolves
				// that relative path against the working directory.
				FileInfo myFileInfo = new FileInfo(GetUserMedicalCaseFilePath(GetUserDefinitionFileName(myDefinitionSaveButtonPopupTextBox.Text.Trim())));
				TakeDefinitionMedicalCase(myFileInfo.FullName);
				myDefinitionDataFilePathTextBox.Text = myFileInfo.Name;
				// Storing the full path in the Tag makes IsDataFileDefined true, so the next Save
				// writes here without asking.
				myDefinitionDataFilePathTextBox.Tag = myFileInfo.FullName;
				myDefinitionSaveButtonPopupTextBox.Text = "";
				myDefinitionSaveButtonPopup.IsOpen = false;
			}
		}

		private void SaveDefinitionDataFile(XElement aMedicalCase)
		{
			myMedicalCase = aMedicalCase;
			// Without a stored path, the popup asks for a file name with a suggestion from
			// NameGenerator. The write then happens later, from the popup's take button.
			if (!IsDataFileDefined())
			{
				myDefinitionSaveButtonPopupTextBlock.Text = String.Format("Dateiname für {0} '{1}':", GetMedicalCaseType(), aMedicalCase.Attribute("Titel").Value);
				myDefinitionSaveButtonPopupTextBox.Text = NameGenerator.GetName(aMedicalCase.Attribute("Titel").Value);
				myDefinitionSaveButtonPopup.IsOpen = true;
			}
			else
			{
				TakeDefinitionMedicalCase((string)myDefinitionDataFilePathTextBox.Tag);
			}
		}

		private void SaveDefinitionDataWithNewFileName(XElement aMedicalCase)
		{
			myMedicalCase = aMedicalCase;
			FileInfo myFileInfo = null;
			// The dialog starts at the stored file, or else at a generated file name in the user
			// folder.
			if (IsDataFileDefined())
			{
				myFileInfo = new FileInfo((string)myDefinitionDataFilePathTextBox.Tag);
			}
			else
			{
				myFileInfo = new FileInfo(GetUserMedicalCaseFilePath(GetUserDefinitionFileName(NameGenerator.GetName(aMedicalCase.Attribute("Titel").Value))));
			}
			Microsoft.Win32.SaveFileDialog mySaveFileDialog = new Microsoft.Win32.SaveFileDialog();
			mySaveFileDialog.Filter = "XML Files (*.xml)|*.xml";
			mySaveFileDialog.InitialDirectory = myFileInfo.Directory.FullName;
			mySaveFileDialog.FileName = myFileInfo.Name;
			mySaveFileDialog.RestoreDirectory = true;
			// ShowDialog returns a nullable bool, and the case is written only on OK.
			if ((bool)mySaveFileDialog.ShowDialog())
			{
				TakeDefinitionMedicalCase(mySaveFileDialog.FileName);
			}
		}

		private void TakeDefinitionMedicalCase(string theMedicalCaseFilePath)
		{
			// The file is written first. Reloading the records and rebuilding the list then make
			// the saved case show up.
			Save(myMedicalCase, theMedicalCaseFilePath);
			MedicalRecordProvider.Instance.ReloadData();
			InitializeStoryBooksGrid();
			foreach (XElement aStudy in myStudysListBox.Items)
			{
				// Matches the case's Titel attribute against each item's Title element. If several
				// items match, the last one stays selected.
				if (myMedicalCase.Attribute("Titel").Value == aStudy.Element("Title").Value)
				{
					// The selection is cleared before the match is selected and scrolled into
					// view.
					myStudysListBox.SelectedIndex = -1;
					myStudysListBox.SelectedItem = aStudy;
					myStudysListBox.ScrollIntoView(myStudysListBox.SelectedItem);
				}
			}
		}

		public void Save(XElement theMedicalCase, string theDataFilePath)
		{
			try
			{
				FileInfo myFileInfo = new FileInfo(theDataFilePath);
				// The file gets a UTF-8 XML declaration and two comments holding a single space,
				// placed before the case root. An existing file at the path is overwritten.
				XDocument myMedicalCaseFile = new XDocument(new XDeclaration("1.0", "utf-8", null));
				myMedicalCaseFile.Add(new XComment(" "));
				myMedicalCaseFile.Add(new XComment(" "));
				myMedicalCaseFile.Add(theMedicalCase);
				myMedicalCaseFile.Save(theDataFilePath);
			}
			catch(Exception theException)
			{
				throw new GarralioToolException(String.Format("Save Medical Case File '{0}' failed.", theDataFilePath), theException);
			}
		}

		private string GetUserDefinitionFileName(string theUserDefinitionFileTitle)
		{
			// Non-alphanumeric characters are stripped from the USERNAME environment variable. For
			// example a user "ab-1" and title "Herz" give "Fallbeispiel--ab1--Herz.xml" in study
			// scope.
			if (myDefinitionScopeStudyRadioButton.IsChecked == true) return String.Format("Fallbeispiel--{0}--{1}.xml", new Regex("[^A-Za-z0-9]").Replace(Environment.GetEnvironmentVariable("USERNAME"), ""), theUserDefinitionFileTitle);
			else if (myDefinitionScopeEmergencyRadioButton.IsChecked == true) return String.Format("Notfallart--{0}--{1}.xml", new Regex("[^A-Za-z0-9]").Replace(Environment.GetEnvironmentVariable("USERNAME"), ""), theUserDefinitionFileTitle);
			else throw new ArgumentOutOfRangeException(String.Format("Save Medical Case failed, because no draft scope selected."));
		}

		private string GetUserMedicalCaseFilePath(string theDefinitionFileName)
		{
			string myPrefix = GetUserPrefix();
			// Names that already start with the user prefix are kept as they are, and others get
			// it added. Both scopes use the same Data-User\Fallbeispiele folder.
			if (theDefinitionFileName.StartsWith(myPrefix)) return (String.Format("Data-User\\Fallbeispiele\\{0}", theDefinitionFileName));
			else return (String.Format("Data-User\\Fallbeispiele\\{0}{1}", myPrefix, theDefinitionFileName));
		}

		private string GetUserPrefix()
		{
			// Same prefix as in GetUserDefinitionFileName, so names built there always take the
			// first branch above.
			if (myDefinitionScopeStudyRadioButton.IsChecked == true) return (String.Format("Fallbeispiel--{0}--", new Regex("[^A-Za-z0-9]").Replace(Environment.GetEnvironmentVariable("USERNAME"), "")));
			else if (myDefinitionScopeEmergencyRadioButton.IsChecked == true) return (String.Format("Notfallart--{0}--", new Regex("[^A-Za-z0-9]").Replace(Environment.GetEnvironmentVariable("USERNAME"), "")));
			else throw new ArgumentOutOfRangeException(String.Format("Save Medical Case failed, because no draft scope selected."));
		}

		private string GetMedicalCaseType()
		{
			// This word is used in German dialog texts, not in file names.
			if (myDefinitionScopeStudyRadioButton.IsChecked == true) return "Fallbeispiel";
			else if (myDefinitionScopeEmergencyRadioButton.IsChecked == true) return "Notfallart";
			else throw new ArgumentOutOfRangeException(String.Format("Get Medical Case Type failed, because no draft scope selected."));
		}

		private bool IsDataFileDefined()
		{
			// The path lives in the Tag of the file text box. Reset, ChangeCopy and the scope
			// update set it to null when there is no file.
			if ((string)myDefinitionDataFilePathTextBox.Tag == null) return(false);
			else return(true);
		}

		private void myDefinitionShowButton_Click(object sender, RoutedEventArgs e)
		{
			ShowDocument();
		}

		private void myDefinitionShowFormatSelectionButton_Click(object sender, RoutedEventArgs e)
		{
			// Toggles the popup that chooses between showing the document and showing the data.
			myDefinitionShowFormatSelectionButtonPopup.IsOpen = !myDefinitionShowFormatSelectionButtonPopup.IsOpen;
		}

		private void myDefinitionShowFormatSelectionButtonPopup_MouseLeave(object sender, RoutedEventArgs e)
		{
			myDefinitionShowFormatSelectionButtonPopup.IsOpen = false;
		}

		private void myDefinitionShowDocumentSelectionTextBlock_Click(object sender, RoutedEventArgs e)
		{
			myDefinitionShowFormatSelectionButtonPopup.IsOpen = false;
			ShowDocument();
		}

		private void myDefinitionShowDataSelectionTextBlock_Click(object sender, RoutedEventArgs e)
		{
			myDefinitionShowFormatSelectionButtonPopup.IsOpen = false;
			ShowData();
		}

		private void ShowDocument()
		{
			Mouse.OverrideCursor = Cursors.Wait;
			try
			{
				XElement myMedicalCase = GetMedicalCase();
				if (myMedicalCase == null) return;
				XElement myFindings = Check(myMedicalCase);
				// The document is shown only for a case without findings. Otherwise the status
				// report is shown in its place.
				if (myFindings == null)
				{
					ShowDocument(myMedicalCase);
				}
				else
				{
					ShowStatusReport(myMedicalCase, myFindings);
				}
			}
			finally
			{
				Mouse.OverrideCursor = null;
			}
		}

		private void ShowData()
		{
			Mouse.OverrideCursor = Cursors.Wait;
			try
			{
				XElement myMedicalCase = GetMedicalCase();
				if (myMedicalCase == null) return;
				// Shows the editor's XML as a tree without running any check.
				myViewValleVanBrowser.Navigate("XmlTree", myMedicalCase, null);
			}
			finally
			{
				Mouse.OverrideCursor = null;
			}
		}

		private bool ShowDocument(XElement theMedicalRecord)
		{
			// The checked scope decides which document path is used.
			if (myDefinitionScopeStudyRadioButton.IsChecked == true) return ShowStudy(theMedicalRecord);
			else if (myDefinitionScopeEmergencyRadioButton.IsChecked == true) return ShowEmergency(theMedicalRecord);
			else throw new ArgumentOutOfRangeException(String.Format("ShowDocument Story Book '{0}' failed, because no study draft scope selected.", theMedicalRecord.Attribute("Titel").Value));
		}

		private bool ShowStudy(XElement theStudy)
		{
			// The title's current record and its origin are saved before the provider is changed,
			// so they can be restored.
			bool myIsStudy = MedicalRecordProvider.Instance.IsStudyTitle(theStudy.Attribute("Titel").Value);
			XElement myStudy = myIsStudy ? MedicalRecordProvider.Instance.GetStudy(theStudy.Attribute("Titel").Value) : null;
			string myStudyOrigin = myIsStudy ? MedicalRecordProvider.Instance.GetStudyOrigin(theStudy.Attribute("Titel").Value) : null;
			try
			{
				if (myIsStudy) MedicalRecordProvider.Instance.RemoveStudy(theStudy.Attribute("Titel").Value);
				// The editor's version is put into the records as origin "Editor" so the data page
				// can be built from it.
				MedicalRecordProvider.Instance.AddStudy(theStudy, "Editor");
				myViewValleVanBrowser.Navigate(String.Format("StudyDataPage::{0}", theStudy.Attribute("Titel").Value));
				return (true);
			}
			finally
			{
				// Runs even if navigation throws. It removes the editor version and puts back the
				// earlier record with its origin. For example an existing "X" of origin "User" is
				// swapped out, shown, and re-added as "User", while a new title is added and then
				// removed again.
				MedicalRecordProvider.Instance.RemoveStudy(theStudy.Attribute("Titel").Value);
				if (myIsStudy) MedicalRecordProvider.Instance.AddStudy(myStudy, myStudyOrigin);
			}
		}

		private bool ShowEmergency(XElement theEmergency)
		{
			bool myIsStudy = MedicalRecordProvider.Instance.IsStudyTitle(theEmergency.Attribute("Titel").Value);
			bool myIsEmergency = MedicalRecordProvider.Instance.IsEmergencyTitle(theEmergency.Attribute("Titel").Value);
			XElement myEmergency = myIsEmergency ? MedicalRecordProvider.Instance.GetEmergency(theEmergency.Attribute("Titel").Value) : null;
			string myEmergencyOrigin = myIsEmergency ? MedicalRecordProvider.Instance.GetEmergencyOrigin(theEmergency.Attribute("Titel").Value) : null;
			try
			{
				if (myIsEmergency) MedicalRecordProvider.Instance.RemoveEmergency(theEmergency.Attribute("Titel").Value);
				MedicalRecordProvider.Instance.AddEmergency(theEmergency, "Editor");
				// With no study of this title, a default study built from the emergency type is
				// added so a data page exists to show. An existing study of the same title is left
				// in place.
				if (!myIsStudy) MedicalRecordProvider.Instance.AddStudy(Study.CreateDefaultStudy(theEmergency), "Editor");
				myViewValleVanBrowser.Navigate(String.Format("StudyDataPage::{0}", theEmergency.Attribute("Titel").Value));
				return (true);
			}
			finally
			{
				// Undone in reverse order: the temporary study (only if one was added), then the
				// editor emergency type, then the earlier emergency type with its origin.
				if (!myIsStudy) MedicalRecordProvider.Instance.RemoveStudy(theEmergency.Attribute("Titel").Value);
				MedicalRecordProvider.Instance.RemoveEmergency(theEmergency.Attribute("Titel").Value);
				if (myIsEmergency) MedicalRecordProvider.Instance.AddEmergency(myEmergency, myEmergencyOrigin);
			}
		}

		public TextBlock GetStudysListNavigator()
		{
			// The German umlauts come right after A, O and U, so the navigator shows them in that
			// order.
			string myAlphabet = "AÄBCDEFGHIJKLMNOÖPQRSTUÜVWXYZ";
			char[] myNavigationLetterArray = myAlphabet.ToCharArray();
			TextBlock myStudysListNavigator = new TextBlock();
			myStudysListNavigator.TextWrapping = TextWrapping.Wrap;
			foreach (char myNavigationLetter in myNavigationLetterArray)
			{
				Run myStudysListNavigatorLetter = new Run(myNavigationLetter.ToString());
				myStudysListNavigatorLetter.Foreground = Brushes.Blue;
				// Only letters that some study uses are underlined, show a hand cursor and react
				// to hover and clicks. The others are plain blue text.
				if (IsLetterInUse(myNavigationLetter))
				{
					myStudysListNavigatorLetter.TextDecorations.Add(TextDecorations.Underline);
					myStudysListNavigatorLetter.Cursor = Cursors.Hand;
					myStudysListNavigatorLetter.MouseEnter += StudysListNavigatorLetter_MouseEnter;
					myStudysListNavigatorLetter.MouseLeave += StudysListNavigatorLetter_MouseLeave;
					myStudysListNavigatorLetter.MouseDown += StudysListNavigatorLetter_MouseDown;
				}
				myStudysListNavigator.Inlines.Add(myStudysListNavigatorLetter);
				// A space run follows each letter, and text wrapping lets the row break between
				// letters.
				myStudysListNavigator.Inlines.Add(new Run(" "));
			}
			return myStudysListNavigator;
		}

		/// <summary>
		/// The letter turns red while hovered and back to blue when the mouse leaves.
		/// </summary>
		private void StudysListNavigatorLetter_MouseEnter(object theSender, MouseEventArgs e)
		{
			(theSender as Run).Foreground = Brushes.Red;
		}

		private void StudysListNavigatorLetter_MouseLeave(object theSender, MouseEventArgs e)
		{
			(theSender as Run).Foreground = Brushes.Blue;
		}

		private void StudysListNavigatorLetter_MouseDown(object theSender, MouseButtonEventArgs e)
		{
			System.ComponentModel.ICollectionView myListDefaultView = CollectionViewSource.GetDefaultView(myStudysListBox.ItemsSource);
			// Walks the sorted view and stops at the first study whose NavigatorLetter matches the
			// clicked letter.
			foreach (XElement myStudy in myListDefaultView)
			{
				if (myStudy.Element("NavigatorLetter").Value == (theSender as Run).Text)
				{

					// Scrolling to the last item first, then back to the study with a layout pass
					// between, makes the study come into view from below, so it ends up at the top
					// of the visible list.
					myListDefaultView.MoveCurrentToLast();
					myStudysListBox.ScrollIntoView(myListDefaultView.CurrentItem);
					myStudysListBox.UpdateLayout();
					myStudysListBox.ScrollIntoView(myStudy);
					myStudysListBox.UpdateLayout();
					break;
				}
			}
		}

		private bool IsLetterInUse(char theLetter)
		{
			// True when at least one list item's NavigatorLetter equals the letter. The items are
			// read from the list's ItemsSource.
			return (
				from aStudy in myStudysListBox.ItemsSource as List<XElement>
				where aStudy.Element("NavigatorLetter").Value == theLetter.ToString()
				select aStudy).Count<XElement>() > 0 ? true : false;
		}
	}
}
