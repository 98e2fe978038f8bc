/*
 * Renders the XAML documents of single studies and of study collections from the shipped records
 * and checks their text and structure. MedicalRecordFactory builds the script data with a fixed
 * qualification, laterality and stress factors. The engines turn either one study element or a
 * StudyScripts element holding several into a FlowDocument. The constructor reloads the shared
 * MedicalRecordProvider so that edits made by other tests do not leak in.
 */
using System.IO;
using System.Linq;
using System.Xml.Linq;
using Xunit;

namespace TorneNex.SymeLix.Tests
{
    public class StudyDocumentsTests : ApplicationRoot
    {
        public StudyDocumentsTests()
        {
            MedicalRecordProvider.Instance.ReloadData();
        }

        /// <summary>
        /// The location defaults to "Garten". Qualification "Sanitätshelfer", laterality "links"
        /// and the stress factors "Lärm" and "Dunkelheit" are the same for every call.
        /// </summary>
        private static XElement GetScriptData(string theStudyTitle, string theLocationTitle = "Garten")
        {
            return new MedicalRecordFactory().GetStudyScriptData(theStudyTitle, theLocationTitle, "Sanitätshelfer", "links", new[] { "Lärm", "Dunkelheit" });
        }

        [Fact]
        public void ScriptShowsTheChosenParametersAndMeasures()
        {
            // The script shows the chosen parameters and only the measures that apply: "Pupillen
            // kontrollieren" appears and "Halswirbelsäule immobilisieren" does not.
            XElement aScript = MedicalStudyRecordXamlEngine.GetStudyScriptXamlXElement("Sturz von der Leiter", "Garten", "Sanitätshelfer", "links", new[] { "Lärm" });

            Assert.Equal(Xaml + "FlowDocument", aScript.Name);
            string aText = Text(aScript);
            Assert.Contains("Notfallort: Garten", aText);
            Assert.Contains("Hausgarten mit Rasen", aText);
            Assert.Contains("Lateralität: links", aText);
            Assert.Contains("Lärm", aText);
            Assert.Contains("Pupillen kontrollieren", aText);
            Assert.DoesNotContain("Halswirbelsäule immobilisieren", aText);
            Assert.Contains("Notfallart: Kopfverletzung", aText);

            // The location "allgemein" puts no Notfallort element into the script data.
            Assert.Empty(GetScriptData("Sturz von der Leiter", "allgemein").Elements("Notfallort"));
        }

        [Fact]
        public void DataPageShowsTheValues()
        {
            XElement aDataPage = MedicalStudyRecordXamlEngine.GetStudyDataPageXamlXElement("Unterzuckerung beim Sport");

            string aText = Text(aDataPage);
            Assert.Contains("Datenblatt: Unterzuckerung beim Sport", aText);
            Assert.Contains("Blutzucker: 45 mg/dl", aText);
            Assert.Contains("Zittern", aText);
        }

        [Fact]
        public void CallSheetAndProcessingRenderOneStudyOrACollection()
        {
            // Wrapping several script data elements in one StudyScripts element makes the engines
            // render a collection, one Section per study.
            XElement aCollection = new XElement("StudyScripts", GetScriptData("Sturz von der Leiter"), GetScriptData("Bienenstich beim Picknick"));

            XElement aCallSheet = MedicalRecordXamlEngine.GetCallSheetXamlXElement(GetScriptData("Sturz von der Leiter"));
            Assert.Contains("Meldung: Person nach Sturz von einer Leiter mit Kopfverletzung.", Text(aCallSheet));

            XElement aCallSheets = MedicalRecordXamlEngine.GetCallSheetXamlXElement(aCollection);
            // Every Section after the first starts a new page: the first has BreakPageBefore
            // "false" and the second "true".
            Assert.Equal(new[] { "false", "true" }, aCallSheets.Elements(Xaml + "Section").Select(aSection => aSection.Attribute("BreakPageBefore").Value));
            Assert.Contains("Person nach Bienenstich am Hals mit Atemnot.", Text(aCallSheets));

            XElement aProcessings = MedicalRecordXamlEngine.GetProcessingXamlXElement(aCollection);
            Assert.Equal(2, aProcessings.Elements(Xaml + "Section").Count());
            Assert.Contains("Notfallart: Allergische Reaktion", Text(aProcessings));
            // With the location "Wohnung", the processing of this study lists "Druckverband".
            Assert.Contains("Druckverband", Text(MedicalRecordXamlEngine.GetProcessingXamlXElement(GetScriptData("Schnittwunde in der Küche", "Wohnung"))));
        }

        [Fact]
        public void PresentationPageLinksToTheOtherPages()
        {
            // The second argument, "Meldung", selects the page to show. The page also carries
            // links to the four other pages.
            XElement aPage = MedicalRecordXamlEngine.GetPresentationXamlXElement(GetScriptData("Sturz von der Leiter"), "Meldung");

            Assert.Contains("Meldung: Sturz von der Leiter", Text(aPage));
            Assert.Contains("Person nach Sturz von einer Leiter mit Kopfverletzung.", Text(aPage));
            Assert.Equal(new[] { "Deckblatt", "Notfallart", "Datenblatt", "Maßnahmen" },
                         aPage.Descendants(Xaml + "Hyperlink").Select(aLink => aLink.Value));
            // Link targets join the study title and the page name as
            // /Presentation/StudyPresentation::{title}##{page}.
            Assert.Equal("/Presentation/StudyPresentation::Sturz von der Leiter##Deckblatt",
                         aPage.Descendants(Xaml + "Hyperlink").First().Attribute("NavigateUri").Value);
        }

        [Fact]
        public void StudySummaryShowsAStudyFile()
        {
            // Transforms a raw study file with the StudySummary XSLT through DocumentServer and
            // takes the XAML of the result.
            XElement aSummary = new DocumentServer().GetDocumentXaml("XmlData", XElement.Load(RootPath("Data-Pool", "Fallbeispiele", "Fallbeispiel--Bienenstich.xml")),
                                                                     new FileInfo(RootPath("Data", "Xslt", "StudySummary-Xaml.xslt"))).Xaml;

            string aText = Text(aSummary);
            Assert.Contains("Fallbeispiel: Bienenstich beim Picknick", aText);
            Assert.Contains("Notfallart: Allergische Reaktion", aText);
            Assert.Contains("Garten", aText);
        }
    }
}
