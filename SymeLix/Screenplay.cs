using System.Linq;
using System.Xml.Linq;

namespace TorneNex.SymeLix
{
    /// <summary>
    /// Reads the study parameters of a sequence description.
    /// </summary>
    public class Screenplay
    {
        public static string GetStudyTitle(XElement theSequenceDescription)
        {
            return (string) theSequenceDescription.Element("StoryBook");
        }

        /// <summary>
        /// The scene's location; "allgemein" for none in particular.
        /// </summary>
        public static string GetLocationTitle(XElement theSequenceDescription)
        {
            string aLocationTitle = (string) theSequenceDescription.Element("Location");
            return string.IsNullOrEmpty(aLocationTitle) ? "allgemein" : aLocationTitle;
        }

        public static string GetLateralityTitle(XElement theSequenceDescription)
        {
            return (string) theSequenceDescription.Element("Laterality");
        }

        public static string[] GetStressFactorsTitles(XElement theSequenceDescription)
        {
            return theSequenceDescription.Elements("StressFactors").Elements("StressFactor").Select(aTitle => aTitle.Value).ToArray();
        }
    } // Class
} // Namespace
