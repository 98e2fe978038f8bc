/*
 * Builds an XML report of every image referenced by the XHTML files below the application's Data
 * directory, searching all subdirectories. Each img element with a src attribute is resolved
 * against its document's directory. The tags are then grouped by image path in sorted order and,
 * within each image, by document. Any failure while scanning or loading is wrapped in a
 * GarralioToolException.
 */
using System;
using System.IO;
using System.Linq;
using System.Xml.Linq;

namespace TorneNex.SymeLix
{
    /// <summary>
    /// The images that the XHTML documents below Data show: one ImageData an image, with its File
    /// and the Documents that show it, each with its img tags inside ImageTag elements. A document
    /// below Data\Supplements is a Supplement.
    /// </summary>
    public class DocumentsImagesDataProvider
    {
        public XElement CreateDocumentsImagesData()
        {
            try
            {
                string aDataDirectoryPath = Path.Combine(PathProvider.Instance.ApplicationRootDirectoryPath, "Data");
                string aSupplementsDirectoryPath = Path.Combine(aDataDirectoryPath, "Supplements");
                // The query is lazy: files are read only when the grouping below enumerates it,
                // which still happens inside the try block.
                var anImageTags = from aFilePath in Directory.GetFiles(aDataDirectoryPath, "*.xhtml", SearchOption.AllDirectories)
                                  from anImg in XElement.Load(aFilePath).Descendants(XhtmlDocumentProvider.XhtmlNamespace + "img")
                                  where anImg.Attribute("src") != null
                                  select new
                                  {
                                      // For document Data\Guide\a.xhtml and src "img\x.png", the
                                      // image path becomes the full path of Data\Guide\img\x.png.
                                      // GetFullPath also removes ".." segments, so different
                                      // spellings of the same file group together.
                                      DocumentFilePath = aFilePath,
                                      ImageFilePath = Path.GetFullPath(Path.Combine(Path.GetDirectoryName(aFilePath), anImg.Attribute("src").Value.Replace('\\', '/'))),
                                      Img = anImg
                                  };

                // FileExists records whether the resolved file exists when the report is built. A
                // document counts as a Supplement when its path starts with the Supplements
                // directory path, as a plain string prefix test.
                return new XElement("DocumentsImagesData",
                                    anImageTags.GroupBy(aTag => aTag.ImageFilePath)
                                               .OrderBy(anImage => anImage.Key)
                                               .Select(anImage => new XElement("ImageData",
                                                                               new XElement("File",
                                                                                            new XAttribute("FilePath", anImage.Key),
                                                                                            new XAttribute("FileExists", File.Exists(anImage.Key) ? "True" : "False")),
                                                                               new XElement("Documents",
                                                                                            anImage.GroupBy(aTag => aTag.DocumentFilePath)
                                                                                                   .Select(aDocument => new XElement(aDocument.Key.StartsWith(aSupplementsDirectoryPath) ? "Supplement" : "Document",
                                                                                                                                     new XAttribute("FilePath", aDocument.Key),
                                                                                                                                     aDocument.Select(aTag => new XElement("ImageTag", aTag.Img))))))));
            }
            catch (Exception e)
            {
                // The original exception is kept as the inner exception.
                throw new GarralioToolException("Create documents images data failed.", e);
            }
        }
    } // Class
} // Namespace
