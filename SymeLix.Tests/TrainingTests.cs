/*
 * Builds a training in code, saves it, reads it back and checks whether it can be applied. It also
 * renders a training's scenes and documents, and lists user, pool, broken and archived training
 * files. Scenes refer to studies by their StoryBook title, so the constructor reloads
 * MedicalRecordProvider as well as TrainingsProvider. A scene whose title is not loaded makes its
 * training not applicable. The archive test copies a pool set into Data-Archive, reloads archive
 * data, and deletes that folder again in a finally block.
 */
using System.IO;
using System.Linq;
using System.Xml.Linq;
using Xunit;

namespace TorneNex.SymeLix.Tests
{
    public class TrainingTests : ApplicationRoot
    {
        public TrainingTests()
        {
            MedicalRecordProvider.Instance.ReloadData();
            TrainingsProvider.Instance.ReloadData();
        }

        /// <summary>
        /// Reads the shipped user training afresh on each call, so changes stay within one test.
        /// </summary>
        private static Training UserTraining()
        {
            return new Training(RootPath("Data-User", "Trainings", "Fallsammlung--trainer--Grundkurs.xml"));
        }

        [Fact]
        public void EditsSavesAndReadsBackATraining()
        {
            Training aTraining = new Training();
            aTraining.Title = "Neu";
            aTraining.Creator = "tester";
            // A scene is built from a study title, a location, a laterality and stress factors,
            // and stores the study title as its StoryBook.
            aTraining.AddSequence(Training.CreateScene("Sturz von der Leiter", "Garten", "links", new[] { "Lärm" }));
            aTraining.AddSequence(Training.CreateScene("Unterzuckerung beim Sport", "Sporthalle", "rechts", new[] { "keine" }));
            aTraining.AddSequence(Training.CreateScene("Schnittwunde in der Küche", "allgemein", "rechts", new[] { "keine" }));
            // Sequence edits use zero-based indices. After the three adds the order is Sturz,
            // Unterzuckerung, Schnittwunde, and ReplaceSequence(1) gives Sturz, Bienenstich,
            // Schnittwunde. ToggleSequences(0, 2) swaps the ends to Schnittwunde, Bienenstich,
            // Sturz. RemoveSequence(1) then leaves Schnittwunde, Sturz, as asserted after reading
            // back.
            aTraining.ReplaceSequence(1, Training.CreateScene("Bienenstich beim Picknick", "Garten", "links", new[] { "Dunkelheit" }));
            aTraining.ToggleSequences(0, 2);
            aTraining.RemoveSequence(1);

            // The random folder does not exist yet, so the test expects SaveDocument to create it.
            string aFilePath = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName(), "Fallsammlung--tester--Neu.xml");
            // The document is created first, then filled by WriteDocument, then saved.
            XDocument aDocument = aTraining.CreateDocument();
            aTraining.WriteDocument(aDocument);
            aTraining.SaveDocument(aDocument, aFilePath);

            Training aLoaded = new Training(aFilePath);
            // A training read from a file reports that file as its DataFilePath.
            Assert.Equal(aFilePath, aLoaded.DataFilePath);
            Assert.Equal("Neu", aLoaded.Title);
            Assert.Equal("tester", aLoaded.Creator);
            Assert.Equal(new[] { "Schnittwunde in der Küche", "Sturz von der Leiter" }, aLoaded.Sequences.Select(aScene => aScene.Element("StoryBook").Value));
            // GetSequence(1) is the Sturz scene, and its first stress factor is "Lärm".
            Assert.Equal("Lärm", aLoaded.GetSequence(1).Element("StressFactors").Element("StressFactor").Value);
            Assert.True(aLoaded.IsApplicable());
            // Constructing a training from a path with no file behind it throws.
            Assert.Throws<GarralioToolException>(() => new Training(RootPath("Data", "Missing.xml")));
        }

        [Fact]
        public void TrainingWithUnknownStoryBookIsNotApplicable()
        {
            Training aTraining = UserTraining();
            Assert.True(aTraining.IsApplicable());
            // A scene whose StoryBook names no loaded study makes the whole training not
            // applicable.
            aTraining.AddSequence(Training.CreateScene("Unbekannt", "allgemein", "links", new[] { "keine" }));
            Assert.False(aTraining.IsApplicable());
            // The sequence list marks that scene with Type "Error", while the valid first scene
            // keeps "Scene".
            Assert.Equal("Error", new TrainingSequenceListProvider(aTraining).TitleItems.Last().Attribute("Type").Value);
            Assert.Equal("Scene", new TrainingSequenceListProvider(aTraining).TitleItems.First().Attribute("Type").Value);
            // A training with no sequences is not applicable either.
            Assert.False(new Training().IsApplicable());
        }

        [Fact]
        public void SceneSummaryIsXaml()
        {
            // The index passed in is zero-based while the description numbers scenes from one, so
            // index 0 gives "1. Sturz von der Leiter".
            XElement aSummary = XElement.Parse(DocumentTransformer.GetSequenceDescriptionXamlStringWriter(UserTraining().CreateSceneSequenceDescription(0)).ToString());
            Assert.Equal(Xaml + "FlowDocument", aSummary.Name);
            string aText = Text(aSummary);
            Assert.Contains("1. Sturz von der Leiter", aText);
            Assert.Contains("Notfallort: Garten", aText);
            Assert.Contains("Belastungsfaktoren: Schaulustige", aText);
            Assert.Contains("Notfallart: Kopfverletzung", aText);
        }

        [Fact]
        public void TrainingDocumentsGetRemarksOnlyWithInformationFile()
        {
            Training aTraining = UserTraining();
            Training aPoolTraining = new Training(RootPath("Data-Pool", "Trainings", "Fallsammlung--Sport.xml"));

            // Scripts are rendered for one qualification, and the user training yields three
            // Sections.
            XElement aScripts = MedicalTrainingRecordXamlEngine.GetTrainingScriptsXamlXElement(aTraining, "Sanitätshelfer");
            Assert.Equal(3, aScripts.Elements(Xaml + "Section").Count());
            Assert.Contains("Drehbuch: Schnittwunde in der Küche", Text(aScripts));
            Assert.Contains("Die Mimen treffen sich 30 Minuten vor Beginn zum Schminken.", Text(aScripts));

            // The pool training's data pages show no "Anmerkungen" section, while the user
            // training's data pages do.
            XElement aDataPages = MedicalTrainingRecordXamlEngine.GetTrainingDataPagesXamlXElement(aPoolTraining);
            Assert.Contains("Datenblatt: Unterzuckerung beim Sport", Text(aDataPages));
            Assert.DoesNotContain("Anmerkungen", Text(aDataPages));
            Assert.Contains("Anmerkungen", Text(MedicalTrainingRecordXamlEngine.GetTrainingDataPagesXamlXElement(aTraining)));

            XElement aCallSheets = MedicalTrainingRecordXamlEngine.GetTrainingCallSheetsXamlXElement(aTraining, "Sanitätshelfer");
            Assert.Contains("Einsatzmeldung: Sturz von der Leiter", Text(aCallSheets));
            // Call sheets and processings show no "Anmerkungen" even for the user training.
            Assert.DoesNotContain("Anmerkungen", Text(aCallSheets));

            XElement aProcessings = MedicalTrainingRecordXamlEngine.GetTrainingProcessingsXamlXElement(aTraining, "Sanitätshelfer");
            Assert.Contains("Puls und Blutdruck messen", Text(aProcessings));
            Assert.DoesNotContain("Anmerkungen", Text(aProcessings));
        }

        [Fact]
        public void ProvidersListTrainingsAndArchiveSets()
        {
            XElement aUserItem = TrainingsListProvider.UserTitleItems.Single();
            Assert.Equal("Grundkurs Erste Hilfe", aUserItem.Element("DisplayTitle").Value);
            // For the user training, InformationFileStatusFlag is "True" and InformationFilePath
            // points to its .xhtml file in the same Trainings folder. The pool training "Notfälle
            // im Sport" has the flag "False".
            Assert.Equal("True", aUserItem.Element("InformationFileStatusFlag").Value);
            Assert.Equal(RootPath("Data-User", "Trainings", "Information--Grundkurs.xhtml"), aUserItem.Element("InformationFilePath").Value);
            Assert.Contains(TrainingsListProvider.TitleItems, anItem => anItem.Element("Title").Value == "Notfälle im Sport" && anItem.Element("InformationFileStatusFlag").Value == "False");

            string aBrokenFilePath = Path.Combine(Path.GetTempPath(), "Fallsammlung--Kaputt.xml");
            // Writes XML that cannot be parsed to a temp file and loads that one file directly.
            // The file is then listed as an item with an Error element.
            File.WriteAllText(aBrokenFilePath, "<Fallsammlung");
            TrainingsProvider.Instance.LoadTrainingFileData(aBrokenFilePath);
            Assert.NotNull(TrainingsListProvider.TitleItems.Single(anItem => anItem.Element("DataFileName").Value == "Fallsammlung--Kaputt.xml").Element("Error"));
            // No reload follows the deletion, and the test expects the item to vanish once its
            // file is gone.
            File.Delete(aBrokenFilePath);
            Assert.DoesNotContain(TrainingsListProvider.TitleItems, anItem => anItem.Element("DataFileName").Value == "Fallsammlung--Kaputt.xml");

            string aUsedDirectoryPath = RootPath("Data-Archive", "Trainings", "Erste-Hilfe-Grundkurs");
            TrainingsArchiveListProvider anArchive = new TrainingsArchiveListProvider();
            // PoolItems lists archive sets not yet copied into Data-Archive, each with its files
            // in order.
            XElement aPoolSet = anArchive.PoolItems.Single();
            Assert.Equal("Erste-Hilfe-Grundkurs", aPoolSet.Attribute("Name").Value);
            Assert.Equal(new[] { "Fallbeispiel--Nasenbluten.xml", "Fallsammlung--Buero.xml" }, aPoolSet.Elements("File").Select(aFile => aFile.Attribute("Name").Value));
            Assert.Empty(anArchive.UsedItems);
            try
            {
                // Copies every file of the set from the Archive folder into Data-Archive, then
                // reloads archive data. The same provider instance then lists the set under
                // UsedItems instead of PoolItems, so its lists are read anew on each access.
                Directory.CreateDirectory(aUsedDirectoryPath);
                foreach (XElement aFile in aPoolSet.Elements("File"))
                    File.Copy(RootPath("Archive", "Trainings", "Erste-Hilfe-Grundkurs", aFile.Attribute("Name").Value), Path.Combine(aUsedDirectoryPath, aFile.Attribute("Name").Value));
                TrainingsProvider.Instance.ReloadArchiveData();

                Assert.Empty(anArchive.PoolItems);
                Assert.Equal("Erste-Hilfe-Grundkurs", anArchive.UsedItems.Single().Attribute("Name").Value);
                Training anArchiveTraining = new Training(TrainingsListProvider.TitleItems.Single(anItem => anItem.Element("Title").Value == "Notfälle im Büro").Element("DataFilePath").Value);
                Assert.Equal("Scene", new TrainingSequenceListProvider(anArchiveTraining).TitleItems.Single().Attribute("Type").Value);
                Assert.Contains("Drehbuch: Nasenbluten im Büro", Text(MedicalTrainingRecordXamlEngine.GetTrainingScriptsXamlXElement(anArchiveTraining, "Sanitätshelfer")));
                // Studies read from the copied set get the origin "Archive".
                Assert.Equal("Archive", MedicalRecordProvider.Instance.GetStudyOrigin("Nasenbluten im Büro"));
            }
            finally
            {
                // Deletes the whole Data-Archive folder recursively, so that folder must hold
                // nothing but what this test created.
                Directory.Delete(RootPath("Data-Archive"), true);
            }
        }
    }
}
