/*
 * Hands out the Laterality items of Lateralities.xml, fetched anew through
 * TitleListProvider.GetTitleItems on each read of TitleItems.
 */
using System.Collections.Generic;
using System.Xml.Linq;

namespace TorneNex.SymeLix
{
    public class LateralityListProvider
    {
        public static List<XElement> TitleItems
        {
            get { return TitleListProvider.GetTitleItems("Lateralities.xml", "Laterality"); }
        }
    } // Class
} // Namespace
