/*
 * Treats two XElements as equal when their Name attribute values match.
 */
using System.Collections.Generic;
using System.Xml.Linq;

namespace TorneNex.SymeLix
{
    public class NameAttributeEqualityComparer : IEqualityComparer<XElement>
    {
        public bool Equals(XElement theElementA,
                           XElement theElementB)
        {
            // Both elements need a Name attribute; a missing one makes Attribute return null and
            // reading Value throws.
            return theElementA.Attribute("Name").Value ==
                   theElementB.Attribute("Name").Value;
        }

        public int GetHashCode(XElement theElement)
        {
            return theElement.Attribute("Name").Value.GetHashCode();
        }
    } // Class
}
