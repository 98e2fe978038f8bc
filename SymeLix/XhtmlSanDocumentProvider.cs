/*
 * Rewrites list items in an XHTML training document so that their span text shows the title of the
 * curriculum entry they refer to. UpgradeDocument looks for li elements that carry data-SANbox or
 * data-SANbuch and runs the matching transform. Each transform looks up the attribute value in XML
 * tables, which are loaded into static properties when the type is first used. SANbox titles get a
 * prefix and a bracketed id, depending on whether the id is listed as a procedure or a study.
 * SANbuch titles get the id put in front. The document is changed in place and also returned.
 */
using System;
using System.Linq;
using System.Text.RegularExpressions;
using System.Xml.Linq;

namespace TorneNex.SymeLix
{
  public class XhtmlSanDocumentProvider : XhtmlDocumentProvider
  {
    /// <summary>
    /// These four tables load during type initialization; if a file is missing or malformed, the
    /// first use of the class throws TypeInitializationException.
    /// </summary>
    private static XElement SanBoxItems { get; set; } = XElement.Load(PathProvider.Instance.ApplicationRootDirectoryPath + @"\Data\SanEducation\SanTrainingDrk\DrkCurriculum\TopicTable.xml");
    private static XElement SanBookItems { get; set; } = XElement.Load(PathProvider.Instance.ApplicationRootDirectoryPath + @"\Data\SanEducation\SanTrainingDrk\DrkCurriculum\ChapterTable.xml");
    private static XElement SanProcedureItems { get; set; } = XElement.Load(PathProvider.Instance.ApplicationRootDirectoryPath + @"\Data\SanEducation\SanTrainingDrk\DrkCurriculum\Procedures.xml");
    private static XElement SanStudyItems { get; set; } = XElement.Load(PathProvider.Instance.ApplicationRootDirectoryPath + @"\Data\SanEducation\SanTrainingDrk\DrkCurriculum\SanBoxStudies.xml");

    internal static XElement UpgradeDocument(XElement theDocument)
    {
      try
      {
        // The Has checks only decide whether a transform runs; each transform filters the items
        // again by the same attribute.
        if (HasSanBoxItems(theDocument))
          TransformSanBoxItems(theDocument);

        if (HasSanBookItems(theDocument))
          TransformSanBookItems(theDocument);

        return theDocument;
      }
      catch (Exception aException)
      {
        // The title in the message is read from head/title directly under the root element.
        throw new GarralioToolException(string.Format("Upgrade XHTML San-Document '{0}' failed: {1}",
          theDocument.Element(XhtmlDocumentProvider.XhtmlNamespace + "head").Element(XhtmlDocumentProvider.XhtmlNamespace + "title").Value,
          aException.Message), aException);
      }
    }

    private static bool HasSanBoxItems(XElement theDocument)
    {
      return theDocument.Descendants(XhtmlDocumentProvider.XhtmlNamespace + "li")
        .Where(aParagraph => aParagraph.Attribute("data-SANbox") != null).Any();
    }

    private static bool HasSanBookItems(XElement theDocument)
    {
      return theDocument.Descendants(XhtmlDocumentProvider.XhtmlNamespace + "li")
        .Where(aParagraph => aParagraph.Attribute("data-SANbuch") != null).Any();
    }

    private static bool IsTopicProcedure(string theTopicId)
    {
      // If the id appears in more than one DrkProcedure, SingleOrDefault throws
      // InvalidOperationException. An entry without ViSanId throws as well. Both propagate into
      // the catch of TransformSanBoxItems.
      return SanProcedureItems.Elements("DrkProcedure")
        .Where(aInstruction => aInstruction.Attribute("ViSanId").Value == theTopicId).SingleOrDefault() != null;
    }

    private static bool IsTopicStudy(string theTopicId)
    {
      return SanStudyItems.Elements("DrkStudy")
        .Where(aInstruction => aInstruction.Attribute("ViSanId").Value == theTopicId).SingleOrDefault() != null;
    }

    private static XElement TransformSanBoxItems(XElement theDocument)
    {
      try
      {
        foreach (XElement aTopicParagraph in theDocument.Descendants(XhtmlDocumentProvider.XhtmlNamespace + "li")
          .Where(aParagraph => aParagraph.Attribute("data-SANbox") != null))
        {          
          string aTopicId = aTopicParagraph.Attribute("data-SANbox").Value;

          // An id with no table entry leaves its item unchanged; if several DrkItem entries share
          // the id, the first one supplies the title.
          var anMatchingItems = SanBoxItems.Elements("DrkItem").Where(aItem => aItem.Attribute("ViSanId").Value == aTopicId).ToList();
          if (anMatchingItems.Count == 0)
            continue;

          string aTopicTitle = anMatchingItems[0].Attribute("Title").Value;
          // Element takes the first XHTML span child. An li without one throws, and the catch
          // aborts the remaining items, while items already rewritten stay changed.
          aTopicParagraph.Element(XhtmlDocumentProvider.XhtmlNamespace + "span").Value = TransformSanBoxItemTitle(aTopicId, aTopicTitle);
        }  

        return theDocument;
      }
      catch (Exception aException)
      {
        // Single requires exactly one title element anywhere in the document.
        throw new GarralioToolException("Update document '" +
          theDocument.Descendants(XhtmlDocumentProvider.XhtmlNamespace + "title").Single().Value +
          "' with SANbox itms failed.", aException);
      }
    }

    private static string TransformSanBoxItemTitle(string theTopicId, string theTopicTitle)
    {
      // The procedure check runs first, so an id listed in both tables gets this form. Example: id
      // P1 with title "Verband: Arm" gives "Praxisanleitung: Verband - Arm [P1]".
      if (IsTopicProcedure(theTopicId))
        return "Praxisanleitung: " + theTopicTitle.Replace(":", " -") + " [" + theTopicId + "]";

      else if (IsTopicStudy(theTopicId))
        return Regex.Replace(theTopicTitle.Replace(": ", " - "), @"^Fallbeispiel", "Fallbeispiel:") + " [" + theTopicId + "]";

      return theTopicTitle + " [" + theTopicId + "]";
    }

    private static XElement TransformSanBookItems(XElement theDocument)
    {
      try
      {
        foreach (XElement aTopicParagraph in theDocument.Descendants(XhtmlDocumentProvider.XhtmlNamespace + "li")
          .Where(aParagraph => aParagraph.Attribute("data-SANbuch") != null))
        {
          string aTopicId = aTopicParagraph.Attribute("data-SANbuch").Value;

          // Entries are matched on SanBuchId; for example, id 3.2 with title Atmung produces the
          // span text "3.2 Atmung".
          var anMatchingItems = SanBookItems.Elements("DrkItem").Where(aItem => aItem.Attribute("SanBuchId").Value == aTopicId).ToList();
          if (anMatchingItems.Count == 0)
            continue;

          string aTopicTitle = anMatchingItems[0].Attribute("Title").Value;
          aTopicParagraph.Element(XhtmlDocumentProvider.XhtmlNamespace + "span").Value = aTopicId + " " + aTopicTitle;
        }

        return theDocument;
      }
      catch (Exception aException)
      {
        throw new GarralioToolException("Update san-document '" +
          theDocument.Descendants(XhtmlDocumentProvider.XhtmlNamespace + "title").Single().Value +
          "' with SANbuch itms failed.", aException);
      }
    }
  }
}
