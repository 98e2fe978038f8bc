/*
 * Turns a free-text title into one PascalCase token of ASCII letters and digits; for example
 * 'Herz-Lungen/Wiederbelebung' becomes 'HerzLungenWiederbelebung'.
 */
using System.Text.RegularExpressions;

namespace TorneNex.SymeLix
{
    internal class NameGenerator
    {
        #region Static Public Methods --------------

        public static string GetName(string theTitle)
        {
            string aCandidate = theTitle;
            aCandidate = Regex.Replace(aCandidate, @"[/\-,]", " ");
            // Umlauts are spelled out before the next step strips every other non-ASCII character,
            // so 'Über Maß' ends as 'UeberMass' rather than 'BerMa'.
            aCandidate = Regex.Replace(aCandidate, "[äöüßÄÖÜ]", new MatchEvaluator(UmlautMatch));
            aCandidate = Regex.Replace(aCandidate, @"[^ a-zA-Z0-9]", "");
            aCandidate = aCandidate.ToLower();
            // Runs after ToLower, so only the first character of each word ends up upper case; a
            // digit at a word start passes through unchanged.
            aCandidate = Regex.Replace(aCandidate, @"\b\w", new MatchEvaluator(UpperCaseMatch));
            aCandidate = aCandidate.Replace(" ", "");
            return aCandidate;
        }

        #endregion Static Public Methods -----------

        #region Private Methods --------------------

        private static string UpperCaseMatch(Match theMatch)
        {
            return theMatch.Value.ToUpper();
        }

        private static string UmlautMatch(Match theMatch)
        {
            // Only the seven characters of the calling pattern reach this method, so the final
            // branch handles 'Ü'.
            if (theMatch.Value == "ä")
                return "ae";
            else if (theMatch.Value == "ö")
                return "oe";
            else if (theMatch.Value == "ü")
                return "ue";
            else if (theMatch.Value == "ß")
                return "ss";
            else if (theMatch.Value == "Ä")
                return "Ae";
            else if (theMatch.Value == "Ö")
                return "Oe";
            else
                return "Ue";
        }

        #endregion Private Methods -----------------

    } // class
} // Namespace
