/*
 * Tests the shared MedicalRecordProvider singleton and the static list providers. Some tests use
 * the shipped data folders, and others use study files written only for one check. Every test
 * reads and changes the same singleton, so each test starts from a fresh ReloadData.
 * WithStudyFiles writes its files, reloads, runs the check, then deletes the files and reloads
 * again, so files written by one test do not reach the next. The checks cover origins (ValleVan,
 * User, Pool, Editor, Error, Dublette), title lookups, emergencies and the items the list
 * providers hand to the windows.
 */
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
        /// <summary>
        /// The provider is one shared instance, so this field and the static list providers all see
        /// the same state.
        /// </summary>
        private readonly MedicalRecordProvider myProvider = MedicalRecordProvider.Instance;

        public RecordsTests()
        {
            // xUnit builds a new instance of the class for each test, so this reload undoes
            // studies and emergencies an earlier test added or removed through the provider.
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
            // A ValleVan study carries no DataFilePath attribute. A study read from a Data- folder
            // does carry its file path, as the assertion above shows.
            Assert.Null(myProvider.GetStudy("Sturz von der Leiter").Attribute("DataFilePath"));
            Assert.Contains("Straße", myProvider.LocationTitles.Select(aTitle => aTitle.Value));
        }

        /// <summary>
        /// Writes study files into the folders the records read, reloads them as the window does
        /// at its start, and removes the files and reloads afterwards.
        /// </summary>
        private void WithStudyFiles(string theOrigin, (string Name, string Text)[] theFiles, Action<string[]> theCheck)
        {
            // Each file goes into Data-{origin}\Fallbeispiele. File.WriteAllText does not create
            // folders, so that folder must already exist for the origin given.
            string[] aFilePaths = theFiles.Select(aFile => RootPath($"Data-{theOrigin}", "Fallbeispiele", aFile.Name)).ToArray();
            try
            {
                for (int anIndex = 0; anIndex < theFiles.Length; anIndex++)
                    File.WriteAllText(aFilePaths[anIndex], theFiles[anIndex].Text);
                // The provider and the list providers see the new files only after this reload.
                myProvider.ReloadData();
                theCheck(aFilePaths);
            }
            finally
            {
                // Runs even when writing or the check fails. File.Delete does not throw for a path
                // that was never written, so every path can be deleted here.
                foreach (string aFilePath in aFilePaths)
                    File.Delete(aFilePath);
                // Reloads once more so the next test sees only the shipped data.
                myProvider.ReloadData();
            }
        }

        [Fact]
        public void StudyFileWithBlankTitleIsListedAsError()
        {
            WithStudyFiles("User", new[] { ("Fallbeispiel--trainer--.xml", "<Fallbeispiel Titel=' ' />") }, aFilePaths =>
            {
                // A title of one space counts as an error, and the study is listed with an Error
                // element. Single also requires that the shipped data gives no other error item.
                XElement anItem = StudyListProvider.TitleItems.Single(aCandidate => aCandidate.Element("Error") != null);
                // An error item takes the file name as its Title and keeps the full file path.
                Assert.Equal("Fallbeispiel--trainer--.xml", anItem.Element("Title").Value);
                Assert.Equal(aFilePaths[0], anItem.Element("DataFilePath").Value);
            });
        }

        [Fact]
        public void ErrorItemsHaveTheOriginError()
        {
            // Three ways to fail: XML cut off after the attribute name, an empty title, and a
            // study holding an empty Notfallart element.
            WithStudyFiles("User", new[] { ("Fallbeispiel--Kaputt.xml", "<Fallbeispiel Titel="), ("Fallbeispiel--Leer.xml", "<Fallbeispiel Titel='' />"),
                                           ("Fallbeispiel--Kombiniert.xml", "<Fallbeispiel Titel='Kombiniert'><Notfallart /></Fallbeispiel>") }, aFilePaths =>
            {
                foreach (XElement anItem in StudyListProvider.TitleItems.Where(aCandidate => aCandidate.Element("Error") != null))
                {
                    // Error items are still registered under their file name as title, with the
                    // origin "Error".
                    Assert.True(myProvider.IsStudyTitle(anItem.Element("Title").Value));
                    Assert.Equal("Error", myProvider.GetStudyOrigin(anItem.Element("Title").Value));
                }
                // Exactly three error items, so the shipped data adds none.
                Assert.Equal(3, StudyListProvider.TitleItems.Count(anItem => anItem.Element("Error") != null));
                // RemoveStudy accepts the file name of an error item. After removing two of them,
                // only the item for the cut-off XML remains.
                myProvider.RemoveStudy("Fallbeispiel--Leer.xml");
                myProvider.RemoveStudy("Fallbeispiel--Kombiniert.xml");
                Assert.Equal("Fallbeispiel--Kaputt.xml", StudyListProvider.TitleItems.Single(anItem => anItem.Element("Error") != null).Element("Title").Value);
            });
        }

        [Fact]
        public void TitleLookupsFindTheDublette()
        {
            // This Pool study has the same title as the ValleVan study "Sturz von der Leiter", and
            // the test expects it to be kept as a duplicate rather than replacing it.
            WithStudyFiles("Pool", new[] { ("Fallbeispiel--Sturz.xml", "<Fallbeispiel Titel='Sturz von der Leiter' Notfallart='Kopfverletzung' />") }, aFilePaths =>
            {
                // The duplicate is found by its DisplayTitle with the suffix " (Dublette)", and
                // its Title resolves to the origin "Dublette".
                XElement anItem = StudyListProvider.TitleItems.Single(aCandidate => aCandidate.Element("DisplayTitle").Value == "Sturz von der Leiter (Dublette)");
                Assert.Equal("Dublette", myProvider.GetStudyOrigin(anItem.Element("Title").Value));

                // Works on a copy of the stored element, so the attributes read below come from a
                // separate element whatever the provider does with its own.
                XElement aStudy = new XElement(myProvider.GetStudy(anItem.Element("Title").Value));
                myProvider.RemoveStudy(aStudy.Attribute("Titel").Value);
                // The Pool file is added again by path after its title was removed. The test then
                // expects two items titled "Sturz von der Leiter", the plain one before the
                // "(Dublette)" one. It also expects GetStudy to resolve that title to the Pool
                // file.
                myProvider.AddStudy(aStudy.Attribute("DataFilePath").Value, "Pool", null);
                Assert.Equal(new[] { "Sturz von der Leiter", "Sturz von der Leiter (Dublette)" },
                             StudyListProvider.TitleItems.Where(aCandidate => aCandidate.Element("Title").Value == "Sturz von der Leiter").Select(aCandidate => aCandidate.Element("DisplayTitle").Value));
                Assert.Equal(aFilePaths[0], myProvider.GetStudy("Sturz von der Leiter").Attribute("DataFilePath").Value);

                XElement anEdit = new XElement("Fallbeispiel", new XAttribute("Titel", "Sturz von der Leiter"));
                myProvider.RemoveStudy("Sturz von der Leiter");
                // An element added with the origin "Editor" is stored as it is: GetStudy returns
                // the same instance.
                myProvider.AddStudy(anEdit, "Editor");
                Assert.Same(anEdit, myProvider.GetStudy("Sturz von der Leiter"));
            });
        }

        [Fact]
        public void AddsAndRemovesStudysAndEmergencys()
        {
            XElement anEmergency = new XElement("Notfallart", new XAttribute("Titel", "Verbrennung"));
            XElement aStudy = new XElement("Fallbeispiel", new XAttribute("Titel", "Heißes Fett"), new XAttribute("Notfallart", "Verbrennung"));

            // The study links to this emergency only through its Notfallart attribute, and
            // GetEmergencys resolves that link to the very element added here.
            myProvider.AddEmergency(anEmergency, "Editor");
            myProvider.AddStudy(aStudy, "Editor");

            Assert.Equal("Editor", myProvider.GetStudyOrigin("Heißes Fett"));
            Assert.Equal("Editor", myProvider.GetEmergencyOrigin("Verbrennung"));
            Assert.Same(anEmergency, myProvider.GetEmergencys("Heißes Fett").Single());
            // Emergencies from the shipped data keep their own origin next to the ones added by
            // the editor.
            Assert.Equal("ValleVan", myProvider.GetEmergencyOrigin("Kopfverletzung"));

            myProvider.RemoveStudy("Heißes Fett");
            myProvider.RemoveEmergency("Verbrennung");

            Assert.False(myProvider.IsStudyTitle("Heißes Fett"));
            Assert.False(myProvider.IsEmergencyTitle("Verbrennung"));
            // Once removed, the title is unknown, and GetStudy throws instead of returning null.
            Assert.Throws<GarralioToolException>(() => myProvider.GetStudy("Heißes Fett"));
        }

        [Fact]
        public void GivesLocationTitlesOfAStudy()
        {
            // For this study the location titles come in the order Garten, then Straße.
            Assert.Equal(new[] { "Garten", "Straße" }, myProvider.GetLocationTitles("Sturz von der Leiter").Select(aTitle => aTitle.Value));

            myProvider.AddStudy(new XElement("Fallbeispiel", new XAttribute("Titel", "Ohne Ort")), "Editor");
            // A study with no locations yields null rather than an empty sequence, so callers must
            // check for null.
            Assert.Null(myProvider.GetLocationTitles("Ohne Ort"));
        }

        [Fact]
        public void CombinedStudyCarriesItsEmergency()
        {
            // A combined study holds its emergency inside the study file. That emergency gets the
            // study's origin Pool and a DataFilePath.
            Assert.True(myProvider.IsCombined("Bienenstich beim Picknick"));
            Assert.False(myProvider.IsCombined("Sturz von der Leiter"));
            Assert.Equal("Allergische Reaktion", myProvider.GetEmergencys("Bienenstich beim Picknick").Single().Attribute("Titel").Value);
            Assert.Equal("Pool", myProvider.GetEmergencyOrigin("Allergische Reaktion"));
            Assert.NotNull(myProvider.GetEmergency("Allergische Reaktion").Attribute("DataFilePath"));

            // Removing the combined study also drops its embedded emergency.
            myProvider.RemoveStudy("Bienenstich beim Picknick");
            Assert.False(myProvider.IsEmergencyTitle("Allergische Reaktion"));
        }

        [Fact]
        public void ListProvidersGiveTheItemsTheWindowsRead()
        {
            XElement aStudy = StudyListProvider.TitleItems.Single(anItem => anItem.Element("Title").Value == "Unterzuckerung beim Sport");
            // NavigatorLetter is the first letter of the title, here "U" for "Unterzuckerung beim
            // Sport".
            Assert.Equal("U", aStudy.Element("NavigatorLetter").Value);
            // The null check lets items without a DataFileName element pass the predicate without
            // throwing. A User study's DisplayTitle gets the suffix " (User)".
            Assert.Equal("Schnittwunde in der Küche (User)", StudyListProvider.TitleItems.Single(anItem => anItem.Element("DataFileName") != null
                                                                                                           && anItem.Element("DataFileName").Value == "Fallbeispiel--Schnittwunde-Kueche.xml")
                                                                                     .Element("DisplayTitle").Value);

            Assert.True(QualificationListProvider.TitleItems.Count >= 3);
            // Laterality items are plain elements whose value is the title. Index 1 is "rechts".
            Assert.Equal("rechts", LateralityListProvider.TitleItems[1].Value);

            List<XElement> aStressFactors = StressFactorListProvider.TitleItems;
            Assert.Contains(aStressFactors, anItem => anItem.Element("Title").Value == "keine");
            Assert.True(aStressFactors.Select(anItem => anItem.Element("DisplayClass").Value).Distinct().Count() >= 2);
            // Changing a returned item must not show in the next call. TitleItems is expected to
            // build its items afresh each time, with IsRequired "False" on all of them.
            aStressFactors[0].Element("IsRequired").Value = "True";
            Assert.All(StressFactorListProvider.TitleItems, anItem => Assert.Equal("False", anItem.Element("IsRequired").Value));
        }

        [Fact]
        public void SupplementProviderGivesTitlesOfKnownSets()
        {
            // The Infections set gives its titles in file order, Tetanus then Borreliose.
            Assert.Equal(new[] { "Tetanus", "Borreliose" }, SupplementProvider.Instance.GetTitles("Infections").Select(aTitle => aTitle.Value));
            Assert.Contains("Unterarmfraktur", SupplementProvider.Instance.GetTitles("Fractures").Select(aTitle => aTitle.Value));
            Assert.False(SupplementProvider.Instance.IsSupplementSetName("Unknown"));
            // IsSupplementSetName reports an unknown set name without throwing, while GetTitles
            // throws for it.
            Assert.Throws<GarralioToolException>(() => SupplementProvider.Instance.GetTitles("Unknown"));
        }

        [Fact]
        public void XmlArtefactListsReadTheShippedData()
        {
            // Study items use the QueryString "/", which selects the whole file. Emergency items
            // use an XPath that selects the Notfallart by its Titel.
            Assert.Contains(XmlArtefactListProvider.GetStudysTitleItems(), anItem => anItem.Element("Title").Value == "Nasenbluten im Büro"
                                                                                     && anItem.Element("QueryString").Value == "/");
            Assert.Equal("//Notfallart[@Titel = 'Kopfverletzung']",
                         XmlArtefactListProvider.GetEmergencysTitleItems().Single(anItem => anItem.Element("Title").Value == "Kopfverletzung").Element("QueryString").Value);
            Assert.Equal(4, XmlArtefactListProvider.GetLocationsTitleItems().Count);
            Assert.Equal(2, XmlArtefactListProvider.GetPositionsTitleItems().Count);
            // Each category Name must match a public static method Get{Name}TitleItems with no
            // parameters. For any other name GetMethod returns null and the call fails, and the
            // result must cast to IList<XElement>. Every category must give at least one item,
            // each tagged with its own category name.
            foreach (string aCategory in XmlArtefactListProvider.CategoryTitleItems.Select(anItem => anItem.Element("Name").Value))
            {
                var anItems = (IList<XElement>) typeof(XmlArtefactListProvider).GetMethod($"Get{aCategory}TitleItems").Invoke(null, null);
                Assert.NotEmpty(anItems);
                Assert.All(anItems, anItem => Assert.Equal(aCategory, anItem.Element("Category").Value));
            }
        }
    }
}
