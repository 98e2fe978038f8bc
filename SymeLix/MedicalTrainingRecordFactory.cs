/*
 * Builds one XML tree per document kind for a whole training by running a record builder over each
 * of theTraining.Sequences. The public methods differ only in the root name and in the two
 * delegates they give GetTrainingData. Scripts, call sheets and processings share the study script
 * data and append each sequence's LocationPatient element, while data pages append nothing.
 */
using System;
using System.Linq;
using System.Xml.Linq;

namespace TorneNex.SymeLix
{
    /// <summary>
    /// Builds the data of a training's documents: one study record a sequence, made by
    /// MedicalRecordFactory from the sequence's parameters.
    /// </summary>
    public class MedicalTrainingRecordFactory
    {
        #region Public Methods ---------------

        public XElement GetTrainingScriptsData(Training theTraining, string theQualificationTitle)
        {
            return GetStudyScriptsData("TrainingScripts", theTraining, theQualificationTitle);
        }

        public XElement GetTrainingDataPagesData(Training theTraining)
        {
            return GetTrainingData("TrainingDataPages", theTraining,
                                   aSequence => new MedicalRecordFactory().GetStudyDataPageData(Screenplay.GetStudyTitle(aSequence)),
                                   aSequence => null);
        }

        /// <summary>
        /// Only the root name, "TrainingCallSheets", separates this data from
        /// GetTrainingScriptsData; processings differ in the same way.
        /// </summary>
        public XElement GetTrainingCallSheetsData(Training theTraining, string theQualificationTitle)
        {
            return GetStudyScriptsData("TrainingCallSheets", theTraining, theQualificationTitle);
        }

        public XElement GetTrainingProcessingsData(Training theTraining, string theQualificationTitle)
        {
            return GetStudyScriptsData("TrainingProcessings", theTraining, theQualificationTitle);
        }

        #endregion Public Methods ------------

        #region Private Methods --------------

        /// <summary>
        /// For each sequence, a fresh MedicalRecordFactory builds study script data from the titles
        /// Screenplay reads out of it, with one qualification title for all sequences. The
        /// sequence's LocationPatient element, if there is one, is then added to that record.
        /// </summary>
        private XElement GetStudyScriptsData(string theName, Training theTraining, string theQualificationTitle)
        {
            return GetTrainingData(theName, theTraining,
                                   aSequence => new MedicalRecordFactory().GetStudyScriptData(Screenplay.GetStudyTitle(aSequence),
                                                                                              Screenplay.GetLocationTitle(aSequence),
                                                                                              theQualificationTitle,
                                                                                              Screenplay.GetLateralityTitle(aSequence),
                                                                                              Screenplay.GetStressFactorsTitles(aSequence)),
                                   aSequence => aSequence.Element("LocationPatient"));
        }

        /// <summary>
        /// An exercise's location scene leads the records, and each record carries its actor's
        /// patient location.
        /// </summary>
        private XElement GetTrainingData(string theName, Training theTraining, Func<XElement, XElement> theStudyRecord, Func<XElement, XElement> theSequenceAddition)
        {
            try
            {
                // The XElement constructor enumerates the lazy Select at once, so an exception
                // from a delegate or a sequence is raised inside this try. A null title becomes an
                // empty Titel attribute, and a training that is not an Exercise adds a null
                // location scene, which XElement skips.
                return new XElement(theName,
                                    new XAttribute("Titel", theTraining.Title ?? ""),
                                    (theTraining as Exercise)?.LocationScene,
                                    theTraining.Sequences.Select(aSequence => AddToRecord(theStudyRecord(aSequence), theSequenceAddition(aSequence))));
            }
            catch (Exception e)
            {
                throw new GarralioToolException($"Get {theName} data of training '{theTraining.Title}' failed.", e);
            }
        }

        /// <summary>
        /// Adds to the record itself and returns that record; a null addition, as from data pages
        /// or from a sequence without LocationPatient, adds nothing.
        /// </summary>
        private static XElement AddToRecord(XElement theRecord, XElement theAddition)
        {
            theRecord.Add(theAddition);
            return theRecord;
        }

        #endregion Private Methods -----------

    } // Class
} // Namespace
