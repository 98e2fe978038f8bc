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
                                   aSequence => new MedicalRecordFactory().GetStudyDataPageData(Screenplay.GetStudyTitle(aSequence)));
        }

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

        private XElement GetStudyScriptsData(string theName, Training theTraining, string theQualificationTitle)
        {
            return GetTrainingData(theName, theTraining,
                                   aSequence => new MedicalRecordFactory().GetStudyScriptData(Screenplay.GetStudyTitle(aSequence),
                                                                                              Screenplay.GetLocationTitle(aSequence),
                                                                                              theQualificationTitle,
                                                                                              Screenplay.GetLateralityTitle(aSequence),
                                                                                              Screenplay.GetStressFactorsTitles(aSequence)));
        }

        private XElement GetTrainingData(string theName, Training theTraining, Func<XElement, XElement> theStudyRecord)
        {
            try
            {
                return new XElement(theName,
                                    new XAttribute("Titel", theTraining.Title ?? ""),
                                    theTraining.Sequences.Select(aSequence => theStudyRecord(aSequence)));
            }
            catch (Exception e)
            {
                throw new GarralioToolException($"Get {theName} data of training '{theTraining.Title}' failed.", e);
            }
        }

        #endregion Private Methods -----------

    } // Class
} // Namespace
