/*
 * Runs an XSLT stylesheet over XML supplied as a StringReader and writes the result either to a
 * file, whose full path is returned, or into a StringWriter supplied by the caller. Both methods
 * compile the stylesheet on every call with the document() function enabled and script disabled.
 * They ignore DTDs in the input and take writer settings from the stylesheet's own output
 * declaration. Any failure is rethrown as GarralioToolException naming the stylesheet.
 */
using System;
using System.Xml;
using System.Xml.XPath;
using System.Xml.Xsl;
using System.IO;
using System.Xml.Schema;

namespace TorneNex.SymeLix
{
  /// <summary>
  /// Transforms the accessed documents to output documents using the configured XSLT files.
  /// </summary>
  public class DocumentTransformerFactory
  {
    public static string TransformToFile(StringReader theReader, string theXslFilePath, XsltArgumentList theXslArguments, string theResultFilePath)
    {
      try
      {
        XmlUrlResolver anUriResolver = new XmlUrlResolver();

        XslCompiledTransform aXslTransform = new XslCompiledTransform();
        // The first argument enables the XSLT document() function; the second keeps embedded
        // script blocks disabled.
        XsltSettings aSettings = new XsltSettings(true, false);
        aXslTransform.Load(theXslFilePath, aSettings, anUriResolver);

        XmlReaderSettings aReaderSettings = new XmlReaderSettings();
        // Closing the XmlReader therefore also closes the StringReader passed in, so the caller
        // cannot reuse it afterwards.
        aReaderSettings.CloseInput = true;
        aReaderSettings.DtdProcessing = DtdProcessing.Ignore;

        // Using the compiled stylesheet's OutputSettings lets its xsl:output element decide
        // encoding, indentation and output method.
        XmlWriterSettings aWriterSettings = aXslTransform.OutputSettings;

        using (XmlReader aReader = XmlReader.Create(theReader, aReaderSettings))
        using (XmlWriter aWriter = XmlWriter.Create(theResultFilePath, aWriterSettings))
        {
          aXslTransform.Transform(aReader, theXslArguments, aWriter, anUriResolver);
          aReader.Close();
          aWriter.Close();
        }

        return (new FileInfo(theResultFilePath)).FullName;
      }
      catch (Exception e)
      {
        throw new GarralioToolException(string.Format(
          "Transform XAML data by style sheet '{0}' to file '{1}' failed.", theXslFilePath, theResultFilePath), e);
      }
    }

    public static StringWriter TransformToWriter(StringReader theReader, string theXslFilePath, XsltArgumentList theXslArguments, StringWriter theWriter)
    {
      try
      {
        XmlUrlResolver anUriResolver = new XmlUrlResolver();

        XslCompiledTransform aXslTransform = new XslCompiledTransform();
        XsltSettings aSettings = new XsltSettings(true, false);
        aXslTransform.Load(theXslFilePath, aSettings, anUriResolver);

        XmlReaderSettings aReaderSettings = new XmlReaderSettings();
        aReaderSettings.CloseInput = true;
        aReaderSettings.DtdProcessing = DtdProcessing.Ignore;

        XmlWriterSettings aWriterSettings = aXslTransform.OutputSettings;

        XmlReader aReader = XmlReader.Create(theReader, aReaderSettings);
        XmlWriter aWriter = XmlWriter.Create(theWriter, aWriterSettings);

        aXslTransform.Transform(aReader, theXslArguments, aWriter, anUriResolver);
        aReader.Close();
        // Closing flushes the XmlWriter, so the StringWriter holds the complete result before it
        // is debug-written and returned.
        aWriter.Close();

        DebugWriteXamlFile(theWriter);

        // The same StringWriter instance is returned, so the result is appended after any text it
        // already contained.
        return theWriter;
      }
      catch (Exception e)
      {
        throw new GarralioToolException(string.Format(
          "Transform XAML data by style sheet '{0}' to string writer failed.",
          theXslFilePath), e);
      }
    }

    /// <summary>
    /// The transformed document is written to <code>DebugXamlFile.xaml</code> if that file already exists.
    /// </summary>
    private static void DebugWriteXamlFile(StringWriter theWriter)
    {
      if(File.Exists(@"D:\tmp\DebugXamlFile.xaml"))
        File.WriteAllText(@"D:\tmp\DebugXamlFile.xaml", theWriter.ToString());
    }
  }
}
