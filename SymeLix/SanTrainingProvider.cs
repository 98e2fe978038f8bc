/*
 * Loads SanTraining.xml from the SanEducation\SanTrainingDrk data folder when its single instance
 * is first requested. Callers pick a section's topics by name, then read each topic's Title and
 * File attributes through the static helpers.
 */
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;

namespace TorneNex.SymeLix
{
    /// <summary>
    /// The sections of the San training, Data\SanEducation\SanTrainingDrk\SanTraining.xml, with their topics.
    /// </summary>
    public class SanTrainingProvider
    {
        #region Singleton

        private static SanTrainingProvider myInstance = null;

        #endregion Singleton

        #region Fields ------------------

        private XElement myData = TitleListProvider.LoadData("SanEducation", "SanTrainingDrk", "SanTraining.xml");

        #endregion Fields ---------------

        #region Construction and Finalization - Singleton Pattern with late construction ----

        private SanTrainingProvider()
        {
        }

        public static SanTrainingProvider Instance
        {
            get
            {
                if (myInstance == null)
                    myInstance = new SanTrainingProvider();
                return myInstance;
            }
        }

        #endregion Construction and Finalization ---------------------------

        #region Properties and Methods -------

        public IEnumerable<XElement> GetSectionTopics(string theSectionName)
        {
            // Sections match on their exact, case-sensitive Name. A section without a Name
            // attribute throws NullReferenceException, an unknown name gives an empty list, and
            // sections sharing a name merge their topics in document order.
            return myData.Elements("Section").Where(aSection => aSection.Attribute("Name").Value == theSectionName).Elements("Topic").ToList();
        }

        public static string GetTopicTitle(XElement theTopic)
        {
            return theTopic.Attribute("Title").Value;
        }

        /// <summary>
        /// The document of a topic that names a Transformer.
        /// </summary>
        public static string GetTopicIdentifier(XElement theTopic)
        {
            // Returns the File attribute's value; like GetTopicTitle, it throws
            // NullReferenceException when the attribute is absent.
            return theTopic.Attribute("File").Value;
        }

        #endregion Properties and Methods ----

    } // Class
} // Namespace
