/*
 * Collects one Study element per added title into an in-memory StudyQueryData tree. SaveQueryData
 * then writes that tree to Data\StudyQueryData.xml under the application root. Each study becomes
 * lines of "Name: values", taken from the study's elements and from those of its emergencies.
 */
using System;
using System.IO;
using System.Linq;
using System.Xml.Linq;

namespace TorneNex.SymeLix
{
    /// <summary>
    /// Builds the search data of the studies: each study's text, its emergency types' included,
    /// one line an element, saved as Data\StudyQueryData.xml for StudyQueryXamlEngine.
    /// </summary>
    public class StudyQueryCreator
    {
        /// <summary>
        /// Grows across AddStudy calls; adding the same title twice yields two Study elements.
        /// </summary>
        private XElement myQueryData = new XElement("StudyQueryData");

        internal static string QueryDataFilePath
        {
            get { return Path.Combine(PathProvider.Instance.ApplicationRootDirectoryPath, "Data", "StudyQueryData.xml"); }
        }

        public void AddStudy(string theStudyTitle)
        {
            try
            {
                XElement aStudy = MedicalRecordProvider.Instance.GetStudy(theStudyTitle);
                // Distinct drops an element reached twice only when it is the same object, not one
                // with equal content. An element with no kept attributes and no non-blank text
                // gives "" and no line; for example, Wert with Titel="Puls" and text "88/min"
                // gives "Wert: Puls, 88/min".
                myQueryData.Add(new XElement("Study",
                                             new XAttribute("Titel", theStudyTitle),
                                             aStudy.DescendantsAndSelf().Concat(MedicalRecordProvider.Instance.GetEmergencys(theStudyTitle).SelectMany(anEmergency => anEmergency.DescendantsAndSelf()))
                                                   .Distinct()
                                                   .Select(anElement => new { anElement.Name, Values = GetValues(anElement) })
                                                   .Where(aLine => aLine.Values != "")
                                                   .Select(aLine => new XElement("Line", $"{aLine.Name}: {aLine.Values}"))));
            }
            catch (Exception e)
            {
                throw new GarralioToolException($"Add study '{theStudyTitle}' to the query data failed.", e);
            }
        }

        public void SaveQueryData()
        {
            try
            {
                myQueryData.Save(QueryDataFilePath);
            }
            catch (Exception e)
            {
                throw new GarralioToolException($"Save query data '{QueryDataFilePath}' failed.", e);
            }
        }

        /// <summary>
        /// An element's line holds its attribute values and its text: "Wert: Puls, 88/min".
        /// </summary>
        private static string GetValues(XElement theElement)
        {
            // DataFilePath attributes are left out. Only the element's own text nodes count, not
            // its descendants' text, and each is trimmed and placed after the attribute values.
            return string.Join(", ", theElement.Attributes().Where(anAttribute => anAttribute.Name != "DataFilePath").Select(anAttribute => anAttribute.Value)
                                               .Concat(theElement.Nodes().OfType<XText>().Select(aText => aText.Value.Trim())));
        }

    } // Class
} // Namespace
