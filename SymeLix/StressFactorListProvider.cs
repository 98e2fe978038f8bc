/*
 * Builds the list items of the stress factors that StressFactorsProvider holds, one StressFactor
 * element for each, with its Title, DisplayClass and IsRequired set to "False".
 */
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;

namespace TorneNex.SymeLix
{
    public class StressFactorListProvider
    {
        /// <summary>
        /// A new list on every read: the windows tick its items in place through IsRequired.
        /// </summary>
        public static List<XElement> TitleItems
        {
            get
            {
                // Each stress factor needs Title and DisplayClass attributes. Because every read
                // makes new items, ticks made on one list do not carry over to the next read.
                return StressFactorsProvider.Instance.StressFactors
                                            .Select(aStressFactor => new XElement("StressFactor",
                                                                                  new XElement("Title", aStressFactor.Attribute("Title").Value),
                                                                                  new XElement("DisplayClass", aStressFactor.Attribute("DisplayClass").Value),
                                                                                  new XElement("IsRequired", "False")))
                                            .ToList();
            }
        }
    } // Class
} // Namespace
