/*
 * Checks the editor rules for studies and emergencies. Inspect compares a title with the loaded
 * titles according to the edit mode. Validate lists missing or unknown parts as findings with
 * fixed wording. A default study made from a new emergency renders a data page. The last test
 * builds the full-text search data from all loaded studies, queries it, and shows that queries
 * read the saved file.
 */
using System.IO;
using System.Linq;
using System.Xml.Linq;
using Xunit;

namespace TorneNex.SymeLix.Tests
{
    public class StudyStudioTests : ApplicationRoot
    {
        public StudyStudioTests()
        {
            MedicalRecordProvider.Instance.ReloadData();
        }

        /// <summary>
        /// Loads a fresh element from the shipped User study file on each call, so a test can
        /// change it freely.
        /// </summary>
        private static XElement UserStudy()
        {
            return XElement.Load(RootPath("Data-User", "Fallbeispiele", "Fallbeispiel--Schnittwunde-Kueche.xml"));
        }

        [Fact]
        public void StudyInspectionDependsOnTheEditMode()
        {
            XElement aStudy = UserStudy();

            // For a title that is already loaded, "Change" and a null mode report nothing. "New"
            // and "ChangeCopy" each report one finding, because the title exists.
            Assert.Empty(Study.Inspect(aStudy, "Change"));
            Assert.Empty(Study.Inspect(aStudy, null));
            Assert.Equal("Ein Fallbeispiel mit dem Titel 'Schnittwunde in der Küche' gibt es schon.", Study.Inspect(aStudy, "New").Single().Value);
            Assert.Single(Study.Inspect(aStudy, "ChangeCopy"));

            // With a title no loaded study has, "New" has nothing to report.
            aStudy.SetAttributeValue("Titel", "Schnittwunde beim Basteln");
            Assert.Empty(Study.Inspect(aStudy, "New"));
        }

        [Fact]
        public void StudyValidationFindsMissingAndUnknownParts()
        {
            XElement aStudy = UserStudy();
            Assert.Empty(Study.Validate(aStudy));
            Assert.Empty(Study.Validate(XElement.Load(RootPath("Data-Pool", "Fallbeispiele", "Fallbeispiel--Bienenstich.xml"))));

            // A title of one space counts as a missing attribute.
            aStudy.SetAttributeValue("Titel", " ");
            aStudy.Element("Beschreibung").Remove();
            aStudy.SetAttributeValue("Notfallart", "Sonnenstich");
            aStudy.Element("Notfallorte").Add(new XElement("Notfallort", new XAttribute("Titel", "Baustelle")));
            // Findings come in this order: title, description, emergency, then each unknown
            // location.
            Assert.Equal(new[] { "Das Attribut 'Titel' fehlt.", "Das Element 'Beschreibung' fehlt.",
                                 "Die Notfallart 'Sonnenstich' ist nicht in den Daten.", "Der Notfallort 'Baustelle' ist nicht in den Daten." },
                         Study.Validate(aStudy).Select(aFinding => aFinding.Value));

            aStudy.Attribute("Notfallart").Remove();
            // With neither a Notfallart attribute nor a Notfallart element, Validate reports the
            // emergency itself as absent.
            Assert.Contains("Die Notfallart fehlt: weder ein Attribut 'Notfallart' noch ein Element 'Notfallart'.", Study.Validate(aStudy).Select(aFinding => aFinding.Value));
            aStudy.Add(new XElement("Notfallart", new XAttribute("Titel", "Sonnenstich")));
            // An embedded Notfallart element is validated too, and its findings carry the prefix
            // "Notfallart: ".
            Assert.Contains("Notfallart: Das Element 'Beschreibung' fehlt.", Study.Validate(aStudy).Select(aFinding => aFinding.Value));
        }

        [Fact]
        public void EmergencyChecksAndItsDefaultStudyDataPage()
        {
            // Copies the stored emergency so the edits below leave the provider's element
            // unchanged.
            XElement anEmergency = new XElement(MedicalRecordProvider.Instance.GetEmergency("Kopfverletzung"));
            Assert.Empty(Emergency.Validate(anEmergency));
            Assert.Empty(Emergency.Inspect(anEmergency, "Change"));
            Assert.Single(Emergency.Inspect(anEmergency, "New"));

            anEmergency.SetAttributeValue("Titel", "Sonnenstich");
            // After renaming to a title that is not loaded, "ChangeCopy" finds no clash.
            Assert.Empty(Emergency.Inspect(anEmergency, "ChangeCopy"));
            // An empty Beschreibung counts as missing, the same as an absent element.
            anEmergency.Element("Beschreibung").Value = "";
            Assert.Equal("Das Element 'Beschreibung' fehlt.", Emergency.Validate(anEmergency).Single().Value);

            anEmergency.Element("Beschreibung").Value = "Überhitzung des Kopfes durch Sonne.";
            MedicalRecordProvider.Instance.AddEmergency(anEmergency, "Editor");
            // CreateDefaultStudy gives a study titled like the emergency, so its data page opens
            // under "Sonnenstich" and shows the emergency's title and description.
            MedicalRecordProvider.Instance.AddStudy(Study.CreateDefaultStudy(anEmergency), "Editor");
            string aDataPage = Text(MedicalStudyRecordXamlEngine.GetStudyDataPageXamlXElement("Sonnenstich"));
            Assert.Contains("Datenblatt: Sonnenstich", aDataPage);
            Assert.Contains("Notfallart: Sonnenstich|Überhitzung des Kopfes durch Sonne.", aDataPage);
        }

        [Fact]
        public void SearchFindsStudiesByTheirText()
        {
            StudyQueryCreator aCreator = new StudyQueryCreator();
            foreach (XAttribute aTitle in MedicalRecordProvider.Instance.StudyTitles)
                aCreator.AddStudy(aTitle.Value);
            // The queries below read the saved data file, so saving must come first.
            aCreator.SaveQueryData();

            // The lowercase "kopf" finds only the study whose emergency is Kopfverletzung. Without
            // detail, the result has links but no list items.
            XElement aResult = XElement.Parse(StudyQueryXamlEngine.GetQueryXamlDocument("kopf", false));
            Assert.Equal(new[] { "StudyDataPage::Sturz von der Leiter" }, aResult.Descendants(Xaml + "Hyperlink").Select(aLink => (string)aLink.Attribute("NavigateUri")));
            Assert.Empty(aResult.Descendants(Xaml + "ListItem"));

            // "&" requires both terms and "|" allows either one. The titles are sorted here
            // because their order is not part of the check.
            XElement aDetailed = XElement.Parse(StudyQueryXamlEngine.GetQueryXamlDocument("Puls & Garten|Wohnung", true));
            Assert.Equal(new[] { "Schnittwunde in der Küche", "Sturz von der Leiter" }, aDetailed.Descendants(Xaml + "Hyperlink").Select(aLink => aLink.Value).OrderBy(aTitle => aTitle));
            Assert.Contains("Wert: Puls, 110/min", aDetailed.Descendants(Xaml + "ListItem").Select(anItem => anItem.Value));
            Assert.Contains("Notfallort: Wohnung", aDetailed.Descendants(Xaml + "ListItem").Select(anItem => anItem.Value));

            // A term with no hits still gives a document, reporting a count of 0.
            Assert.Contains("Suche: Sonnenstich (0 Fallbeispiele)", Text(XElement.Parse(StudyQueryXamlEngine.GetQueryXamlDocument("Sonnenstich", true))));
            // Once the saved data file is gone, any query throws GarralioToolException.
            File.Delete(RootPath("Data", "StudyQueryData.xml"));
            Assert.Throws<GarralioToolException>(() => StudyQueryXamlEngine.GetQueryXamlDocument("kopf", false));
        }
    }
}
