/*
 * Builds the XAML of one study's script or data page in two steps. A fresh MedicalRecordFactory
 * first turns titles into study data, and then the inherited MedicalRecordXamlEngine methods
 * transform that data with the matching stylesheet.
 */
using System.Xml.Linq;

namespace TorneNex.SymeLix
{
    /// <summary>
    /// The documents of one study of the medical records as XAML elements.
    /// </summary>
    public class MedicalStudyRecordXamlEngine : MedicalRecordXamlEngine
    {
        #region Public Methods -------------------------

        /// <summary>
        /// The location, qualification, laterality and stress factor titles go unchanged to
        /// GetStudyScriptData, and the result runs through StudyScript-Xaml.xslt via
        /// GetScriptXamlXElement.
        /// </summary>
        public static XElement GetStudyScriptXamlXElement(string theStudyTitle,
                                                          string theLocationTitle,
                                                          string theQualificationTitle,
                                                          string theLateralityTitle,
                                                          string[] theStressFactorTitles)
        {
            return GetScriptXamlXElement(new MedicalRecordFactory().GetStudyScriptData(theStudyTitle, theLocationTitle, theQualificationTitle,
                                                                                       theLateralityTitle, theStressFactorTitles));
        }

        /// <summary>
        /// Only the study title is needed here; the data page data runs through
        /// StudyDataPage-Xaml.xslt.
        /// </summary>
        public static XElement GetStudyDataPageXamlXElement(string theStudyTitle)
        {
            return GetDataPageXamlXElement(new MedicalRecordFactory().GetStudyDataPageData(theStudyTitle));
        }

        #endregion Public Methods ----------------------

    } // Class
} // Namespace
