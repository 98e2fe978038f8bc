using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml.Linq;

namespace TorneNex.SymeLix
{
    /// <summary>
    /// The trainings of TrainingsProvider as list items, and Error for a file that failed to load.
    /// </summary>
    public class TrainingsListProvider
    {
        public static List<XElement> TitleItems
        {
            get { return GetTitleItems(TrainingsProvider.Instance.FilePaths, aFilePath => new Training(aFilePath)); }
        }

        public static List<XElement> UserTitleItems
        {
            get { return GetTitleItems(TrainingsProvider.Instance.UserFilePaths, aFilePath => new Training(aFilePath)); }
        }

        internal static List<XElement> GetTitleItems<T>(IEnumerable<string> theFilePaths, Func<string, T> theLoad) where T : Training
        {
            List<XElement> aTitleItems = new List<XElement>();
            foreach (string aFilePath in theFilePaths)
            {
                XElement aTitleItem = new XElement("Training");
                try
                {
                    T aTraining = theLoad(aFilePath);
                    string anInformationFilePath = aTraining.InformationFilePath;
                    aTitleItem.Add(new XElement("Title", aTraining.Title),
                                   new XElement("DisplayTitle", aTraining.Title),
                                   new XElement("DataFileName", Path.GetFileName(aFilePath)),
                                   new XElement("DataFilePath", aFilePath),
                                   aTraining.InformationFileName == null ? null : new XElement("InformationFileName", aTraining.InformationFileName),
                                   anInformationFilePath == null ? null : new XElement("InformationFilePath", anInformationFilePath),
                                   new XElement("InformationFileStatusFlag", anInformationFilePath == null ? "False" : "True"),
                                   (aTraining as Exercise)?.LocationScene);
                }
                catch (Exception e)
                {
                    aTitleItem.Add(new XElement("Title", Path.GetFileName(aFilePath)),
                                   new XElement("DisplayTitle", Path.GetFileName(aFilePath)),
                                   new XElement("DataFileName", Path.GetFileName(aFilePath)),
                                   new XElement("DataFilePath", aFilePath),
                                   new XElement("InformationFileStatusFlag", "False"),
                                   new XElement("Error", e.Message));
                }
                aTitleItems.Add(aTitleItem);
            }
            return aTitleItems;
        }
    } // Class

    public class TrainingSequenceListProvider
    {
        private readonly Training myTraining;

        public TrainingSequenceListProvider(Training theTraining)
        {
            myTraining = theTraining;
        }

        /// <summary>
        /// One item a sequence; Type "Error" for one whose study the records do not hold.
        /// </summary>
        public List<XElement> TitleItems
        {
            get
            {
                return myTraining.Sequences
                                 .Select((aSequence, anIndex) => new XElement("Sequence",
                                                                              new XAttribute("Type", Training.IsSequenceApplicable(aSequence) ? aSequence.Name.LocalName : "Error"),
                                                                              new XElement("Title", $"{anIndex + 1}. {(string) aSequence.Element("StoryBook")}")))
                                 .ToList();
            }
        }
    } // Class

    /// <summary>
    /// The sets of Archive\Trainings: PoolItems are those not yet in Data-Archive\Trainings,
    /// UsedItems those in it; each with the files the window copies.
    /// </summary>
    public class TrainingsArchiveListProvider
    {
        private readonly string myFolderName;

        public TrainingsArchiveListProvider()
            : this("Trainings")
        {
        }

        protected TrainingsArchiveListProvider(string theFolderName)
        {
            myFolderName = theFolderName;
        }

        public IEnumerable<XElement> PoolItems
        {
            get
            {
                List<string> aUsedNames = UsedItems.Select(anItem => anItem.Attribute("Name").Value).ToList();
                return GetItems("Archive").Where(anItem => !aUsedNames.Contains(anItem.Attribute("Name").Value)).ToList();
            }
        }

        public IEnumerable<XElement> UsedItems
        {
            get { return GetItems("Data-Archive"); }
        }

        private List<XElement> GetItems(string theRootName)
        {
            string aDirectoryPath = Path.Combine(PathProvider.Instance.ApplicationRootDirectoryPath, theRootName, myFolderName);
            if (!Directory.Exists(aDirectoryPath))
                return new List<XElement>();
            return Directory.GetDirectories(aDirectoryPath)
                            .OrderBy(aSetPath => aSetPath)
                            .Select(aSetPath => new XElement("Set",
                                                             new XAttribute("Name", Path.GetFileName(aSetPath)),
                                                             Directory.GetFiles(aSetPath, "*--*.*", SearchOption.TopDirectoryOnly)
                                                                      .OrderBy(aFilePath => aFilePath)
                                                                      .Select(aFilePath => new XElement("File", new XAttribute("Name", Path.GetFileName(aFilePath))))))
                            .ToList();
        }
    } // Class
} // Namespace
