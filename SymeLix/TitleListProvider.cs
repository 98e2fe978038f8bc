using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml.Linq;

namespace TorneNex.SymeLix
{
    /// <summary>
    /// Reads the data files below Data; gives an item element with a Title child for each entry of
    /// a list in Data\MedicalCases whose entries carry a Title attribute.
    /// </summary>
    internal class TitleListProvider
    {
        public static XElement LoadData(params string[] theDataFilePathParts)
        {
            string aFilePath = Path.Combine(PathProvider.Instance.ApplicationRootDirectoryPath, "Data", Path.Combine(theDataFilePathParts));
            try
            {
                return XElement.Load(aFilePath);
            }
            catch (Exception e)
            {
                throw new GarralioToolException($"Load list data file '{aFilePath}' failed.", e);
            }
        }

        public static List<XElement> GetTitleItems(string theDataFileName, string theItemName)
        {
            return LoadData("MedicalCases", theDataFileName).Elements(theItemName)
                                            .Select(anEntry => new XElement(theItemName, new XElement("Title", anEntry.Attribute("Title").Value)))
                                            .ToList();
        }
    } // Class
} // Namespace
