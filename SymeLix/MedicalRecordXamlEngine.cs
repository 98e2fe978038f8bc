using System.Xml.Linq;
using System.Xml.Xsl;

namespace TorneNex.SymeLix
{
    /// <summary>
    /// Turns the data of MedicalRecordFactory, one study's or a collection of several, into XAML
    /// elements of FlowDocuments.
    /// </summary>
    public class MedicalRecordXamlEngine : XamlEngine
    {
        #region Public Methods -------------------------

        public static XElement GetScriptXamlXElement(XElement theStudyScriptData)
        {
            return GetXamlXElement(theStudyScriptData, "StudyScript-Xaml.xslt");
        }

        public static XElement GetDataPageXamlXElement(XElement theStudyDataPageData)
        {
            return GetXamlXElement(theStudyDataPageData, "StudyDataPage-Xaml.xslt");
        }

        public static XElement GetCallSheetXamlXElement(XElement theStudyScriptData)
        {
            return GetXamlXElement(theStudyScriptData, "StudyCallSheet-Xaml.xslt");
        }

        public static XElement GetProcessingXamlXElement(XElement theStudyScriptData)
        {
            return GetXamlXElement(theStudyScriptData, "StudyProcessing-Xaml.xslt");
        }

        /// <summary>
        /// One page of the presentation; its links lead to the other pages.
        /// </summary>
        public static XElement GetPresentationXamlXElement(XElement theStudyScriptData, string thePage)
        {
            XsltArgumentList anArguments = new XsltArgumentList();
            anArguments.AddParam("Page", "", thePage);
            return GetXamlXElement(theStudyScriptData, "StudyPresentation-Xaml.xslt", anArguments);
        }

        #endregion Public Methods ----------------------

    } // Class
} // Namespace
