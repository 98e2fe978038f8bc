/*
 * Tests smaller library parts: path resolution, name building, XSLT transformation with wrapped
 * failures, topic lists filtered by sort id, documents for missing files, open references, news
 * cuttings, and the upgrade of "data-SAN" list items when a page is loaded. Files and folders that
 * a test creates are made in the temp folder or under the application root, and the tests that add
 * them under the root delete them in finally blocks.
 */
using System;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using Xunit;

namespace TorneNex.SymeLix.Tests
{
    public class LibraryTests : ApplicationRoot
    {
        private static readonly XNamespace Xhtml = XhtmlDocumentProvider.XhtmlNamespace;

        [Fact]
        public void PathProviderResolvesRootAndConfiguredResult()
        {
            // The application root is the current directory, which the base constructor set to the
            // output folder. User documents live in Data-User under it.
            Assert.Equal(new DirectoryInfo(".").FullName, PathProvider.Instance.ApplicationRootDirectoryPath);
            Assert.Equal(RootPath("Data-User"), PathProvider.Instance.UserDocumentsRootDirectoryPath);
        }

        [Fact]
        public void NameGeneratorBuildsPascalCaseName()
        {
            // Punctuation and separators are dropped and each word is capitalized. Ü becomes "Ue"
            // and ß becomes "ss", so "Erste-Hilfe, Übung/Straße!" becomes
            // "ErsteHilfeUebungStrasse".
            Assert.Equal("ErsteHilfeUebungStrasse", NameGenerator.GetName("Erste-Hilfe, Übung/Straße!"));
        }

        [Fact]
        public void DocumentTransformerFactoryTransformsAndWrapsFailure()
        {
            string aStylesheetPath = Path.GetTempFileName();
            // The stylesheet counts Item elements. omit-xml-declaration makes the writer hold only
            // the result element.
            File.WriteAllText(aStylesheetPath,
                "<xsl:stylesheet version='1.0' xmlns:xsl='http://www.w3.org/1999/XSL/Transform'>" +
                "<xsl:output omit-xml-declaration='yes' /><xsl:template match='/'><Result><xsl:value-of select='count(//Item)' /></Result></xsl:template></xsl:stylesheet>");

            // Two Items give "<Result>2</Result>". The writer passed in is the one returned.
            StringWriter aWriter = DocumentTransformerFactory.TransformToWriter(new StringReader("<Items><Item /><Item /></Items>"), aStylesheetPath, null, new StringWriter());
            Assert.Equal("<Result>2</Result>", aWriter.ToString());

            // Malformed input such as "<Items" is reported as a GarralioToolException.
            Assert.Throws<GarralioToolException>(() => DocumentTransformerFactory.TransformToWriter(new StringReader("<Items"), aStylesheetPath, null, new StringWriter()));
        }

        [Fact]
        public void IndexTransformerListsFilteredTopicsInOrder()
        {
            // The three topics are deliberately out of order and one title has spaces around it.
            XElement aSection = XElement.Parse("<Section SourceDirectoryPath='Data'>" +
                                               "<Topic SortId='0302' IndexTitle=' Zwei ' SourceFileName='b.xhtml' />" +
                                               "<Topic SortId='0301' IndexTitle='Eins' SourceFileName='a.xhtml' />" +
                                               "<Topic SortId='0401' IndexTitle='Vier' SourceFileName='c.xhtml' /></Section>");

            // The regular expression "^03" is matched against SortId and keeps 0301 and 0302 but
            // drops 0401.
            XElement aTopics = IndexTransformer.GetListOfTopics(aSection, "^03");

            // Topics are sorted by SortId, so "Eins" comes before "Zwei", and the title " Zwei "
            // is trimmed.
            Assert.Equal(new[] { "Eins", "Zwei" }, aTopics.Elements("Topic").Select(aTopic => aTopic.Attribute("Title").Value));
            // FilePath is the application root, SourceDirectoryPath and SourceFileName joined with
            // backslashes.
            Assert.Equal(PathProvider.Instance.ApplicationRootDirectoryPath + @"\Data\a.xhtml", aTopics.Element("Topic").Attribute("FilePath").Value);
        }

        [Fact]
        public void NonConformityDocumentNamesMissingPath()
        {
            // The identifier has three parts separated by "=>": kind, reason and path. The path is
            // written into the span with id MissingDocumentPath.
            XElement aDocument = XhtmlNonConformityDocumentProvider.GetDocument(@"NonConformity=>FileOrDirectoryNotFound=>Data\Missing.xhtml");
            Assert.Equal(@"Data\Missing.xhtml", aDocument.Descendants(Xhtml + "span").Single(aSpan => (string) aSpan.Attribute("id") == "MissingDocumentPath").Value);

            // Another kind or an unknown reason raises GarralioToolException.
            Assert.Throws<GarralioToolException>(() => XhtmlNonConformityDocumentProvider.GetDocument(@"Conformity=>FileOrDirectoryNotFound=>a"));
            Assert.Throws<GarralioToolException>(() => XhtmlNonConformityDocumentProvider.GetDocument(@"NonConformity=>Unknown=>a"));
        }

        [Fact]
        public void OpenDocumentReferencesListsDocumentsAndOpenLinks()
        {
            string aDirectoryPath = RootPath("OpenReferencesTest");
            Directory.CreateDirectory(aDirectoryPath);
            try
            {
                // The page's h1 gives its title "Offen", and it links to Thema-xx.xhtml and
                // Fertig.xhtml.
                new XElement(Xhtml + "html",
                             new XElement(Xhtml + "body",
                                          new XElement(Xhtml + "h1", new XElement(Xhtml + "span", "Offen")),
                                          new XElement(Xhtml + "a", new XAttribute("href", "Thema-xx.xhtml"), new XElement(Xhtml + "span", "Thema")),
                                          new XElement(Xhtml + "a", new XAttribute("href", "Fertig.xhtml"), new XElement(Xhtml + "span", "Fertig"))))
                    .Save(Path.Combine(aDirectoryPath, "Offen.xhtml"));

                XElement aData = new OpenDocumentReferencesProvider().OpenDocumentReferencesData;

                XElement anOpen = aData.Elements("Document").Single(aDocument => aDocument.Element("DisplayTitle").Value == "Offen");
                // Of its two links, only Thema-xx.xhtml is listed as an open reference.
                Assert.Equal(new[] { "Thema-xx.xhtml" }, anOpen.Descendants("Reference").Select(aReference => aReference.Attribute("href").Value));
                // A document with no open links gets no OpenReferences element.
                Assert.Null(aData.Elements("Document").First(aDocument => aDocument.Element("DisplayTitle").Value == "Verkehrsunfall auf der B4").Element("OpenReferences"));
            }
            finally
            {
                Directory.Delete(aDirectoryPath, true);
            }
        }

        [Fact]
        public void NewsCuttingProviderListsTitlesAndAddsNotice()
        {
            // Each cutting carries its Title and Source. Looking up a file name returns the title,
            // and an unknown name throws.
            XElement aCutting = NewsCuttingProvider.Instance.NewsCuttingsTitlesData.Element("NewsCutting");
            Assert.Equal("Verkehrsunfall auf der B4", aCutting.Attribute("Title").Value);
            Assert.Equal("Erlanger Nachrichten, 12.03.2019", aCutting.Attribute("Source").Value);
            Assert.Equal("Verkehrsunfall auf der B4", NewsCuttingProvider.Instance.GetNewsCuttingsTitle("Verkehrsunfall-B4.xhtml"));

            // The loaded page gets a final div appended to its body. Its first paragraph holds a
            // line break, and its last paragraph starts with the notice text.
            XElement aDocument = NewsCuttingProvider.Instance.GetDocument(RootPath("Data", "NewsCuttings", "Text", "Verkehrsunfall-B4.xhtml"));
            XElement aNotice = aDocument.Element(Xhtml + "body").Elements(Xhtml + "div").Last();
            Assert.Equal(Xhtml + "br", aNotice.Element(Xhtml + "p").Element(Xhtml + "br").Name);
            Assert.StartsWith("Alle Teile der verwendeten Medienberichte", aNotice.Elements(Xhtml + "p").Last().Value);

            Assert.Throws<GarralioToolException>(() => NewsCuttingProvider.Instance.GetNewsCuttingsTitle("Unbekannt.xhtml"));
        }

        [Fact]
        public void LoadDocumentUpgradesSanItems()
        {
            string aDocumentPath = Path.GetTempFileName();
            // Five list items have empty spans except X9. Three use data-SANbox codes known to the
            // data, one uses an unknown code, and one uses data-SANbuch.
            new XElement(Xhtml + "html",
                         new XElement(Xhtml + "head", new XElement(Xhtml + "title", "San")),
                         new XElement(Xhtml + "body",
                                      new XElement(Xhtml + "ul",
                                                   new XElement(Xhtml + "li", new XAttribute("data-SANbox", "P1"), new XElement(Xhtml + "span")),
                                                   new XElement(Xhtml + "li", new XAttribute("data-SANbox", "F1"), new XElement(Xhtml + "span")),
                                                   new XElement(Xhtml + "li", new XAttribute("data-SANbox", "T1"), new XElement(Xhtml + "span")),
                                                   new XElement(Xhtml + "li", new XAttribute("data-SANbox", "X9"), new XElement(Xhtml + "span", "bleibt")),
                                                   new XElement(Xhtml + "li", new XAttribute("data-SANbuch", "3.2"), new XElement(Xhtml + "span")))))
                .Save(aDocumentPath);

            XElement aDocument = XhtmlDocumentProvider.LoadDocument(aDocumentPath);

            // Known box codes get their title followed by the code in brackets. The unknown X9
            // keeps its text "bleibt", and the data-SANbuch item gets "3.2 Atmung".
            Assert.Equal(new[] { "Praxisanleitung: Wunde - Druckverband [P1]", "Fallbeispiel: Sturz - Kopfverletzung [F1]", "Rettungskette [T1]", "bleibt", "3.2 Atmung" },
                         aDocument.Descendants(Xhtml + "span").Select(aSpan => aSpan.Value));
        }
    }
}
