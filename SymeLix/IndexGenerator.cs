/*
 * Builds index entries as new "Topic" elements, each with a Title and usually a
 * UniformDocumentIdentifier, from the settings on an index-generator XML element. GetTopics reads
 * the element's Transformer attribute and hands off to one builder. Each builder takes its items
 * either from the generator's own child elements or from a provider's Instance, then fills a new
 * list. Most identifiers have the form "prefix::key", where the prefix comes from the generator's
 * UniformDocumentIdentifierPrefix attribute; the medical-record and stress-factor builders use
 * fixed prefixes instead. All methods are static and keep no state, so the order in which they are
 * called does not matter.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;

namespace TorneNex.SymeLix {
    public class IndexGenerator {
        /// <summary>
        /// Reads the Transformer attribute, or an empty string when it is absent; the empty string
        /// matches no name and so ends in the ArgumentOutOfRangeException. Names are compared
        /// exactly and case-sensitively, and each call returns a newly built list.
        /// </summary>
        public static IList<XElement> GetTopics(XElement theIndexGenerator) {
            string aTransformerName = theIndexGenerator.Attribute("Transformer") != null ? theIndexGenerator.Attribute("Transformer").Value : "";
            if (aTransformerName == "BibliographyProvider") return GetTopicsByBibliographyProvider(theIndexGenerator);
            else if (aTransformerName == "DataList") return GetTopicsByDataList(theIndexGenerator);
            else if (aTransformerName == "EntryList") return GetTopicsByEntryList(theIndexGenerator);
            else if (aTransformerName == "EquipmentListsProvider") return GetTopicsByEquipmentListsProvider(theIndexGenerator);
            else if (aTransformerName == "ExaminationProvider") return GetTopicsByExaminationProvider(theIndexGenerator);
            else if (aTransformerName == "IllustrationsProvider") return GetTopicsByIllustrationsProvider(theIndexGenerator);
            else if (aTransformerName == "MedicalRecordProvider") return GetTopicsByMedicalRecordProvider(theIndexGenerator);
            else if (aTransformerName == "PositionProvider") return GetTopicsByPositionProvider(theIndexGenerator);
            else if (aTransformerName == "ProcedureProvider") return GetTopicsByProcedureProvider(theIndexGenerator);
            else if (aTransformerName == "SanTrainingProvider") return GetTopicsBySanTrainingProvider(theIndexGenerator);
            else if (aTransformerName == "StressFactorsProvider") return GetTopicsByStressFactorsProvider(theIndexGenerator);
            else if (aTransformerName == "SupplementProvider") return GetTopicsBySupplementProvider(theIndexGenerator);
            else if (aTransformerName == "TemplateList") return GetTopicsByTemplateList(theIndexGenerator);
            else if (aTransformerName == "TopicList") return GetTopicsByTopicList(theIndexGenerator);
            else throw new ArgumentOutOfRangeException("theIndexGenerator => Transformer Name", String.Format("Get Topics with Transformator '{0}' failed.", aTransformerName));
        }
        // Generate BibliographyIndex
        private static IList<XElement> GetTopicsByBibliographyProvider(XElement theIndexGenerator) {
            // Only one title source exists for this transformer, so the call passes straight
            // through.
            return GetTopicsByBibliographyProviderTitles(theIndexGenerator);
        }
        private static IList<XElement> GetTopicsByBibliographyProviderTitles(XElement theIndexGenerator) {
            IList<XElement> aTopicList = new List<XElement>();
            XElement aTopic;
            // Titles are sorted by value. Each title becomes both the Title and the key, so prefix
            // "Bib" and title "Anatomy" give "Bib::Anatomy". The generator must carry
            // UniformDocumentIdentifierPrefix, or the .Value access throws NullReferenceException.
            foreach (XAttribute aTitle in BibliographyProvider.Instance.ReferenceTitles.OrderBy(aTitle => aTitle.Value)) {
                aTopic = new XElement("Topic");
                aTopic.Add(new XAttribute("Title", aTitle.Value));
                aTopic.Add(new XAttribute("UniformDocumentIdentifier", String.Format("{0}::{1}", theIndexGenerator.Attribute("UniformDocumentIdentifierPrefix").Value, aTitle.Value)));
                aTopicList.Add(aTopic);
            }
            return aTopicList;
        }
        // Generate TopicList
        private static IList<XElement> GetTopicsByDataList(XElement theIndexGenerator) {
            IList<XElement> aTopicList = new List<XElement>();
            // Topic children keep their document order. The identifier packs XmlDataId, XsltFile
            // and the literal "uniform-document-identifier", separated by pipes. For example,
            // prefix "P", id "d1" and file "t.xslt" give
            // "P::d1|t.xslt|uniform-document-identifier". Both attributes are required.
            foreach (XElement aListItem in theIndexGenerator.Elements("Topic")) {
                XElement aTopic = new XElement("Topic");
                aTopic.Add(new XAttribute("Title", GetDocumentIndexTitle(aListItem)));
                aTopic.Add(new XAttribute("UniformDocumentIdentifier", String.Format("{0}::{1}|{2}|{3}",
                                                                                     theIndexGenerator.Attribute("UniformDocumentIdentifierPrefix").Value, aListItem.Attribute("XmlDataId").Value,
                                                                                     aListItem.Attribute("XsltFile").Value, "uniform-document-identifier")));
                aTopicList.Add(aTopic);
            }
            return aTopicList;
        }
        private static IList<XElement> GetTopicsByEntryList(XElement theIndexGenerator) {
            IList<XElement> aTopicList = new List<XElement>();
            // The text of each Entry element serves as both the title and the key. Entries stay in
            // document order, and duplicate entries produce duplicate topics.
            foreach (XElement anEntry in theIndexGenerator.Elements("Entry")) {
                XElement aTopic = new XElement("Topic");
                aTopic.Add(new XAttribute("Title", anEntry.Value));
                aTopic.Add(new XAttribute("UniformDocumentIdentifier", String.Format("{0}::{1}", theIndexGenerator.Attribute("UniformDocumentIdentifierPrefix").Value, anEntry.Value)));
                aTopicList.Add(aTopic);
            }
            return aTopicList;
        }
        private static IList<XElement> GetTopicsByEquipmentListsProvider(XElement theIndexGenerator) {
            IList<XElement> aTopicList = new List<XElement>();
            // The title comes from IndexTitle. The key is the path that GetEquipmentListFilePath
            // returns for SourceFile, not the raw file name. Lists keep the order the provider
            // yields.
            foreach (XElement aList in EquipmentListsProvider.Instance.EquipmentLists) {
                XElement aTopic = new XElement("Topic");
                aTopic.Add(new XAttribute("Title", aList.Attribute("IndexTitle").Value));
                aTopic.Add(new XAttribute("UniformDocumentIdentifier", String.Format("{0}::{1}",
                                                                                     theIndexGenerator.Attribute("UniformDocumentIdentifierPrefix").Value,
                                                                                     EquipmentListsProvider.Instance.GetEquipmentListFilePath(aList.Attribute("SourceFile").Value))));
                aTopicList.Add(aTopic);
            }
            return aTopicList;
        }
        private static IList<XElement> GetTopicsByExaminationProvider(XElement theIndexGenerator) {
            IList<XElement> aTopicList = new List<XElement>();
            // The skill's Title attribute serves as both the title and the key, and skills are not
            // sorted.
            foreach (XElement aSkill in ExaminationProvider.Instance.Skills) {
                XElement aTopic = new XElement("Topic");
                aTopic.Add(new XAttribute("Title", aSkill.Attribute("Title").Value));
                aTopic.Add(new XAttribute("UniformDocumentIdentifier", String.Format("{0}::{1}", theIndexGenerator.Attribute("UniformDocumentIdentifierPrefix").Value, aSkill.Attribute("Title").Value)));
                aTopicList.Add(aTopic);
            }
            return aTopicList;
        }
        // Generate IllustrationsIndex
        private static IList<XElement> GetTopicsByIllustrationsProvider(XElement theIndexGenerator) {
            return GetTopicsByIllustrationsProviderTitles(theIndexGenerator);
        }
        private static IList<XElement> GetTopicsByIllustrationsProviderTitles(XElement theIndexGenerator) {
            IList<XElement> aTopicList = new List<XElement>();
            XElement aTopic;
            // Works the same way as the bibliography builder: titles are sorted by value and
            // joined to the generator prefix as "prefix::title".
            foreach (XAttribute aTitle in IllustrationsProvider.Instance.ReferenceTitles.OrderBy(aTitle => aTitle.Value)) {
                aTopic = new XElement("Topic");
                aTopic.Add(new XAttribute("Title", aTitle.Value));
                aTopic.Add(new XAttribute("UniformDocumentIdentifier", String.Format("{0}::{1}", theIndexGenerator.Attribute("UniformDocumentIdentifierPrefix").Value, aTitle.Value)));
                aTopicList.Add(aTopic);
            }
            return aTopicList;
        }
        // Generate MedicalRecordIndex
        private static IList<XElement> GetTopicsByMedicalRecordProvider(XElement theIndexGenerator) {
            // The text of the Titles child element chooses the title set; a missing element
            // becomes an empty string and falls through to the exception. Both sets use fixed
            // identifier prefixes and ignore UniformDocumentIdentifierPrefix, which is why their
            // builders take no generator argument.
            string aTitlesSet = theIndexGenerator.Element("Titles") != null ? theIndexGenerator.Element("Titles").Value : "";
            if (aTitlesSet == "Study") return GetTopicsByMedicalRecordProviderStudyTitles();
            else if (aTitlesSet == "Location") return GetTopicsByMedicalRecordProviderLocationTitles();
            else throw new ArgumentOutOfRangeException("theIndexGenerator => Transformer 'MedicalRecordProvider' Titles", String.Format("Get Topics with Transformator 'MedicalRecordProvider' Titles Set '{0}' failed.", aTitlesSet));
        }
        private static IList<XElement> GetTopicsByMedicalRecordProviderStudyTitles() {
            IList<XElement> aTopicList = new List<XElement>();
            XElement aTopic;
            // Titles are sorted by value, and a study title "X" gets the identifier
            // "StudyDataPage::X".
            foreach (XAttribute aTitle in MedicalRecordProvider.Instance.StudyTitles.OrderBy(aTitle => aTitle.Value)) {
                aTopic = new XElement("Topic");
                aTopic.Add(new XAttribute("Title", aTitle.Value));
                aTopic.Add(new XAttribute("UniformDocumentIdentifier", String.Format("StudyDataPage::{0}", aTitle.Value)));
                aTopicList.Add(aTopic);
            }
            return aTopicList;
        }
        private static IList<XElement> GetTopicsByMedicalRecordProviderLocationTitles() {
            IList<XElement> aTopicList = new List<XElement>();
            XElement aTopic;
            // Titles are sorted by value, and a location "X" gets the identifier "Location::X".
            foreach (XAttribute aTitle in MedicalRecordProvider.Instance.LocationTitles.OrderBy(aTitle => aTitle.Value)) {
                aTopic = new XElement("Topic");
                aTopic.Add(new XAttribute("Title", aTitle.Value));
                aTopic.Add(new XAttribute("UniformDocumentIdentifier", String.Format("Location::{0}", aTitle.Value)));
                aTopicList.Add(aTopic);
            }
            return aTopicList;
        }
        // Generate StressFactorsIndex
        private static IList<XElement> GetTopicsByStressFactorsProvider(XElement theIndexGenerator) {
            // "StressFactor" is the only title set accepted; any other Titles text, or a missing
            // Titles element, throws.
            string aTitlesSet = theIndexGenerator.Element("Titles") != null ? theIndexGenerator.Element("Titles").Value : "";
            if (aTitlesSet == "StressFactor") return GetTopicsByStressFactorsProviderStressFactorTitles();
            else throw new ArgumentOutOfRangeException("theIndexGenerator => Transformer 'StressFactorsProvider' Titles", String.Format("Get Topics with Transformator 'StressFactorsProvider' Titles Set '{0}' failed.", aTitlesSet));
        }
        private static IList<XElement> GetTopicsByStressFactorsProviderStressFactorTitles() {
            IList<XElement> aTopicList = new List<XElement>();
            XElement aTopic;
            // Titles are sorted by value and given the fixed prefix "StressFactor::" whatever the
            // generator's prefix attribute says.
            foreach (XAttribute aTitle in StressFactorsProvider.Instance.StressFactorTitles.OrderBy(aTitle => aTitle.Value)) {
                aTopic = new XElement("Topic");
                aTopic.Add(new XAttribute("Title", aTitle.Value));
                aTopic.Add(new XAttribute("UniformDocumentIdentifier", String.Format("StressFactor::{0}", aTitle.Value)));
                aTopicList.Add(aTopic);
            }
            return aTopicList;
        }
        // Generate PositionIndex
        private static IList<XElement> GetTopicsByPositionProvider(XElement theIndexGenerator) {
            return GetTopicsByPositionProviderProcedureTitles(theIndexGenerator);
        }
        private static IList<XElement> GetTopicsByPositionProviderProcedureTitles(XElement theIndexGenerator) {
            IList<XElement> aTopicList = new List<XElement>();
            XElement aTopic;
            // Replace strips every " herstellen" from the displayed title only; sorting and the
            // identifier use the full value. For example, "Seitenlage herstellen" gives the title
            // "Seitenlage" and the identifier "P::Seitenlage herstellen".
            foreach (XElement aTitle in PositionProvider.Instance.PositionProcedureTitles.OrderBy(aTitle => aTitle.Value)) {
                aTopic = new XElement("Topic");
                aTopic.Add(new XAttribute("Title", aTitle.Value.Replace(" herstellen", "")));
                aTopic.Add(new XAttribute("UniformDocumentIdentifier", String.Format("{0}::{1}", theIndexGenerator.Attribute("UniformDocumentIdentifierPrefix").Value, aTitle.Value)));
                aTopicList.Add(aTopic);
            }
            return aTopicList;
        }
        // Generate ProcedureIndex
        private static IList<XElement> GetTopicsByProcedureProvider(XElement theIndexGenerator) {
            IList<XElement> aTopicList = new List<XElement>();
            XElement aListItem;
            // Keeps procedures whose Category attribute equals the text of the generator's
            // Category element, which is re-read for each procedure. It then sorts by SortId as
            // strings, so "10" comes before "2" unless the ids are zero-padded. Category, SortId
            // and DisplayTitle must be present.
            foreach (XElement aProcedure in ProcedureProvider.Instance.DocumentProcedures.Where(aProcedure => aProcedure.Attribute("Category").Value == theIndexGenerator.Element("Category").Value).OrderBy(aProcedure => aProcedure.Attribute("SortId").Value)) {
                aListItem = new XElement("Topic");
                aListItem.Add(new XAttribute("Title", aProcedure.Attribute("DisplayTitle").Value));
                // A procedure with no File attribute falls back to the literal "TBD", so an
                // identifier such as "P::Data\Procedures\Text\TBD.xhtml" is still formed.
                aListItem.Add(new XAttribute("UniformDocumentIdentifier", String.Format("{0}::Data\\Procedures\\Text\\{1}.xhtml",
                                                                                        theIndexGenerator.Attribute("UniformDocumentIdentifierPrefix").Value,
                                                                                        aProcedure.Attribute("File") != null ? aProcedure.Attribute("File").Value : "TBD")));
                // The three status attributes are copied unchanged and must exist on every
                // procedure that passes the filter.
                aListItem.Add(new XAttribute("State", aProcedure.Attribute("State").Value));
                aListItem.Add(new XAttribute("IllustrationStatus", aProcedure.Attribute("IllustrationStatus").Value));
                aListItem.Add(new XAttribute("IllustrationStatusHelpText", aProcedure.Attribute("IllustrationStatusHelpText").Value));
                aTopicList.Add(aListItem);
            }
            return aTopicList;
        }
        private static IList<XElement> GetTopicsBySanTrainingProvider(XElement theIndexGenerator) {
            IList<XElement> aTopicList = new List<XElement>();
            // The text of the SectionName element selects which section topics the provider
            // returns; they keep the provider's order.
            foreach (XElement aSection in SanTrainingProvider.Instance.GetSectionTopics(theIndexGenerator.Element("SectionName").Value)) {
                XElement aTopic = new XElement("Topic");
                aTopic.Add(new XAttribute("Title", SanTrainingProvider.GetTopicTitle(aSection)));
                // Only sections that carry a Transformer attribute get an identifier. Other
                // sections become topics with a Title alone, so consumers must handle topics that
                // have no UniformDocumentIdentifier.
                if (aSection.Attribute("Transformer") != null) aTopic.Add(new XAttribute("UniformDocumentIdentifier",
                                                                                         String.Format("{0}::{1}", theIndexGenerator.Attribute("UniformDocumentIdentifierPrefix").Value, SanTrainingProvider.GetTopicIdentifier(aSection))));
                aTopicList.Add(aTopic);
            }
            return aTopicList;
        }
        private static IList<XElement> GetTopicsBySupplementProvider(XElement theIndexGenerator) {
            string aTitlesSetName = theIndexGenerator.Element("Titles") != null ? theIndexGenerator.Element("Titles").Value : "";
            // The set name is checked before any titles are fetched; a missing Titles element is
            // checked as an empty string.
            if (!SupplementProvider.Instance.IsSupplementSetName(aTitlesSetName)) throw new ArgumentOutOfRangeException("theIndexGenerator => Transformer 'SupplementProvider' Titles",
                                                                                                                         String.Format("Get Topics with Transformator 'SupplementProvider' Titles Set '{0}' failed.", aTitlesSetName));
            return GetTopicsBySupplementProviderTitles(theIndexGenerator);
        }
        private static IList<XElement> GetTopicsBySupplementProviderTitles(XElement theIndexGenerator) {
            IList<XElement> aTopicList = new List<XElement>();
            XElement aTopic;
            // Re-reads the Titles element text rather than taking the name validated by the
            // caller, and sorts the returned titles by value.
            foreach (XAttribute aTitle in SupplementProvider.Instance.GetTitles(theIndexGenerator.Element("Titles").Value).OrderBy(aTitle => aTitle.Value)) {
                aTopic = new XElement("Topic");
                aTopic.Add(new XAttribute("Title", aTitle.Value));
                aTopic.Add(new XAttribute("UniformDocumentIdentifier", String.Format("{0}::{1}", theIndexGenerator.Attribute("UniformDocumentIdentifierPrefix").Value, aTitle.Value)));
                aTopicList.Add(aTopic);
            }
            return aTopicList;
        }
        private static IList<XElement> GetTopicsByTemplateList(XElement theIndexGenerator) {
            IList<XElement> aTopicList = new List<XElement>();
            foreach (XElement aTopicHook in theIndexGenerator.Elements("Template")) {
                XElement aTopic = new XElement("Topic");
                // The XAttribute copy constructor takes both the name and the value of the
                // template's Title attribute; if that attribute is missing, the constructor
                // receives null and throws ArgumentNullException.
                aTopic.Add(new XAttribute(aTopicHook.Attribute("Title")));
                // The template's File attribute supplies the key after the generator prefix.
                aTopic.Add(new XAttribute("UniformDocumentIdentifier", String.Format("{0}::{1}",
                                                                                     theIndexGenerator.Attribute("UniformDocumentIdentifierPrefix").Value, aTopicHook.Attribute("File").Value)));
                aTopicList.Add(aTopic);
            }
            return aTopicList;
        }
        private static IList<XElement> GetTopicsByTopicList(XElement theIndexGenerator) {
            IList<XElement> aTopicList = new List<XElement>();
            // Titles are resolved as in the data-list builder, but the key is the item's File
            // attribute, giving "prefix::file".
            foreach (XElement aListItem in theIndexGenerator.Elements("Topic")) {
                XElement aTopic = new XElement("Topic");
                aTopic.Add(new XAttribute("Title", GetDocumentIndexTitle(aListItem)));
                aTopic.Add(new XAttribute("UniformDocumentIdentifier", String.Format("{0}::{1}",
                                                                                     theIndexGenerator.Attribute("UniformDocumentIdentifierPrefix").Value, aListItem.Attribute("File").Value)));
                aTopicList.Add(aTopic);
            }
            return aTopicList;
        }
        // Helpers
        private static String GetDocumentIndexTitle(XElement theTopicListItem) {
            // Precedence is DisplayTitle first, then IndexTitle, and otherwise the title that
            // XhtmlDocumentProvider reads for the File attribute. File is needed only when both
            // title attributes are absent.
            if (theTopicListItem.Attribute("DisplayTitle") != null) return theTopicListItem.Attribute("DisplayTitle").Value;
            else if (theTopicListItem.Attribute("IndexTitle") == null) return XhtmlDocumentProvider.GetDocumentTitle(theTopicListItem.Attribute("File").Value);
            return theTopicListItem.Attribute("IndexTitle").Value;
        }
    }
}
