/*
 * Reduces the documents images data to the image entries whose titles conflict across their uses.
 * NumberOfImages is recorded before any filtering. Successive passes then drop images whose file
 * is missing, that have no Documents, that are used in supplement, XSLT or source-code documents,
 * or that appear in only one image tag. A final pass drops those whose img titles all agree.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;

namespace TorneNex.SymeLix
{
  /// <summary>
  /// Provides the head part of the documents images data structure. The omputation of the entity is reduced
  /// to the data neccessary to find the corectness of image titles.
  /// </summary>
  public class DocumentsImagesTitleProvider
  {
    public XElement CreateDocumentsImagesData()
    {
      try
      {
        XElement aDocumentsImagesData = (new DocumentsImagesDataProvider()).CreateDocumentsImagesData();
        aDocumentsImagesData.Add(new XAttribute("NumberOfImages",
          aDocumentsImagesData.Elements("ImageData").Count().ToString()));
        aDocumentsImagesData.Elements("ImageData")
          .Where(aItem=>aItem.Element("File").Attribute("FileExists").Value == "False")
          .Remove();
        // This pass must run before the following ones, which read Element("Documents") without a
        // null check.
        aDocumentsImagesData.Elements("ImageData")
          .Where(aItem=>aItem.Element("Documents") == null)
          .Remove();
        aDocumentsImagesData.Elements("ImageData")
          .Where(aItem=>aItem.Element("Documents").Element("Supplement") != null)
          .Remove();
        aDocumentsImagesData.Elements("ImageData")
          .Where(aItem=>aItem.Element("Documents").Element("XsltCode") != null)
          .Remove();
        aDocumentsImagesData.Elements("ImageData")
          .Where(aItem=>aItem.Element("Documents").Element("SourceCode") != null)
          .Remove();
        aDocumentsImagesData.Elements("ImageData")
          .Where(aItem=>aItem.Descendants("ImageTag").Count() == 1)
          .Remove();
        aDocumentsImagesData.Elements("ImageData")
          .Where(aItem=>AreImgTitlesEqual(aItem))
          .Remove();
        return aDocumentsImagesData;
      }
      catch (Exception aException)
      {
        throw new GarralioToolException("Get documents images data failed.", aException);
      }
    }

    private bool AreImgTitlesEqual(XElement theImageData)
    {
      // A missing title attribute casts to null and counts as its own value. Titles "Pump", "Pump"
      // and none therefore give two distinct entries, and the image stays in the result.
      List<string> anImgTitles =
        theImageData.Descendants(XhtmlDocumentProvider.XhtmlNamespace + "img")
          .Select(aImgTag => (string)aImgTag.Attribute("title")).Distinct().ToList();
      return (anImgTitles.Count() <= 1);
    }

  }
}
