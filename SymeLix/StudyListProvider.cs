/*
 * Turns each study record, failed files included, into a Study list item in the provider's order
 * of studies followed by failed files.
 */
using System.Collections.Generic;
using System.IO;
using System.Xml.Linq;

namespace TorneNex.SymeLix
{
    /// <summary>
    /// The studies of MedicalRecordProvider as list items: Title, DisplayTitle, NavigatorLetter, the
    /// data file of a study that came from one, and Error for a file that failed to load.
    /// </summary>
    public class StudyListProvider
    {
        public static List<XElement> TitleItems
        {
            get
            {
                List<XElement> aTitleItems = new List<XElement>();
                foreach (MedicalRecordProvider.MedicalRecord aRecord in MedicalRecordProvider.Instance.StudyRecords)
                {
                    // Every record must have a Titel attribute.
                    string aTitle = aRecord.Data.Attribute("Titel").Value;
                    XElement aTitleItem = new XElement("Study",
                                                       new XElement("Title", aTitle),
                                                       new XElement("DisplayTitle", aRecord.Origin == "ValleVan" ? aTitle : $"{aTitle} ({aRecord.Origin})"),
                                                       new XElement("NavigatorLetter", aTitle.Substring(0, 1).ToUpper()));
                    if (aRecord.Data.Attribute("DataFilePath") != null)
                    {
                        aTitleItem.Add(new XElement("DataFileName", Path.GetFileName(aRecord.Data.Attribute("DataFilePath").Value)),
                                       new XElement("DataFilePath", aRecord.Data.Attribute("DataFilePath").Value));
                    }
                    // For a failed file the title is its file name, so the message names the file
                    // that failed.
                    if (aRecord.Origin == "Error")
                        aTitleItem.Add(new XElement("Error", $"Load study file '{aTitle}' failed."));
                    aTitleItems.Add(aTitleItem);
                }
                return aTitleItems;
            }
        }
    } // Class
} // Namespace
