/*
 * Holds a training as an in-memory XML tree rooted at Fallsammlung and edits it in place. The
 * properties read and write attributes on the root. The sequence methods find child elements by
 * their position among those carrying the sequence name. A file is loaded in the constructor and
 * written by calling CreateDocument, then WriteDocument, then SaveDocument; SaveDocument also
 * moves DataFilePath to the new file, so InformationFilePath then resolves beside it. Static
 * helpers build scenes and descriptions, and applicability and descriptions consult the medical
 * records by the title in each sequence's StoryBook.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml.Linq;

namespace TorneNex.SymeLix
{
    /// <summary>
    /// A training: a Fallsammlung file with a title, a creator, an optional information file and
    /// an ordered list of scenes. A scene plays a study (story book) at a location, with a
    /// laterality and stress factors. Exercise is the same kind of file with actors.
    /// </summary>
    public class Training
    {
        #region Fields ------------------

        /// <summary>
        /// Element name of the sequences: the public constructors use Scene, and a subclass passes
        /// its own.
        /// </summary>
        private readonly string mySequenceName;

        /// <summary>
        /// The whole training tree. Every property and sequence method reads or changes it
        /// directly, and WriteDocument adds a copy of it.
        /// </summary>
        protected XElement myData;

        #endregion Fields ---------------

        #region Construction ------------

        public Training()
            : this("Scene", null)
        {
        }

        public Training(string theDataFilePath)
            : this("Scene", theDataFilePath)
        {
        }

        protected Training(string theSequenceName, string theDataFilePath)
        {
            mySequenceName = theSequenceName;
            // Starts from an empty root, so a null path yields an empty, unsaved training whose
            // DataFilePath stays null.
            myData = new XElement("Fallsammlung");
            if (theDataFilePath == null)
                return;
            try
            {
                // DataFilePath is set only after the load succeeded. Any load or path failure is
                // rethrown wrapped together with the path.
                myData = XElement.Load(theDataFilePath);
                DataFilePath = new FileInfo(theDataFilePath).FullName;
            }
            catch (Exception e)
            {
                throw new GarralioToolException($"Load training file '{theDataFilePath}' failed.", e);
            }
        }

        #endregion Construction ---------

        #region Properties -------------------

        public string Title
        {
            get { return (string) myData.Attribute("Title"); }
            set { myData.SetAttributeValue("Title", value); }
        }

        public string Creator
        {
            get { return (string) myData.Attribute("Creator"); }
            set { myData.SetAttributeValue("Creator", value); }
        }

        public string DataFilePath { get; private set; }

        public string InformationFileName
        {
            get { return (string) myData.Attribute("InformationFileName"); }
            // An empty name is stored as null, which removes the attribute, so the getter then
            // returns null rather than an empty string.
            set { myData.SetAttributeValue("InformationFileName", String.IsNullOrEmpty(value) ? null : value); }
        }

        /// <summary>
        /// The information file beside the data file, or null when there is none.
        /// </summary>
        public string InformationFilePath
        {
            get
            {
                if (InformationFileName == null || DataFilePath == null)
                    return null;
                string aFilePath = Path.Combine(Path.GetDirectoryName(DataFilePath), InformationFileName);
                return File.Exists(aFilePath) ? aFilePath : null;
            }
        }

        public IEnumerable<XElement> Sequences
        {
            // ToList takes a snapshot, so callers may remove or replace sequences while going
            // through the result. Each access reads the tree again.
            get { return myData.Elements(mySequenceName).ToList(); }
        }

        #endregion Properties ----------------

        #region Public Methods ---------------

        public void AddSequence(XElement theSequence)
        {
            myData.Add(theSequence);
        }

        public XElement GetSequence(int theIndex)
        {
            // The index is zero-based and counts only sequence elements, not the root's other
            // children. An index out of range throws.
            return Sequences.ElementAt(theIndex);
        }

        public void RemoveSequence(int theIndex)
        {
            GetSequence(theIndex).Remove();
        }

        public void ReplaceSequence(int theIndex, XElement theSequence)
        {
            GetSequence(theIndex).ReplaceWith(theSequence);
        }

        public void ToggleSequences(int theIndexA, int theIndexB)
        {
            XElement aSequenceA = GetSequence(theIndexA);
            XElement aSequenceB = GetSequence(theIndexB);
            // Swaps by copies. Once replaced, aSequenceA is detached but keeps its content, so the
            // copy made next still holds A's children.
            aSequenceA.ReplaceWith(new XElement(aSequenceB));
            aSequenceB.ReplaceWith(new XElement(aSequenceA));
        }

        /// <summary>
        /// A training is applicable when it has a title and each sequence plays a study of the
        /// medical records.
        /// </summary>
        public bool IsApplicable()
        {
            // A titled training with no sequences counts as applicable, since All is true on an
            // empty list.
            return !String.IsNullOrWhiteSpace(Title) && Sequences.All(aSequence => IsSequenceApplicable(aSequence));
        }

        public XDocument CreateDocument()
        {
            return new XDocument(new XDeclaration("1.0", "utf-8", null));
        }

        public void WriteDocument(XDocument theDocument)
        {
            // A copy is added, so later edits of the training leave the document unchanged. An
            // XDocument takes only one root element, so call this once per document.
            theDocument.Add(new XElement(myData));
        }

        public void SaveDocument(XDocument theDocument, string theDataFilePath)
        {
            try
            {
                // The target folder is created first, so a path into a folder that does not yet
                // exist can be saved.
                Directory.CreateDirectory(Path.GetDirectoryName(Path.GetFullPath(theDataFilePath)));
                theDocument.Save(theDataFilePath);
                // Taking the saved path makes InformationFilePath look beside the new file from
                // now on.
                DataFilePath = new FileInfo(theDataFilePath).FullName;
            }
            catch (Exception e)
            {
                throw new GarralioToolException($"Save training file '{theDataFilePath}' failed.", e);
            }
        }

        public static XElement CreateScene(string theStoryBookTitle, string theLocationTitle, string theLateralityTitle, string[] theStressFactorTitles)
        {
            // Child order is StoryBook, Location, Laterality, StressFactors. StressFactors holds
            // one StressFactor per title and is empty for an empty array.
            return new XElement("Scene",
                                new XElement("StoryBook", theStoryBookTitle),
                                new XElement("Location", theLocationTitle),
                                CreateSequenceParameters(theLateralityTitle, theStressFactorTitles));
        }

        public static XElement CreateSceneSequenceDescription(XElement theScene, int theIndex)
        {
            return CreateSequenceDescription(theScene, theIndex);
        }

        public XElement CreateSceneSequenceDescription(int theIndex)
        {
            return CreateSequenceDescription(GetSequence(theIndex), theIndex);
        }

        /// <summary>
        /// Adds the remarks of the information file, the paragraphs of its body, to a script or
        /// data page document.
        /// </summary>
        public XElement AddRemarksToXamlData(XElement theXamlData)
        {
            try
            {
                // New elements take the namespace of the given root, so they match the XAML
                // elements around them.
                XNamespace aXaml = theXamlData.Name.Namespace;
                XElement aRemarks = new XElement(aXaml + "Section",
                                                 new XElement(aXaml + "Paragraph", new XAttribute("FontSize", "16"), new XAttribute("FontWeight", "Bold"), "Anmerkungen"));
                // Only the text of each XHTML p element is kept, with its inline markup flattened.
                // When there is no information file the path is null, the load fails, and the
                // failure is rethrown as GarralioToolException.
                foreach (XElement aParagraph in XElement.Load(InformationFilePath).Descendants(XhtmlDocumentProvider.XhtmlNamespace + "p"))
                    aRemarks.Add(new XElement(aXaml + "Paragraph", aParagraph.Value));
                theXamlData.Add(aRemarks);
                return theXamlData;
            }
            catch (Exception e)
            {
                throw new GarralioToolException($"Add remarks of information file '{InformationFileName}' failed.", e);
            }
        }

        #endregion Public Methods ------------

        #region Protected Methods ------------

        protected static IEnumerable<XElement> CreateSequenceParameters(string theLateralityTitle, string[] theStressFactorTitles)
        {
            yield return new XElement("Laterality", theLateralityTitle);
            yield return new XElement("StressFactors", theStressFactorTitles.Select(aTitle => new XElement("StressFactor", aTitle)));
        }

        /// <summary>
        /// The sequence with its number (0 for one not yet in the collection) and what the
        /// records hold of its study.
        /// </summary>
        protected static XElement CreateSequenceDescription(XElement theSequence, int theIndex)
        {
            // Copies the sequence's child elements under a SequenceDescription that names the
            // sequence's element type and its 1-based number; for example, index 2 gives Number 3.
            XElement aDescription = new XElement("SequenceDescription",
                                                 new XAttribute("Type", theSequence.Name.LocalName),
                                                 new XAttribute("Number", theIndex + 1),
                                                 theSequence.Elements());
            string aStudyTitle = (string) theSequence.Element("StoryBook");
            // Record data is added only when StoryBook names a known study. Otherwise the
            // description holds just the sequence's own parameters.
            if (aStudyTitle != null && MedicalRecordProvider.Instance.IsStudyTitle(aStudyTitle))
            {
                aDescription.Add(MedicalRecordProvider.Instance.GetStudy(aStudyTitle).Element("Beschreibung"),
                                 MedicalRecordProvider.Instance.GetEmergencys(aStudyTitle));
            }
            return aDescription;
        }

        internal static bool IsSequenceApplicable(XElement theSequence)
        {
            // A missing StoryBook is checked as an empty title rather than as null.
            return MedicalRecordProvider.Instance.IsStudyTitle((string) theSequence.Element("StoryBook") ?? "");
        }

        #endregion Protected Methods ---------

    } // Class
} // Namespace
