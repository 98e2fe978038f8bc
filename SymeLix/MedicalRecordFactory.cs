/*
 * Both methods look a study up by title in the shared MedicalRecordProvider and build a new
 * element around it, taking chosen child elements of the study record and adding the emergency
 * types and locations the provider resolves. The provider must have loaded its records first,
 * because a title it does not hold makes GetStudy throw. Every failure inside, including that one,
 * comes out as a GarralioToolException that names the study and keeps the original exception as
 * its inner exception.
 */
using System;
using System.Linq;
using System.Xml.Linq;

namespace TorneNex.SymeLix
{
    /// <summary>
    /// Builds the data of a study's documents from the medical records: a StudyScript (script,
    /// call sheet, processing, presentation) and a StudyDataPage.
    /// </summary>
    public class MedicalRecordFactory
    {
        #region Public Methods ---------------

        /// <summary>
        /// The study with its emergency types, the chosen location ("allgemein" for none in
        /// particular), qualification, laterality and stress factors. Only the measures without a
        /// qualification and those of the chosen one are kept.
        /// </summary>
        public XElement GetStudyScriptData(string theStudyTitle,
                                           string theLocationTitle,
                                           string theQualificationTitle,
                                           string theLateralityTitle,
                                           string[] theStressFactorTitles)
        {
            try
            {
                // Throws a GarralioToolException for an unknown title; the catch below wraps it
                // once more, so the caller gets this method's message with the lookup's message
                // inside.
                XElement aStudy = MedicalRecordProvider.Instance.GetStudy(theStudyTitle);
                // Null content such as a missing Beschreibung is skipped by the XElement
                // constructor, and elements that already belong to the study record are copied, so
                // the record is not changed. A null title argument makes XAttribute throw and a
                // null theStressFactorTitles makes Select throw, both caught below. The measures
                // of every Massnahmen group go into one: with qualification "A", a Massnahme with
                // Qualifikation="A" or without the attribute stays and one with "B" is dropped.
                XElement aStudyScript = new XElement("StudyScript",
                                                     new XAttribute("Titel", theStudyTitle),
                                                     new XAttribute("Notfallort", theLocationTitle),
                                                     new XAttribute("Qualifikation", theQualificationTitle),
                                                     new XAttribute("Lateralitaet", theLateralityTitle),
                                                     aStudy.Element("Beschreibung"),
                                                     MedicalRecordProvider.Instance.GetEmergencys(theStudyTitle),
                                                     MedicalRecordProvider.Instance.GetLocations(theLocationTitle),
                                                     theStressFactorTitles.Select(aTitle => new XElement("Belastungsfaktor", aTitle)),
                                                     aStudy.Element("Drehbuch"),
                                                     aStudy.Element("Datenblatt"),
                                                     aStudy.Element("Meldung"),
                                                     new XElement("Massnahmen",
                                                                  aStudy.Elements("Massnahmen").Elements("Massnahme")
                                                                        .Where(aMeasure => aMeasure.Attribute("Qualifikation") == null
                                                                                           || aMeasure.Attribute("Qualifikation").Value == theQualificationTitle)));
                return aStudyScript;
            }
            catch (Exception e)
            {
                // Wraps whatever failed above, so callers need to catch only
                // GarralioToolException.
                throw new GarralioToolException($"Get script data of study '{theStudyTitle}' failed.", e);
            }
        }

        /// <summary>
        /// The study's description, emergency types and data page values.
        /// </summary>
        public XElement GetStudyDataPageData(string theStudyTitle)
        {
            try
            {
                XElement aStudy = MedicalRecordProvider.Instance.GetStudy(theStudyTitle);
                // Unlike the script data, this carries neither locations nor measures, so it needs
                // no qualification or location from the caller.
                return new XElement("StudyDataPage",
                                    new XAttribute("Titel", theStudyTitle),
                                    aStudy.Element("Beschreibung"),
                                    MedicalRecordProvider.Instance.GetEmergencys(theStudyTitle),
                                    aStudy.Element("Datenblatt"));
            }
            catch (Exception e)
            {
                throw new GarralioToolException($"Get data page data of study '{theStudyTitle}' failed.", e);
            }
        }

        #endregion Public Methods ------------

    } // Class
} // Namespace
