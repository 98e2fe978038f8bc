using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using Xunit;

namespace TorneNex.SymeLix.Tests
{
    public class RecordsTests : ApplicationRoot
    {
        private readonly MedicalRecordProvider myProvider = MedicalRecordProvider.Instance;

        public RecordsTests()
        {
            myProvider.ReloadData();
        }

        [Fact]
        public void LoadsRecordsWithTheirOrigins()
        {
            Assert.Equal("ValleVan", myProvider.GetStudyOrigin("Sturz von der Leiter"));
            Assert.Equal("User", myProvider.GetStudyOrigin("Schnittwunde in der Küche"));
            Assert.Equal("Pool", myProvider.GetStudyOrigin("Bienenstich beim Picknick"));
            Assert.Equal(RootPath("Data-User", "Fallbeispiele", "Fallbeispiel--Schnittwunde-Kueche.xml"),
                         myProvider.GetStudy("Schnittwunde in der Küche").Attribute("DataFilePath").Value);
            Assert.Null(myProvider.GetStudy("Sturz von der Leiter").Attribute("DataFilePath"));
            Assert.Contains("Straße", myProvider.LocationTitles.Select(aTitle => aTitle.Value));

            string aDirectoryPath = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());
            Directory.CreateDirectory(aDirectoryPath);
            string aDubletteFilePath = Path.Combine(aDirectoryPath, "Fallbeispiel--Sturz.xml");
            string aBrokenFilePath = Path.Combine(aDirectoryPath, "Fallbeispiel--Kaputt.xml");
            File.WriteAllText(aDubletteFilePath, "<Fallbeispiel Titel='Sturz von der Leiter' />");
            File.WriteAllText(aBrokenFilePath, "<Fallbeispiel Titel=");
            IList<Exception> anErrors = new List<Exception>();

            myProvider.LoadStudyFileData(aDubletteFilePath, "File", null);
            myProvider.LoadStudyFileData(aBrokenFilePath, "File", anErrors);

            Assert.Equal("ValleVan", myProvider.GetStudyOrigin("Sturz von der Leiter"));
            Assert.Contains(StudyListProvider.TitleItems, anItem => anItem.Element("DisplayTitle").Value == "Sturz von der Leiter (Dublette)");
            XElement aBroken = StudyListProvider.TitleItems.Single(anItem => anItem.Element("Error") != null);
            Assert.Equal("Fallbeispiel--Kaputt.xml", aBroken.Element("Title").Value);
            Assert.Equal(aBrokenFilePath, aBroken.Element("DataFilePath").Value);
            Assert.Single(anErrors);
            Assert.False(myProvider.IsStudyTitle("Fallbeispiel--Kaputt.xml"));
        }

        [Fact]
        public void AddsAndRemovesStudysAndEmergencys()
        {
            XElement anEmergency = new XElement("Notfallart", new XAttribute("Titel", "Verbrennung"));
            XElement aStudy = new XElement("Fallbeispiel", new XAttribute("Titel", "Heißes Fett"), new XAttribute("Notfallart", "Verbrennung"));

            myProvider.AddEmergency(anEmergency, "Editor");
            myProvider.AddStudy(aStudy, "Editor");

            Assert.Equal("Editor", myProvider.GetStudyOrigin("Heißes Fett"));
            Assert.Equal("Editor", myProvider.GetEmergencyOrigin("Verbrennung"));
            Assert.Same(anEmergency, myProvider.GetEmergencys("Heißes Fett").Single());
            Assert.Equal("ValleVan", myProvider.GetEmergencyOrigin("Kopfverletzung"));

            myProvider.RemoveStudy("Heißes Fett");
            myProvider.RemoveEmergency("Verbrennung");

            Assert.False(myProvider.IsStudyTitle("Heißes Fett"));
            Assert.False(myProvider.IsEmergencyTitle("Verbrennung"));
            Assert.Throws<GarralioToolException>(() => myProvider.GetStudy("Heißes Fett"));
        }

        [Fact]
        public void GivesLocationTitlesOfAStudy()
        {
            Assert.Equal(new[] { "Garten", "Straße" }, myProvider.GetLocationTitles("Sturz von der Leiter").Select(aTitle => aTitle.Value));

            myProvider.AddStudy(new XElement("Fallbeispiel", new XAttribute("Titel", "Ohne Ort")), "Editor");
            Assert.Null(myProvider.GetLocationTitles("Ohne Ort"));
        }

        [Fact]
        public void CombinedStudyCarriesItsEmergency()
        {
            Assert.True(myProvider.IsCombined("Bienenstich beim Picknick"));
            Assert.False(myProvider.IsCombined("Sturz von der Leiter"));
            Assert.Equal("Allergische Reaktion", myProvider.GetEmergencys("Bienenstich beim Picknick").Single().Attribute("Titel").Value);
            Assert.Equal("Pool", myProvider.GetEmergencyOrigin("Allergische Reaktion"));
            Assert.NotNull(myProvider.GetEmergency("Allergische Reaktion").Attribute("DataFilePath"));

            myProvider.RemoveStudy("Bienenstich beim Picknick");
            Assert.False(myProvider.IsEmergencyTitle("Allergische Reaktion"));
        }

        [Fact]
        public void ListProvidersGiveTheItemsTheWindowsRead()
        {
            XElement aStudy = StudyListProvider.TitleItems.Single(anItem => anItem.Element("Title").Value == "Unterzuckerung beim Sport");
            Assert.Equal("U", aStudy.Element("NavigatorLetter").Value);
            Assert.Equal("Schnittwunde in der Küche (User)", StudyListProvider.TitleItems.Single(anItem => anItem.Element("DataFileName") != null
                                                                                                           && anItem.Element("DataFileName").Value == "Fallbeispiel--Schnittwunde-Kueche.xml")
                                                                                     .Element("DisplayTitle").Value);

            Assert.True(QualificationListProvider.TitleItems.Count >= 3);
            Assert.Equal("rechts", LateralityListProvider.TitleItems[1].Value);

            List<XElement> aStressFactors = StressFactorListProvider.TitleItems;
            Assert.Contains(aStressFactors, anItem => anItem.Element("Title").Value == "keine");
            Assert.True(aStressFactors.Select(anItem => anItem.Element("DisplayClass").Value).Distinct().Count() >= 2);
            aStressFactors[0].Element("IsRequired").Value = "True";
            Assert.All(StressFactorListProvider.TitleItems, anItem => Assert.Equal("False", anItem.Element("IsRequired").Value));
        }

        [Fact]
        public void SupplementProviderGivesTitlesOfKnownSets()
        {
            Assert.Equal(new[] { "Tetanus", "Borreliose" }, SupplementProvider.Instance.GetTitles("Infections").Select(aTitle => aTitle.Value));
            Assert.Contains("Unterarmfraktur", SupplementProvider.Instance.GetTitles("Fractures").Select(aTitle => aTitle.Value));
            Assert.False(SupplementProvider.Instance.IsSupplementSetName("Unknown"));
            Assert.Throws<GarralioToolException>(() => SupplementProvider.Instance.GetTitles("Unknown"));
        }

        [Fact]
        public void XmlArtefactListsReadTheShippedData()
        {
            Assert.Contains(XmlArtefactListProvider.GetStudysTitleItems(), anItem => anItem.Element("Title").Value == "Nasenbluten im Büro"
                                                                                     && anItem.Element("QueryString").Value == "/");
            Assert.Equal("//Notfallart[@Titel = 'Kopfverletzung']",
                         XmlArtefactListProvider.GetEmergencysTitleItems().Single(anItem => anItem.Element("Title").Value == "Kopfverletzung").Element("QueryString").Value);
            Assert.Equal(4, XmlArtefactListProvider.GetLocationsTitleItems().Count);
            Assert.Equal(2, XmlArtefactListProvider.GetPositionsTitleItems().Count);
            foreach (var aList in new Func<IList<XElement>>[] { XmlArtefactListProvider.GetSupplementFracturesTitleItems, XmlArtefactListProvider.GetSupplementGlossaryTitleItems,
                                                                XmlArtefactListProvider.GetSupplementInfectionsTitleItems, XmlArtefactListProvider.GetSupplementNotesTitleItems,
                                                                XmlArtefactListProvider.GetSupplementParasiteTitleItems, XmlArtefactListProvider.GetSupplementPoisoningTitleItems })
                Assert.NotEmpty(aList());
        }
    }
}
