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
      get { return this.GetDocumentTitleConformityData(); }
    }

    private XElement GetDocumentTitleConformityData()
    {
      try
      {
        XElement aConformityData = new XElement((XName)"ConformityData");
        // Only topic-level identifiers that point to an XHTML file are checked. The result is
        // sorted by Title.
        IList<XElement> anIdentifiers =
          TextIdentifierProvider.Instance.Identifiers
            .Where<XElement>(aItem => aItem.Attribute((XName)"DocumentLevel").Value == "Topic" &&
              aItem.Attribute((XName)"UniformDocumentIdentifier").Value.StartsWith("XhtmlFilePath::"))
            .OrderBy<XElement, string>(aItem => aItem.Attribute((XName)"Title").Value)                
            .ToList();
        foreach (XElement anIdentifier in anIdentifiers)
        {
          // The prefix is stripped and the rest resolved against the working directory. Documents
          // whose file is missing are skipped without notice.
          if (!File.Exists(new FileInfo(anIdentifier.Attribute((XName)"UniformDocumentIdentifier").Value.Replace("XhtmlFilePath::", "")).FullName))
            continue;
          aConformityData.Add((object)this.GetDocumentData(anIdentifier));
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
      XElement aDocumentData = new XElement((XName)"Document");
      this.FillDocumentData(aDocumentData, theDocumentTextIdentifier);
      // The status must follow the fill because it reads the Title elements just added.
      this.SetDocumentDataStatus(aDocumentData);
      return aDocumentData;
    }

    private void FillDocumentData(
      XElement theDocumentData, XElement theDocumentTextIdentifier)
    {
      string aFilePath = new FileInfo(theDocumentTextIdentifier.Attribute((XName)"UniformDocumentIdentifier").Value.Replace("XhtmlFilePath::", "")).FullName;

      try
      {
        XElement aDocumentElement = XElement.Load(aFilePath);
        theDocumentData.Add((object) new XElement((XName) "FilePath", (object) aFilePath));
        theDocumentData.Add((object) this.FillDocumentDataTitles(theDocumentTextIdentifier, aDocumentElement));
      }
      catch (Exception theException)
      {
        GarralioToolException aGarralioToolException = new GarralioToolException("Fill document data of document " + aFilePath + " failed.", theException);
        throw aGarralioToolException;
      }
    }

    private void SetDocumentDataStatus(XElement theDocumentData)
    {
      theDocumentData.Add((object)new XAttribute((XName)"DocumentDataStatus", (object)this.GetDocumentDataStatus(theDocumentData)));
    }

    private string GetDocumentDataStatus(XElement theDocumentData)
    {
      // FillDocumentDataTitles always adds exactly four Title elements in this order: identifier
      // Title, XHTML title, h1 span, identifier DisplayTitle.
      string[] strArray = theDocumentData.Descendants((XName)"Title").Select<XElement, string>((Func<XElement, string>)(aTitle => aTitle.Value)).ToArray<string>();
      if (strArray[0] != strArray[1])
        return "disagree";
      if (strArray[1] != strArray[2])
        return "disagree";
      // For example, Title "A1: Recovery position" with DisplayTitle " Recovery position" passes.
      // Leading spaces of DisplayTitle are ignored.
      if (!strArray[0].EndsWith(strArray[3].TrimStart(new char[1] {' '})))
        return "disagree";
      return "agree";
    }

    private XElement FillDocumentDataTitles(XElement theDocumentTextIdentifier, XElement theXhtmlDocument)
    {
      XElement aTitles = new XElement((XName)"Titles");
      aTitles.Add((object)new XElement((XName)"Title",
        new XAttribute((XName)"DisplayName", (object)"Text Identifier attribute 'Title'"),
        theDocumentTextIdentifier.Attribute((XName)"Title").Value));
      aTitles.Add((object)new XElement((XName)"Title",
        new XAttribute((XName)"DisplayName", (object)"XHTLM Document element 'title'"),
        theXhtmlDocument.Descendants(XhtmlDocumentProvider.XhtmlNamespace + "title").Single<XElement>().Value));
      aTitles.Add((object)new XElement((XName)"Title",
        new XAttribute((XName)"DisplayName", (object)"XHTLM Document element 'h1'"),
        theXhtmlDocument.Descendants(XhtmlDocumentProvider.XhtmlNamespace + "h1").Single<XElement>()
          .Element(XhtmlDocumentProvider.XhtmlNamespace + "span").Value));
      aTitles.Add((object)new XElement((XName)"Title",
        new XAttribute((XName)"DisplayName", (object)"Text Identifier attribute 'DisplayTitle'"),
        theDocumentTextIdentifier.Attribute((XName)"DisplayTitle").Value));
      return aTitles;
    }
  }
}
