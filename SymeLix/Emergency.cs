using System.Collections.Generic;
using System.Xml.Linq;

namespace TorneNex.SymeLix
{
    /// <summary>
    /// The checks of an emergency type (Notfallart), as those of a Study.
    /// </summary>
    public class Emergency
    {
        /// <summary>
        /// A new emergency type and a changed copy need a title that no emergency type has yet.
        /// </summary>
        public static IEnumerable<XElement> Inspect(XElement theEmergency, string theEditMode)
        {
            return Study.InspectTitle(theEmergency, theEditMode, "Eine Notfallart", MedicalRecordProvider.Instance.IsEmergencyTitle);
        }

        /// <summary>
        /// Title and description are required.
        /// </summary>
        public static IEnumerable<XElement> Validate(XElement theEmergency)
        {
            return Study.ValidateCase(theEmergency);
        }

    } // Class
} // Namespace
