/*
 * Tests exercises (Fallsammlung files): the location scene's trip through create, write, save and
 * reload, actors that carry a patient location, the training documents built from an exercise, and
 * the providers that list exercises. The constructor reloads both the record provider and the
 * exercise provider, so every test starts from the data files. UserExercise loads the sample
 * exercise from the Data-User folder.
 */
using System.IO;
using System.Linq;
using System.Xml.Linq;
using Xunit;

namespace TorneNex.SymeLix.Tests
{
    public class ExerciseTests : ApplicationRoot
    {
        public ExerciseTests()
        {
            MedicalRecordProvider.Instance.ReloadData();
            ExercisesProvider.Instance.ReloadData();
        }

        private static Exercise UserExercise()
        {
            return new Exercise(RootPath("Data-User", "Übungen", "Fallsammlung--trainer--Stadtlauf.xml"));
        }

        [Fact]
        public void LocationSceneIsSavedAndReadBack()
        {
            // A new exercise has no location scene. Attributes set after a scene element is
            // assigned go onto that element.
            Exercise anExercise = new Exercise();
            anExercise.Title = "Einsatzort";
            Assert.Null(anExercise.LocationScene);
            anExercise.LocationScene = new XElement("LocationScene", new XElement("Message", "Parkplatz"));
            anExercise.SetLocationSceneAttribute("Id", "E7");
            anExercise.SetLocationSceneAttribute("DisplayTitle", "Parkplatz");

            // The random subfolder does not exist yet, so SaveDocument has to create it for the
            // reload to work.
            string aFilePath = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName(), "Fallsammlung--tester--Einsatzort.xml");
            // The document is created first, then filled from the exercise, and only then saved.
            XDocument aDocument = anExercise.CreateDocument();
            anExercise.WriteDocument(aDocument);
            anExercise.SaveDocument(aDocument, aFilePath);

            // A new Exercise read from the saved file gives back both attributes and the message.
            XElement aLocationScene = new Exercise(aFilePath).LocationScene;
            Assert.Equal("E7", aLocationScene.Attribute("Id").Value);
            Assert.Equal("Parkplatz", aLocationScene.Attribute("DisplayTitle").Value);
            Assert.Equal("Parkplatz", aLocationScene.Element("Message").Value);

            // Once the scene is cleared, setting an attribute does not create a new one.
            anExercise.LocationScene = null;
            anExercise.SetLocationSceneAttribute("Id", "");
            Assert.Null(anExercise.LocationScene);
        }

        [Fact]
        public void ActorCarriesItsPatientLocation()
        {
            // A patient location with a title addition and two messages.
            XElement aLocationPatient = new XElement("LocationPatient", new XAttribute("DisplayTitleAdding", "Bank"),
                                                     new XElement("Message", "Sitzt auf der Bank."), new XElement("Message", "Hält sich den Arm."));
            Exercise anExercise = new Exercise();
            anExercise.AddSequence(Exercise.CreateActor("Schnittwunde in der Küche", aLocationPatient, "links", new[] { "keine" }));

            // CreateActor gets no location title, and the description of sequence 0 reports
            // "allgemein".
            XElement aDescription = anExercise.CreateActorSequenceDescription(0);
            Assert.Equal("Schnittwunde in der Küche", Screenplay.GetStudyTitle(aDescription));
            Assert.Equal("allgemein", Screenplay.GetLocationTitle(aDescription));
            Assert.Equal("links", Screenplay.GetLateralityTitle(aDescription));
            // The messages are joined with the platform's newline.
            Assert.Equal("Sitzt auf der Bank.\nHält sich den Arm.".Replace("\n", System.Environment.NewLine), anExercise.CreateActorLocationPatient(0));

            string aSummary = DocumentTransformer.GetSequenceDescriptionXamlStringWriter(Exercise.CreateActorSequenceDescription(anExercise.GetSequence(0), -1)).ToString();
            // In the summary XAML, "Patientenort " and the DisplayTitleAdding are bold, and the
            // messages follow on one line separated by " / ".
            Assert.Contains("Patientenort Bank: </Bold>Sitzt auf der Bank. / Hält sich den Arm.", aSummary);
        }

        [Fact]
        public void ExerciseDocumentsShowLocationSceneAndPatientLocations()
        {
            Exercise anExercise = UserExercise();

            // The scripts for the given role show the exercise's location scene, each patient
            // location and the general location.
            XElement aScripts = MedicalTrainingRecordXamlEngine.GetTrainingScriptsXamlXElement(anExercise, "Ersthelfer");
            Assert.Contains("Einsatzort Zielbereich: Zielbereich des Stadtlaufs am Marktplatz. / Viele Zuschauer, laute Musik.", Text(aScripts));
            Assert.Contains("Patientenort Getränkestand: Sitzt auf einer Bank neben dem Getränkestand.", Text(aScripts));
            Assert.Contains("Notfallort: allgemein", Text(aScripts));

            Assert.Contains("Datenblatt: Sturz von der Leiter", Text(MedicalTrainingRecordXamlEngine.GetTrainingDataPagesXamlXElement(anExercise)));
            Assert.Contains("Patientenort Getränkestand", Text(MedicalTrainingRecordXamlEngine.GetTrainingCallSheetsXamlXElement(anExercise, "Ersthelfer")));
            // For the sample exercise, the processing document holds two Sections.
            Assert.Equal(2, MedicalTrainingRecordXamlEngine.GetTrainingProcessingsXamlXElement(anExercise, "Ersthelfer").Elements(Xaml + "Section").Count());
        }

        [Fact]
        public void ProvidersListExercises()
        {
            // The user folder holds a single exercise, whose scene has Id E1. Among all title
            // items, "Notfälle im Garten" has no scene, and the archive pool holds a single entry.
            Assert.Equal("E1", ExercisesListProvider.UserTitleItems.Single().Element("LocationScene").Attribute("Id").Value);
            Assert.Contains(ExercisesListProvider.TitleItems, anItem => anItem.Element("Title").Value == "Notfälle im Garten" && anItem.Element("LocationScene") == null);
            Assert.Equal("Sanitaetsdienst-Stadtlauf", new ExercisesArchiveListProvider().PoolItems.Single().Attribute("Name").Value);

            // The "XmlData" kind applies the given XSLT file to the given element.
            XElement aSummary = new DocumentServer().GetDocumentXaml("XmlData", XElement.Load(RootPath("Archive", "Übungen", "Sanitaetsdienst-Stadtlauf", "Fallsammlung--Stadtfest.xml")),
                                                                     new FileInfo(RootPath("Data", "Xslt", "ExerciseSummary-Xaml.xslt"))).Xaml;
            Assert.Contains("Festplatz mit Bühne und Imbissständen.", Text(aSummary));
        }
    }
}
