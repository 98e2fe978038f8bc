using System.Xml.Linq;

namespace TorneNex.SymeLix
{
    /// <summary>
    /// The editor of an emergency type (Notfallart): a new one from the plain outline, or the
    /// named one of the records.
    /// </summary>
    public class EmergencyEditView : EditView
    {
        public EmergencyEditView()
            : base(new XElement("Notfallart", new XAttribute("Titel", ""), new XElement("Beschreibung", ""), new XElement("Leitsymptom", "")))
        {
        }

        public EmergencyEditView(string theEmergencyTitle)
            : base(MedicalRecordProvider.Instance.GetEmergency(theEmergencyTitle))
        {
        }

        public XElement GetEmergency()
        {
            return GetMedicalCase("Notfallart");
        }

    } // Class
} // Namespace
