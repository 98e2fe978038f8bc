/*
 * Tests the index and the documents trees. IndexGenerator turns the IndexGenerator entries of
 * Documents.xml into topics, and DocumentsTreeProvider builds one tree per kind of user, colouring
 * topics by procedure state. The last two tests check the title-conformity data and the data on
 * images shown under different titles. Some steps change shared data on disk or in a provider
 * singleton and undo it in finally blocks, so later tests see the original state.
 */
using System;
using System.IO;
using System.Linq;
using System.Xml;
using System.Xml.Linq;
using Xunit;

namespace TorneNex.SymeLix.Tests
{
    public class IndexTests : ApplicationRoot
    {
        public IndexTests()
        {
            MedicalRecordProvider.Instance.ReloadData();
        }

        [Fact]
        public void IndexGeneratorGivesTopicsForEachTransformer()
        {
            XElement aSpecification = XElement.Load(RootPath("Data", "InformationManager", "Documents.xml"));
            // Keyed by the Title of each generator's parent element, so a topic list can be looked
            // up by section name.
            var aTransformers = aSpecification.Descendants("IndexGenerator").ToDictionary(aGenerator => aGenerator.Parent.Attribute("Title").Value,
                                                                                        aGenerator => IndexGenerator.GetTopics(aGenerator));

            // The specification uses 14 different Transformer values, and each generator must give
            // at least one topic.
            Assert.Equal(14, aSpecification.Descendants("IndexGenerator").Select(aGenerator => aGenerator.Attribute("Transformer").Value).Distinct().Count());
            Assert.All(aTransformers.Values, aTopics => Assert.NotEmpty(aTopics));
            Assert.Equal(@"XhtmlFilePath::Data\Procedures\Text\Druckverband.xhtml", aTransformers["Wundversorgung"].Single().Attribute("UniformDocumentIdentifier").Value);
            // A study's topic identifier has the form "StudyDataPage::" plus the study title.
            Assert.Equal("StudyDataPage::Sturz von der Leiter", aTransformers["Fallbeispiele"].Single(aTopic => aTopic.Attribute("Title").Value == "Sturz von der Leiter").Attribute("UniformDocumentIdentifier").Value);
            Assert.Equal(new[] { "Oberkörperhochlagerung", "Stabile Seitenlage" }, aTransformers["Lagerungen"].Select(aTopic => aTopic.Attribute("Title").Value));
            // The last San-Ausbildung topic has no identifier, so it is a topic without a
            // document.
            Assert.Null(aTransformers["San-Ausbildung"].Last().Attribute("UniformDocumentIdentifier"));
            // A topic's identifier is passed straight to DocumentServer, which shows that the
            // index and the server use the same identifier form.
            Assert.Equal("Verbandkasten", new DocumentServer().GetDocumentXaml(aTransformers["Ausrüstung"].Single().Attribute("UniformDocumentIdentifier").Value).Title);

            // An unknown transformer and unknown titles for the supplement or record transformers
            // all raise ArgumentOutOfRangeException.
            Assert.Throws<ArgumentOutOfRangeException>(() => IndexGenerator.GetTopics(new XElement("IndexGenerator", new XAttribute("Transformer", "Unknown"))));
            Assert.Throws<ArgumentOutOfRangeException>(() => IndexGenerator.GetTopics(XElement.Parse("<IndexGenerator Transformer='SupplementProvider'><Titles>Unknown</Titles></IndexGenerator>")));
            Assert.Throws<ArgumentOutOfRangeException>(() => IndexGenerator.GetTopics(XElement.Parse("<IndexGenerator Transformer='MedicalRecordProvider'><Titles>Unknown</Titles></IndexGenerator>")));
        }

        [Fact]
        public void DocumentsTreesHoldTheChaptersOfTheirUser()
        {
            // Each user gets its own tree: 3 chapters on screen, 2 for the printer, 1 for the
            // artefact-UID manager and 1 in the raw data.
            XmlDocument aScreenTree = DocumentsTreeProvider.ScreenTree;
            Assert.Equal(3, aScreenTree.DocumentElement.SelectNodes("Chapter").Count);
            Assert.Equal(2, DocumentsTreeProvider.PrinterTree.DocumentElement.SelectNodes("Chapter").Count);
            Assert.Equal(1, DocumentsTreeProvider.ArtefactUidManagerTree.DocumentElement.SelectNodes("Chapter").Count);
            Assert.Single(DocumentsTreeProvider.RawDataTree.Element("Documents").Elements("Chapter"));

            XmlElement aChapter = (XmlElement) aScreenTree.DocumentElement.SelectSingleNode("Chapter[@DisplayTitle='Praxisanleitungen']");
            Assert.Equal("UAI-C-01", aChapter.GetAttribute("UniformArtefactIdentifier"));
            // A released topic is White and shows the "None" illustration icon.
            XmlElement aReleased = (XmlElement) aChapter.SelectSingleNode("Section[@DisplayTitle='Wundversorgung']/Topic");
            Assert.Equal("White", aReleased.GetAttribute("DisplayBackground"));
            Assert.EndsWith("IllustrationStatus-None-01x11.png", aReleased.GetAttribute("IllustrationStatusImageFilePath"));
            Assert.Equal("UAI-T-01", aReleased.GetAttribute("UniformArtefactIdentifier"));
            // The topic under Lagerung is Tomato, shows the NotAllStepImages icon and carries a
            // help text.
            XmlElement anInWork = (XmlElement) aChapter.SelectSingleNode("Section[@DisplayTitle='Lagerung']/Topic");
            Assert.Equal("Tomato", anInWork.GetAttribute("DisplayBackground"));
            Assert.EndsWith("IllustrationStatus-NotAllStepImages-16x11.png", anInWork.GetAttribute("IllustrationStatusImageFilePath"));
            Assert.Equal("Nicht alle Schritte bebildert.", anInWork.GetAttribute("IllustrationStatusHelpText"));

            // A TemplateList generator builds its topics from its own Template children, here one
            // topic.
            XElement aSection = XElement.Parse("<IndexGenerator Transformer='TemplateList' UniformDocumentIdentifierPrefix='X'><Template Title='T' File='f' /></IndexGenerator>");
            Assert.Single(IndexGenerator.GetTopics(aSection));
            // Setting an unknown State on the first procedure makes ScreenTree throw
            // ArgumentException. ScreenTree was already read above, so the tree is built again on
            // each access. The provider is a singleton, so the finally block sets "released" back
            // for the tests that follow.
            ProcedureProvider.Instance.DocumentProcedures.First().SetAttributeValue("State", "unknown");
            try
            {
                Assert.Throws<ArgumentException>(() => DocumentsTreeProvider.ScreenTree);
            }
            finally
            {
                ProcedureProvider.Instance.DocumentProcedures.First().SetAttributeValue("State", "released");
            }
        }

        [Fact]
        public void TitleConformityAgreesOrDisagrees()
        {
            XElement aData = new DocumentTitleConformityProvider().DocumentTitleConformityData;

            // The first document's title agrees and the second one's disagrees.
            Assert.Equal(new[] { "agree", "disagree" }, aData.Elements("Document").Select(aDocument => aDocument.Attribute("DocumentDataStatus").Value));
        }

        [Fact]
        public void OnlyImagesShownUnderDifferentTitlesRemain()
        {
            XElement aData = new DocumentsImagesTitleProvider().CreateDocumentsImagesData();

            // Two images are counted, but only Verband.png, which is shown under different titles,
            // remains as ImageData.
            Assert.Equal("2", aData.Attribute("NumberOfImages").Value);
            Assert.EndsWith("Verband.png", aData.Elements("ImageData").Single().Element("File").Attribute("FilePath").Value);

            string anUntitledFilePath = RootPath("Data", "Procedures", "Text", "Ohne-Titel.xhtml");
            // A page without a title that shows Wundauflage.png adds a second image entry. The
            // file is written into the data folder and deleted in finally, so other tests see the
            // original data.
            File.WriteAllText(anUntitledFilePath, "<html xmlns='http://www.w3.org/1999/xhtml'><body><img src='../../Images/Procedures/Wundauflage.png' /></body></html>");
            try
            {
                Assert.Equal(2, new DocumentsImagesTitleProvider().CreateDocumentsImagesData().Elements("ImageData").Count());
            }
            finally
            {
                File.Delete(anUntitledFilePath);
            }
        }
    }
}
