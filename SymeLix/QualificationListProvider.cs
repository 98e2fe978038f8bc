/*
 * Hands out the Qualification items of Qualifications.xml, fetched anew through
 * TitleListProvider.GetTitleItems on each read of TitleItems.
 */
using System.Collections.Generic;
using System.Xml.Linq;

namespace TorneNex.SymeLix
{
    public class QualificationListProvider
    {
        public static List<XElement> TitleItems
        {
            get { return TitleListProvider.GetTitleItems("Qualifications.xml", "Qualification"); }
        }
    } // Class
} // Namespace
