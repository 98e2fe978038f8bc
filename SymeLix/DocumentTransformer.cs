/*
 * Turns an XElement into FlowDocument XAML text by running an XSLT stylesheet over it. The named
 * wrappers choose a stylesheet file by name, and the string overload resolves that name under the
 * application root. The FileInfo overload hands the serialized data, the stylesheet path and any
 * XSLT arguments to DocumentTransformerFactory and returns the StringWriter that holds the result.
 */
using System.IO;
using System.Xml.Linq;
using System.Xml.Xsl;

namespace TorneNex.SymeLix
{
    /// <summary>
    /// Transforms document data into FlowDocument XAML with the stylesheets of Data\Xslt.
    /// </summary>
    public class DocumentTransformer
    {
        #region Public Methods ---------------

        public static StringWriter GetSequenceDescriptionXamlStringWriter(XElement theSequenceDescription)
        {
            return GetXamlStringWriter(theSequenceDescription, "SequenceDescription-Xaml.xslt");
        }

        /// <summary>
        /// The scripts or the data pages of a training.
        /// </summary>
        public static StringWriter GetTrainingXamlStringWriter(XElement theTrainingData)
        {
            return GetXamlStringWriter(theTrainingData, "Training-Xaml.xslt");
        }

        public static StringWriter GetXamlStringWriter(XElement theData, string theStylesheetFileName, XsltArgumentList theArguments = null)
        {
            // "Training-Xaml.xslt", for example, resolves to <application
            // root>\Data\Xslt\Training-Xaml.xslt.
            return GetXamlStringWriter(theData, new FileInfo(Path.Combine(PathProvider.Instance.ApplicationRootDirectoryPath, "Data", "Xslt", theStylesheetFileName)), theArguments);
        }

        public static StringWriter GetXamlStringWriter(XElement theData, FileInfo theStylesheet, XsltArgumentList theArguments = null)
        {
            // The data is passed as text through a StringReader; callers read the XAML back with
            // ToString on the returned writer.
            return DocumentTransformerFactory.TransformToWriter(new StringReader(theData.ToString()), theStylesheet.FullName, theArguments, new StringWriter());
        }

        #endregion Public Methods ------------

    } // Class
} // Namespace
