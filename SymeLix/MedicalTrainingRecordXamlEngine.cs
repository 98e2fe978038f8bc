/*
 * Turns training data into XAML element trees for scripts, data pages, call sheets and
 * processings. Each public method creates a new MedicalTrainingRecordFactory and asks it for a
 * data XElement for the training. Scripts and data pages pass through
 * DocumentTransformer.GetTrainingXamlStringWriter and are parsed back into an element. They then
 * get the training's remarks when it names an information file. Call sheets and processings go to
 * GetCallSheetXamlXElement and GetProcessingXamlXElement and get no remarks.
 */
using System.Xml.Linq;

namespace TorneNex.SymeLix
{
    public class MedicalTrainingRecordXamlEngine : MedicalRecordXamlEngine
    {
        #region Public Methods -------------------------

        public static XElement GetTrainingScriptsXamlXElement(Training theTraining,
                                                            string theQualificationTitle)
        {
            // The factory returns an XElement, so this call binds to the private one-parameter
            // overload, not back to this method.
            XElement aTrainingScripts = GetTrainingScriptsXamlXElement(new MedicalTrainingRecordFactory().GetTrainingScriptsData(theTraining,
                                                                                                                                  theQualificationTitle));
            // With no information file the transformed XAML is returned as it is; otherwise the
            // caller receives whatever AddRemarksToXamlData returns for it.
            if (theTraining.InformationFilePath == null)
                return aTrainingScripts;

            return theTraining.AddRemarksToXamlData(aTrainingScripts);
        }

        public static XElement GetTrainingDataPagesXamlXElement(Training theTraining)
        {
            XElement aTrainingDataPages = GetTrainingDataPagesXamlXElement(new MedicalTrainingRecordFactory().GetTrainingDataPagesData(theTraining));
            if (theTraining.InformationFilePath == null)
                return aTrainingDataPages;

            return theTraining.AddRemarksToXamlData(aTrainingDataPages);
        }

        public static XElement GetTrainingCallSheetsXamlXElement(Training theTraining,
                                                               string theQualificationTitle)
        {
            // Unlike scripts and data pages, no remarks step applies here, even when the training
            // names an information file.
            return GetCallSheetXamlXElement(new MedicalTrainingRecordFactory().GetTrainingCallSheetsData(theTraining,
                                                                                                         theQualificationTitle));
        }

        public static XElement GetTrainingProcessingsXamlXElement(Training theTraining,
                                                            string theQualificationTitle)
        {
            return GetProcessingXamlXElement(new MedicalTrainingRecordFactory().GetTrainingProcessingsData(theTraining,
                                                                                                           theQualificationTitle));
        }

        #endregion Public Methods ----------------------

        #region Private Methods --------------------

        private static XElement GetTrainingScriptsXamlXElement(
                                            XElement theTrainingScriptsData)
        {
            // The transformer produces XAML text, and parsing it gives a fresh element tree; text
            // that is not well-formed XML makes XElement.Parse throw here.
            return XElement.Parse(DocumentTransformer.GetTrainingXamlStringWriter(theTrainingScriptsData).ToString());
        }

        private static string GetTrainingScriptsXamlString(XElement theTrainingScriptsData)
        {
            return DocumentTransformer.GetTrainingXamlStringWriter(theTrainingScriptsData).ToString();
        }

        private static XElement GetTrainingDataPagesXamlXElement(
                                                   XElement theTrainingDataPagesData)
        {
            return XElement.Parse(DocumentTransformer.GetTrainingXamlStringWriter(theTrainingDataPagesData).ToString());
        }

        private static string GetTrainingDataPagesXamlString(XElement theTrainingDataPagesData)
        {
            return DocumentTransformer.GetTrainingXamlStringWriter(theTrainingDataPagesData).ToString();
        }

        #endregion Private Methods ------------------

    } // Class
}
