/*
 * Builds one Training list item per file path. It fills titles, file names and information-file
 * details from the loaded training or, when loading or reading fails, from the file name, with the
 * exception message in an Error child. The loader is passed in, so a subclass of Training can be
 * listed by the same code.
 */
using System;
using System.Collections.Generic;
using System.IO;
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
            // Each access loads every file from disk again.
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
                    // A failure anywhere in loading or reading the training lands in the catch, so
                    // a bad file still gives an item and the rest are listed.
                    T aTraining = theLoad(aFilePath);
                    string anInformationFilePath = aTraining.InformationFilePath;
                    // Add skips null arguments, so an item has InformationFileName,
                    // InformationFilePath and LocationScene only when they exist. The flag is the
                    // text True or False.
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
                    // Title and DisplayTitle fall back to the file name, and the flag is False
                    // since no information file is known.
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
} // Namespace
