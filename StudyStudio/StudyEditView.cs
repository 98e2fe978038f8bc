using System.Xml.Linq;

namespace TorneNex.SymeLix
{
    /// <summary>
    /// The editor of a study (Fallbeispiel): a new one from the plain outline, or the named study
    /// of the records.
    /// </summary>
    public class StudyEditView : EditView
    {
        public StudyEditView()
            : base(new XElement("Fallbeispiel", new XAttribute("Titel", ""), new XAttribute("Notfallart", ""),
                                new XElement("Beschreibung", ""),
                                new XElement("Notfallorte", new XElement("Notfallort", new XAttribute("Titel", ""))),
                                new XElement("Drehbuch", new XElement("Anweisung", "")),
                                new XElement("Datenblatt", new XElement("Wert", new XAttribute("Titel", ""), "")),
                                new XElement("Meldung", ""),
                                new XElement("Massnahmen", new XElement("Massnahme", ""))))
        {
        }

        public StudyEditView(string theStudyTitle)
            : base(MedicalRecordProvider.Instance.GetStudy(theStudyTitle))
        {
        }

        public XElement GetStudy()
        {
            return GetMedicalCase("Fallbeispiel");
        }

    } // Class
} // Namespace
