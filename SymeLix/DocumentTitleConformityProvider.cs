/*
 * Builds an XML report that checks each topic document for agreement between four titles: the
 * Title and DisplayTitle attributes of its text identifier, and the title element and h1 span of
 * its XHTML file. Identifiers come from TextIdentifierProvider. Only topic-level ones that point
 * at an XHTML file path are kept, they are sorted by Title, and any whose file is missing is
 * skipped. Each remaining identifier becomes a Document element holding FilePath and a Titles list
 * in a fixed order. A DocumentDataStatus attribute is then computed by reading that list by
 * position.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.IO;
using System.Xml.Linq;
using TorneNex;
using TorneNex.SymeLix;

namespace TorneNex.SymeLix
{
  /// <summary>
  /// Provides the document title conformity data.
  /// </summary>
  public class DocumentTitleConformityProvider
  {
    public XElement DocumentTitleConformityData
    {
      // The report is rebuilt on every read, so it reflects the current identifiers and files, and
      // two reads give two independent trees.
      get { return this.GetDocumentTitleConformityData(); }
    }

    private XElement GetDocumentTitleConformityData()
    {
      try
      {
        XElement aConformityData = new XElement("ConformityData");
        // Attribute(...).Value is read without a null check, so an identifier lacking
        // DocumentLevel, UniformDocumentIdentifier or Title makes the whole report fail through
        // the catch below.
        IList<XElement> anIdentifiers =
          TextIdentifierProvider.Instance.Identifiers
            .Where(aItem => aItem.Attribute("DocumentLevel").Value == "Topic" &&
              aItem.Attribute("UniformDocumentIdentifier").Value.StartsWith("XhtmlFilePath::"))
            .OrderBy(aItem => aItem.Attribute("Title").Value)
            .ToList();
        foreach (XElement anIdentifier in anIdentifiers)
        {
          // The prefix is stripped and the rest resolved with FileInfo, so a relative path is
          // taken against the current directory; FillDocumentData repeats the same resolution.
          if (!File.Exists(new FileInfo(anIdentifier.Attribute("UniformDocumentIdentifier").Value.Replace("XhtmlFilePath::", "")).FullName))
            continue;
          aConformityData.Add(this.GetDocumentData(anIdentifier));
        }
        return aConformityData;
      }
      catch (Exception theException)
      {
        throw new GarralioToolException("Get document title conformity data failed.", theException);
      }
    }

    private XElement GetDocumentData(XElement theDocumentTextIdentifier)
    {
      XElement aDocumentData = new XElement("Document");
      this.FillDocumentData(aDocumentData, theDocumentTextIdentifier);
      this.SetDocumentDataStatus(aDocumentData);
      return aDocumentData;
    }

    private void FillDocumentData(
      XElement theDocumentData, XElement theDocumentTextIdentifier)
    {
      string aFilePath = new FileInfo(theDocumentTextIdentifier.Attribute("UniformDocumentIdentifier").Value.Replace("XhtmlFilePath::", "")).FullName;

      try
      {
        XElement aDocumentElement = XElement.Load(aFilePath);
        theDocumentData.Add(new XElement("FilePath", aFilePath));
        theDocumentData.Add(this.FillDocumentDataTitles(theDocumentTextIdentifier, aDocumentElement));
      }
      catch (Exception theException)
      {
        throw new GarralioToolException("Fill document data of document " + aFilePath + " failed.", theException);
      }
    }

    private void SetDocumentDataStatus(XElement theDocumentData)
    {
      theDocumentData.Add(new XAttribute("DocumentDataStatus", this.GetDocumentDataStatus(theDocumentData)));
    }

    private string GetDocumentDataStatus(XElement theDocumentData)
    {
      // The positions follow the order in which FillDocumentDataTitles adds the titles: 0
      // identifier Title, 1 XHTML title, 2 h1 span, 3 DisplayTitle. For example, Title "12: Pump"
      // with DisplayTitle " Pump" passes the last test because the trimmed "Pump" ends the title.
      string[] aTitles = theDocumentData.Descendants("Title").Select(aTitle => aTitle.Value).ToArray();
      if (aTitles[0] != aTitles[1])
        return "disagree";
      if (aTitles[1] != aTitles[2])
        return "disagree";
      if (!aTitles[0].EndsWith(aTitles[3].TrimStart(' ')))
        return "disagree";
      return "agree";
    }

    private XElement FillDocumentDataTitles(XElement theDocumentTextIdentifier, XElement theXhtmlDocument)
    {
      XElement aTitles = new XElement("Titles");
      aTitles.Add(new XElement("Title",
        new XAttribute("DisplayName", "Text Identifier attribute 'Title'"),
        theDocumentTextIdentifier.Attribute("Title").Value));
      aTitles.Add(new XElement("Title",
        new XAttribute("DisplayName", "XHTLM Document element 'title'"),
        theXhtmlDocument.Descendants(XhtmlDocumentProvider.XhtmlNamespace + "title").Single().Value));
      aTitles.Add(new XElement("Title",
        new XAttribute("DisplayName", "XHTLM Document element 'h1'"),
        theXhtmlDocument.Descendants(XhtmlDocumentProvider.XhtmlNamespace + "h1").Single()
          .Element(XhtmlDocumentProvider.XhtmlNamespace + "span").Value));
      aTitles.Add(new XElement("Title",
        new XAttribute("DisplayName", "Text Identifier attribute 'DisplayTitle'"),
        theDocumentTextIdentifier.Attribute("DisplayTitle").Value));
      return aTitles;
    }
  }
}
