using System;
using System.Windows.Controls;
using System.Windows.Media;
using System.Xml.Linq;

namespace TorneNex.SymeLix
{
    /// <summary>
    /// The editor of a medical case that the definition tab puts into its edit area: the case's
    /// XML, edited as text. The data file attributes the records add are not part of it.
    /// </summary>
    public class EditView : UserControl
    {
        private TextBox myXmlTextBox = new TextBox();

        protected EditView(XElement theMedicalCase)
        {
            XElement aMedicalCase = new XElement(theMedicalCase);
            aMedicalCase.DescendantsAndSelf().Attributes("DataFilePath").Remove();

            myXmlTextBox.Text = aMedicalCase.ToString();
            myXmlTextBox.AcceptsReturn = true;
            myXmlTextBox.AcceptsTab = true;
            myXmlTextBox.FontFamily = new FontFamily("Courier New");
            myXmlTextBox.HorizontalScrollBarVisibility = ScrollBarVisibility.Auto;
            myXmlTextBox.VerticalScrollBarVisibility = ScrollBarVisibility.Auto;
            Content = myXmlTextBox;
        }

        /// <summary>
        /// Text that is no XML or has another root element is no medical case of the scope.
        /// </summary>
        protected XElement GetMedicalCase(string theElementName)
        {
            try
            {
                XElement aMedicalCase = XElement.Parse(myXmlTextBox.Text);
                if (aMedicalCase.Name != theElementName)
                    throw new FormatException($"Root element '{theElementName}' expected, not '{aMedicalCase.Name}'.");
                return aMedicalCase;
            }
            catch (Exception e)
            {
                throw new GarralioToolException($"Read medical case '{theElementName}' from the editor failed.", e);
            }
        }

    } // Class
} // Namespace
