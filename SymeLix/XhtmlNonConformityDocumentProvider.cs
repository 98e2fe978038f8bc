/*
 * Turns an extended path of the form NonConformity=>kind=>path into an XHTML element. GetDocument
 * splits and checks the path. For the only supported kind, it passes the third part to
 * GetExtendedFileOrDirectoryNotFoundDocument, which loads a template document and writes that path
 * into a marked span.
 */
using System;
using System.IO;
using System.Linq;
using System.Xml.Linq;

namespace TorneNex.SymeLix
{
  public class XhtmlNonConformityDocumentProvider
  {
    /// <summary>
    /// Expects "NonConformity=&gt;&lt;kind&gt;=&gt;&lt;path&gt;". Every failure, including the
    /// format and range errors thrown below, reaches the caller wrapped in a GarralioToolException.
    /// </summary>
    public static XElement GetDocument(string theExtendedDocumentPath)
    {
      try
      {
        // Splitting with None keeps empty parts, so "NonConformity=>=>x" still has three parts,
        // with an empty kind, and ends in the range error. A null argument fails here and is
        // wrapped like the other errors.
        string[] aPathComponents = theExtendedDocumentPath.Split(new[] { "=>" }, StringSplitOptions.None);

        if ((aPathComponents.Length != 3) || (aPathComponents[0] != "NonConformity"))
          throw new FormatException("Wrong Extended Document File Path. Expected format 'NonConformity=><non-conformity>=><document file path>'.");

        if (aPathComponents[1] == "FileOrDirectoryNotFound")
          return GetExtendedFileOrDirectoryNotFoundDocument(aPathComponents[2]);

        throw new ArgumentOutOfRangeException("theExtendedDocumentPath", string.Format("Extended document path non-conformity enumeration value '{0}' not in set {{ 'FileOrDirectoryNotFound' }}.", aPathComponents[1]));
      }
      catch (Exception aException)
      {
        throw new GarralioToolException(string.Format("Load Non-Conformity XHTML Document data file by Extended Document File Path '{0}' failed.", theExtendedDocumentPath), aException);
      }
    }

    public static XElement GetExtendedFileOrDirectoryNotFoundDocument(string theMissingDocumentPath)
    {
      // The template path is relative, so FullName resolves it against the current working
      // directory.
      XElement aDocument = XhtmlDocumentProvider.LoadDocument(new FileInfo(@"Data\Documents\NonConformityHandling\FileOrDirectoryNotFound.xhtml").FullName);

      // Single needs exactly one span with id MissingDocumentPath; zero or several throw
      // InvalidOperationException. Setting Value replaces that span's content with the plain path
      // text.
      aDocument.Descendants(XhtmlDocumentProvider.XhtmlNamespace + "span")
        .Where(aSpan => (aSpan.Attribute("id") != null) && (aSpan.Attribute("id").Value == "MissingDocumentPath")).Single().Value = theMissingDocumentPath;

      return aDocument;
    }
  }
}
