using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;

namespace TorneNex.SymeLix
{
    /// <summary>
    /// The checks of a study (Fallbeispiel) before it is shown or saved. A finding is an element
    /// whose text states it; a study without findings passes.
    /// </summary>
    public class Study
    {
        #region Public Methods ---------------

        /// <summary>
        /// A new study and a changed copy need a title that no study has yet.
        /// </summary>
        public static IEnumerable<XElement> Inspect(XElement theStudy, string theEditMode)
        {
            return InspectTitle(theStudy, theEditMode, "Ein Fallbeispiel", MedicalRecordProvider.Instance.IsStudyTitle);
        }

        /// <summary>
        /// Title and description are required; the emergency type is carried or named, and a named
        /// one and every location must be in the records.
        /// </summary>
        public static IEnumerable<XElement> Validate(XElement theStudy)
        {
            List<XElement> aFindings = ValidateCase(theStudy).ToList();

            XAttribute anEmergencyTitle = theStudy.Attribute("Notfallart");
            if (theStudy.Element("Notfallart") != null)
                aFindings.AddRange(ValidateCase(theStudy.Element("Notfallart")).Select(aFinding => Finding($"Notfallart: {aFinding.Value}")));
            else if (anEmergencyTitle == null)
                aFindings.Add(Finding("Die Notfallart fehlt: weder ein Attribut 'Notfallart' noch ein Element 'Notfallart'."));
            else if (!MedicalRecordProvider.Instance.IsEmergencyTitle(anEmergencyTitle.Value))
                aFindings.Add(Finding($"Die Notfallart '{anEmergencyTitle.Value}' ist nicht in den Daten."));

            List<string> aLocationTitles = MedicalRecordProvider.Instance.LocationTitles.Select(aTitle => aTitle.Value).ToList();
            foreach (XAttribute aLocationTitle in theStudy.Elements("Notfallorte").Elements("Notfallort").Attributes("Titel"))
                if (!aLocationTitles.Contains(aLocationTitle.Value))
                    aFindings.Add(Finding($"Der Notfallort '{aLocationTitle.Value}' ist nicht in den Daten."));

            return aFindings;
        }

        /// <summary>
        /// The study of the emergency's title that plays it, so that its data page can be shown.
        /// </summary>
        public static XElement CreateDefaultStudy(XElement theEmergency)
        {
            return new XElement("Fallbeispiel",
                                new XAttribute("Titel", theEmergency.Attribute("Titel").Value),
                                new XAttribute("Notfallart", theEmergency.Attribute("Titel").Value));
        }

        #endregion Public Methods ------------

        #region Internal Methods ---------------

        internal static IEnumerable<XElement> InspectTitle(XElement theMedicalCase, string theEditMode, string theCaseType, Func<string, bool> theIsTitle)
        {
            XAttribute aTitle = theMedicalCase.Attribute("Titel");
            if ((theEditMode == "New" || theEditMode == "ChangeCopy") && aTitle != null && theIsTitle(aTitle.Value))
                yield return Finding($"{theCaseType} mit dem Titel '{aTitle.Value}' gibt es schon.");
        }

        internal static IEnumerable<XElement> ValidateCase(XElement theMedicalCase)
        {
            if (string.IsNullOrWhiteSpace((string)theMedicalCase.Attribute("Titel")))
                yield return Finding("Das Attribut 'Titel' fehlt.");
            if (string.IsNullOrWhiteSpace((string)theMedicalCase.Element("Beschreibung")))
                yield return Finding("Das Element 'Beschreibung' fehlt.");
        }

        #endregion Internal Methods ------------

        #region Private Methods ---------------

        private static XElement Finding(string theText)
        {
            return new XElement("Finding", theText);
        }

        #endregion Private Methods ------------

    } // Class
} // Namespace
