using System;
using System.Linq;
using System.Text.RegularExpressions;
using System.Xml.Linq;

namespace TorneNex.SymeLix
{
    /// <summary>
    /// Searches the data of StudyQueryCreator and shows the result as FlowDocument XAML.
    /// </summary>
    public class StudyQueryXamlEngine : XamlEngine
    {
        /// <summary>
        /// The pattern is a regular expression, case aside; "&amp;" joins parts that must all match
        /// the text of a study. Each study found links to its data page; with details, its lines
        /// that match a part follow.
        /// </summary>
        public static string GetQueryXamlDocument(string theQueryPattern, bool theIsDetailed)
        {
            try
            {
                Regex[] aParts = theQueryPattern.Split('&').Select(aPart => new Regex(aPart.Trim(), RegexOptions.IgnoreCase)).ToArray();
                XElement aResult = new XElement("StudyQueryResult", new XAttribute("Pattern", theQueryPattern));
                foreach (XElement aStudy in XElement.Load(StudyQueryCreator.QueryDataFilePath).Elements("Study"))
                {
                    if (aParts.All(aPart => aStudy.Elements("Line").Any(aLine => aPart.IsMatch(aLine.Value))))
                        aResult.Add(new XElement("Study",
                                                 aStudy.Attribute("Titel"),
                                                 theIsDetailed ? aStudy.Elements("Line").Where(aLine => aParts.Any(aPart => aPart.IsMatch(aLine.Value))) : null));
                }
                return DocumentTransformer.GetXamlStringWriter(aResult, "StudyQuery-Xaml.xslt").ToString();
            }
            catch (Exception e)
            {
                throw new GarralioToolException($"Query studies with pattern '{theQueryPattern}' failed.", e);
            }
        }

    } // Class
} // Namespace
