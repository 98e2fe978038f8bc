/*
 * Turns the sequences of one training into numbered list items, marking each one whose study the
 * records do not know.
 */
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;

namespace TorneNex.SymeLix
{
    public class TrainingSequenceListProvider
    {
        private readonly Training myTraining;

        public TrainingSequenceListProvider(Training theTraining)
        {
            myTraining = theTraining;
        }

        /// <summary>
        /// One item a sequence; Type "Error" for one whose study the records do not hold.
        /// </summary>
        public List<XElement> TitleItems
        {
            get
            {
                // The title is the 1-based position followed by the StoryBook. For example, the
                // third sequence gives "3. " plus its title, and a missing StoryBook leaves just
                // "3. ".
                return myTraining.Sequences
                                 .Select((aSequence, anIndex) => new XElement("Sequence",
                                                                              new XAttribute("Type", Training.IsSequenceApplicable(aSequence) ? aSequence.Name.LocalName : "Error"),
                                                                              new XElement("Title", $"{anIndex + 1}. {(string) aSequence.Element("StoryBook")}")))
                                 .ToList();
            }
        }
    } // Class
} // Namespace
