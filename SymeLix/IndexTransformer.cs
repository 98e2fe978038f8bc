/*
 * Builds a ListOfTopics element from a section's Topic children. It keeps those whose SortId
 * matches a regular expression, sorts them by SortId, and maps each to a Title and a full
 * FilePath. Finally it adds a Version attribute holding the current local date in yyyy-MM-dd form.
 */
using System;
using System.Linq;
using System.Text.RegularExpressions;
using System.Xml.Linq;

namespace TorneNex.SymeLix {
    public class IndexTransformer {
        public static XElement GetListOfTopics(XElement theSection, String theSortIdFilter) {
            XElement aListOfTopics = new XElement("ListOfTopics");
            // IsMatch is unanchored, so the filter "02" also keeps "12.02"; a pattern such as
            // "^02" limits it to a prefix. Matching topics are then sorted by SortId as strings.
            Regex aRegularExpression = new Regex(theSortIdFilter);
            foreach (XElement aProcedure in theSection.Elements("Topic").Where(aItem => aRegularExpression.IsMatch(aItem.Attribute("SortId").Value)).OrderBy(aItem => aItem.Attribute("SortId").Value)) {
                aListOfTopics.Add(CreateListTopic(aProcedure, theSection.Attribute("SourceDirectoryPath").Value));
            }
            aListOfTopics.Add(new XAttribute("Version", DateTime.Now.ToString("yyyy-MM-dd")));
            return aListOfTopics;
        }
        private static XElement CreateListTopic(XElement theTopic, String theSourceDirectoryPath) {
            XElement aListTopic = new XElement("Topic");
            // The path is root, section directory and file name joined by backslashes, for example
            // "R\D\f.xml".
            aListTopic.Add(new XAttribute("Title", theTopic.Attribute("IndexTitle").Value.Trim()));
            aListTopic.Add(new XAttribute("FilePath", PathProvider.Instance.ApplicationRootDirectoryPath + @"\"
                                                      + theSourceDirectoryPath + @"\" + theTopic.Attribute("SourceFileName").Value));
            return aListTopic;
        }
    }
}
