/*
 * Tests the browser side of the program: the navigation history, the dyer that turns XML text into
 * coloured XAML lines, the document server that maps an identifier such as "Kind::Title" to a
 * FlowDocument and its title, and the find-pattern highlighter. The base class's constructor sets
 * the working directory to the output folder, so relative paths such as Data\Documents resolve
 * there. Most assertions compare paragraph text through Text, which joins the paragraphs with "|".
 * Parallel runs are switched off for the assembly, so tests that use the shared record provider
 * never overlap.
 */
using System;
using System.Linq;
using System.Xml.Linq;
using Garralio.Xml;
using Xunit;

namespace TorneNex.SymeLix.Tests
{
    public class BrowserTests : ApplicationRoot
    {
        /// <summary>
        /// xUnit builds a new class instance for every test, so each test gets its own server.
        /// </summary>
        private readonly DocumentServer myDocumentServer = new DocumentServer();

        public BrowserTests()
        {
            // The record provider is a shared singleton; reloading it for each test keeps state
            // from one test from carrying into the next.
            MedicalRecordProvider.Instance.ReloadData();
        }

        [Fact]
        public void HistoryStepsWithinTheJournalAndClears()
        {
            // The three entries get document list indexes 0, 1 and 2, and the last one added
            // becomes Current.
            DocumentHistory aHistory = new DocumentHistory();
            DocumentHistoryEntry aFirst = aHistory.Add("Start", 0);
            aHistory.Add("Datenblatt: A", 1);
            DocumentHistoryEntry aLast = aHistory.Add("Start", 2);

            // Current is the newest entry, so there is no next entry. Stepping back twice returns
            // index 1 and then the first entry. A third step returns null and leaves Current on
            // the first entry.
            Assert.Null(aHistory.GetNext());
            Assert.Equal(1, aHistory.GetPrevious().DocumentListIndex);
            Assert.Same(aFirst, aHistory.GetPrevious());
            Assert.Null(aHistory.GetPrevious());
            Assert.Same(aFirst, aHistory.Current);

            // Get finds an entry by its HistoryId even when it is not Current. The journal still
            // counts 3 after stepping back, so going back removes no entries.
            Assert.Same(aLast, aHistory.Get(aLast.HistoryId));
            Assert.Equal("Start", aHistory.Current.DisplayTitle);
            Assert.Equal(3, aHistory.Journal.Count);

            // After Clear, both Current and the journal are empty, and a later Add starts the
            // history again.
            aHistory.Clear();
            Assert.Null(aHistory.Current);
            Assert.Null(aHistory.GetPrevious());
            Assert.Empty(aHistory.Journal);
            Assert.Equal(0, aHistory.Add("Titelseite", 0).DocumentListIndex);
        }

        [Fact]
        public void DyerWritesIndentedColouredXaml()
        {
            // With a three-space IndentString, each nesting level adds three spaces: Scene starts
            // at 3 and StoryBook at 6.
            XmlDyer aDyer = new XmlDyer() { IndentString = "   " };
            // The result is a FlowDocument with one Paragraph per line, 7 in all. An element that
            // holds only text stays on one line, the comment keeps its own line, and the empty
            // element is written as "<Empty/>".
            XElement aXaml = XElement.Parse(aDyer.Dye("<Fallsammlung Title=\"Kurs\"><Scene><StoryBook>Sturz</StoryBook><!--Mime--><Empty /></Scene></Fallsammlung>"));

            Assert.Equal(Xaml + "FlowDocument", aXaml.Name);
            Assert.Equal(new[] { "<Fallsammlung Title=\"Kurs\">", "   <Scene>", "      <StoryBook>Sturz</StoryBook>", "      <!--Mime-->", "      <Empty/>", "   </Scene>", "</Fallsammlung>" },
                         aXaml.Elements(Xaml + "Paragraph").Select(aLine => aLine.Value));
            XElement aStoryBookLine = aXaml.Elements(Xaml + "Paragraph").ElementAt(2);
            // xml:space="preserve" on the line keeps its leading indent spaces when the XAML is
            // read.
            Assert.Equal("preserve", (string)aStoryBookLine.Attribute(XNamespace.Xml + "space"));
            // Each part of a line is a Run with its own Foreground. The element name takes
            // ElementColor, the text "Sturz" takes TextColor, and the attribute value "Kurs" takes
            // AttributeValueColor.
            Assert.Equal(new[] { aDyer.Highlighting.ElementColor, aDyer.Highlighting.TextColor },
                         aStoryBookLine.Elements().Where(aRun => aRun.Value == "StoryBook" || aRun.Value == "Sturz").Take(2).Select(aRun => (string)aRun.Attribute("Foreground")));
            Assert.Equal(aDyer.Highlighting.AttributeValueColor,
                         (string)aXaml.Descendants(Xaml + "Run").Single(aRun => aRun.Value == "Kurs").Attribute("Foreground"));
        }

        [Fact]
        public void XhtmlPageLinksAndMissingPage()
        {
            (XElement aXaml, string aTitle) = myDocumentServer.GetDocumentXaml(@"XhtmlFilePath::Data\Documents\Text\Start.xhtml");
            // The title comes from the page. Its links come back as NavigateUri values in the same
            // XhtmlFilePath:: form that GetDocumentXaml accepts, so a clicked link can be served
            // in turn.
            Assert.Equal("Start", aTitle);
            Assert.Contains(@"XhtmlFilePath::Data\Procedures\Text\Druckverband.xhtml", aXaml.Descendants(Xaml + "Hyperlink").Select(aLink => (string)aLink.Attribute("NavigateUri")));
            Assert.Contains(@"XhtmlFilePath::Data\Documents\Text\Impressum.xhtml", aXaml.Descendants(Xaml + "Hyperlink").Select(aLink => (string)aLink.Attribute("NavigateUri")));

            (XElement aProcedure, _) = myDocumentServer.GetDocumentXaml($"XhtmlFilePath::{RootPath("Data", "Procedures", "Text", "Druckverband.xhtml")}");
            // With an absolute page path, an image source is the page's folder joined with the
            // relative src and is not normalized, so the "Text/../../Images" segment stays.
            Assert.EndsWith("/Data/Procedures/Text/../../Images/Procedures/Verband.png", (string)aProcedure.Descendants(Xaml + "Image").First().Attribute("Source"));

            (XElement aMissing, string aMissingTitle) = myDocumentServer.GetDocumentXaml("XhtmlFilePath::Data/Documents/Text/Fehlt.xhtml");
            Assert.Equal("Dokument nicht gefunden", aMissingTitle);
            Assert.Contains("Das Dokument Data/Documents/Text/Fehlt.xhtml ist nicht vorhanden.", Text(aMissing));
        }

        [Fact]
        public void StatusReportListsTheFindingsOrThatTheCasePassed()
        {
            // The report element carries the display title, the case type, the case title, the
            // data file and a list of findings.
            XElement aReport = new XElement("StatusReport", new XAttribute("DisplayTitle", "Statusreport: Definition Fallbeispiel 'A'"),
                                            new XAttribute("MedicalCaseType", "Study"), new XAttribute("MedicalCaseTitle", "A"), new XAttribute("DataFilePath", "Fallbeispiel--A.xml"),
                                            new XElement("Findings", new XElement("Finding", "Titel fehlt."), new XElement("Finding", "Notfallort unbekannt.")));

            (XElement aXaml, string aTitle) = myDocumentServer.GetDocumentXaml("StatusReport", aReport, null);
            // The header line is DisplayTitle. Type "Study" is shown as "Art: Fallbeispiel",
            // followed by the title line, the file line, a "Befunde" heading and one line per
            // finding.
            Assert.Equal("Statusreport: Definition Fallbeispiel 'A'", aTitle);
            Assert.Equal("Statusreport: Definition Fallbeispiel 'A'|Art: Fallbeispiel|Titel: A|Datei: Fallbeispiel--A.xml|Befunde|Titel fehlt.|Notfallort unbekannt.", Text(aXaml));

            // Without findings or a data file, the file line is left out and one no-finding line
            // follows. "Emergency" is shown as "Notfallart", while the header still comes from
            // DisplayTitle as given.
            aReport.Element("Findings").Remove();
            aReport.Attribute("DataFilePath").Remove();
            aReport.SetAttributeValue("MedicalCaseType", "Emergency");
            Assert.Equal("Statusreport: Definition Fallbeispiel 'A'|Art: Notfallart|Titel: A|Die Prüfung ergab keinen Befund.",
                         Text(myDocumentServer.GetDocumentXaml("StatusReport", aReport, null).Xaml));
        }

        [Fact]
        public void ServerChoosesTheDocumentOfTheIdentifier()
        {
            // The part before "::" chooses the kind of document and the rest names the study. The
            // title is the kind's label, ": " and the study title.
            Assert.Equal("Datenblatt: Sturz von der Leiter", myDocumentServer.GetDocumentXaml("StudyDataPage::Sturz von der Leiter").Title);
            Assert.Equal("CoverPage-StudyStudio", myDocumentServer.GetDocumentXaml(@"XamlFilePath::Data\Documents\CoverPages\CoverPage-StudyStudio.xaml").Title);
            // Script, call sheet and processing take four more arguments (here "Garten",
            // "Sanitätshelfer", "links" and a list). Without them the script request throws, as a
            // later assertion shows.
            Assert.Equal(new[] { "Drehbuch: Sturz von der Leiter", "Einsatzmeldung: Sturz von der Leiter", "Abarbeitung: Sturz von der Leiter" },
                         new[] { "StudyScript", "StudyCallSheet", "StudyProcessing" }.Select(aKind => myDocumentServer.GetDocumentXaml($"{aKind}::Sturz von der Leiter", "Garten", "Sanitätshelfer", "links", new[] { "Lärm" }).Title));

            XElement aRecord = new MedicalRecordFactory().GetStudyScriptData("Sturz von der Leiter", "Garten", "Sanitätshelfer", "links", new[] { "Lärm" });
            // The text after "##" chooses a part of the supplied record, and the second paragraph
            // then starts with "Meldung: " and the study title.
            Assert.StartsWith("Meldung: Sturz von der Leiter", myDocumentServer.GetDocumentXaml("StudyPresentation::Sturz von der Leiter##Meldung", aRecord, null).Xaml.Descendants(Xaml + "Paragraph").ElementAt(1).Value);

            // The same exercise is accepted by "ExerciseDataPages" but makes "TrainingDataPages"
            // throw. An unknown kind such as "Unbekannt" throws a GarralioToolException as well.
            Exercise anExercise = new Exercise(RootPath("Data-User", "Übungen", "Fallsammlung--trainer--Stadtlauf.xml"));
            Assert.Contains("Datenblatt: Sturz von der Leiter", Text(myDocumentServer.GetDocumentXaml("ExerciseDataPages", anExercise, null).Xaml));
            Assert.Throws<GarralioToolException>(() => myDocumentServer.GetDocumentXaml("TrainingDataPages", anExercise, null));
            Assert.Throws<GarralioToolException>(() => myDocumentServer.GetDocumentXaml("StudyScript::Sturz von der Leiter"));
            Assert.Throws<GarralioToolException>(() => myDocumentServer.GetDocumentXaml("Unbekannt::A"));
        }

        [Fact]
        public void ExceptionReportShowsTheMessageChain()
        {
            Exception aFailure;
            // The failure comes from a real throw, so the inner exception has a stack trace. The
            // wrapper is only constructed, never thrown, so it has none.
            try
            {
                new MedicalRecordFactory().GetStudyDataPageData("Unbekannt");
                aFailure = null;
            }
            catch (Exception e)
            {
                aFailure = new GarralioToolException("Show data page failed.", e);
            }

            // The report starts with "Fehlerreport", the outer message and the full type name, and
            // lists the inner message as a line of its own. Its "Methode:" line names
            // GetStudyDataPageData, which can only come from the inner exception's stack trace.
            string aText = Text(myDocumentServer.GetDocumentXaml("Exception", aFailure).Xaml);
            Assert.StartsWith("Fehlerreport|Show data page failed.|Art: TorneNex.SymeLix.GarralioToolException", aText);
            Assert.Contains($"|{aFailure.InnerException.Message}|", aText);
            Assert.Contains("Methode: TorneNex.SymeLix.MedicalRecordFactory.GetStudyDataPageData", aText);
        }

        [Fact]
        public void FindPatternMatchesAreHighlighted()
        {
            // One paragraph holds plain text and a red Run. The Image holds no text.
            XElement aXaml = XElement.Parse("<FlowDocument xmlns=\"http://schemas.microsoft.com/winfx/2006/xaml/presentation\"><Paragraph>Sturz vom Rad<Run Foreground=\"Red\">Rad und Sturz</Run></Paragraph><Image Source=\"Sturz.png\" /></FlowDocument>");

            // The pattern is a regular expression matched without regard to case: "sturz|rad"
            // finds "Sturz" and "Rad". The matches come in document order, first in the plain text
            // and then in the red Run, each in a Run with a Yellow background.
            XamlEngine.HighlightFindPattern(aXaml, "sturz|rad");

            Assert.Equal(new[] { "Sturz", "Rad", "Rad", "Sturz" }, aXaml.Descendants(Xaml + "Run").Where(aRun => (string)aRun.Attribute("Background") == "Yellow").Select(aRun => aRun.Value));
            // Splitting into Runs keeps every character, so the paragraph text is unchanged.
            Assert.Equal("Sturz vom RadRad und Sturz", aXaml.Element(Xaml + "Paragraph").Value);
            // The red Run becomes a Span that carries its Foreground, so its highlighted pieces
            // stay red.
            Assert.Equal("Red", (string)aXaml.Descendants(Xaml + "Span").Single().Attribute("Foreground"));
            // A null pattern returns the same element, with nothing to highlight.
            Assert.Same(aXaml, XamlEngine.HighlightFindPattern(aXaml, null));
        }

        [Fact]
        public void UnparsableFindPatternHighlightsNothing()
        {
            // The report's own text contains "Puls(", so matching it as literal text would find
            // it. As a regular expression it has an unclosed group.
            XElement anExceptionXaml = myDocumentServer.GetDocumentXaml("Exception", new GarralioToolException("Query 'Puls(' failed.")).Xaml;
            string anExpected = anExceptionXaml.ToString();

            // An invalid pattern is expected to leave the document unchanged rather than throw,
            // which the comparison of the serialized text before and after shows.
            Assert.Equal(anExpected, XamlEngine.HighlightFindPattern(anExceptionXaml, "Puls(").ToString());
        }
    }
}
