/*
 * Renders an XML file or element as a WPF FlowDocument, or as the XAML string of that
 * FlowDocument. The public methods delegate to TransformDocument or TransformXElement and wrap
 * failures in GarralioToolException. TransformXElement first tries a colored rendering, built by
 * parsing XmlDyer output as XAML. If that throws, it falls back to a plain monospaced rendering
 * with one paragraph per text line.
 */
using Garralio.Xml;
using System.Windows.Documents;
using System.Windows.Markup;
using System.Windows.Media;
using System;
using System.Xml.Linq;
using System.Windows;

namespace TorneNex.SymeLix
{
  internal class XmlDocumentXamlEngine : XamlEngine
  {
    public static string GetDocumentXamlString(string theDocumentPath)
    {
      try
      {
        // XamlWriter.Save serializes the FlowDocument object tree that the transform built.
        return XamlWriter.Save(TransformDocument(theDocumentPath));
      }
      catch (Exception aException)
      {
        throw new GarralioToolException(string.Format("Transform document '{0}' from XML to XAML failed.", theDocumentPath), aException);
      }
    }

    public static FlowDocument GetDocumentFlowDocument(string theDocumentPath)
    {
      try
      {
        return TransformDocument(theDocumentPath);
      }
      catch (Exception aException)
      {
        throw new GarralioToolException(string.Format("Transform document '{0}' from XML to FlowDocument failed.", theDocumentPath), aException);
      }
    }

    public static string GetXElementXamlString(XElement theXElement)
    {
      try
      {
        return XamlWriter.Save(TransformXElement(theXElement));
      }
      catch (Exception aException)
      {
        throw new GarralioToolException("Transform XElement to XAML failed.", aException);
      }
    }

    public static FlowDocument GetXElementFlowDocument(XElement theXElement)
    {
      try
      {
        return TransformXElement(theXElement);
      }
      catch (Exception aException)
      {
        throw new GarralioToolException("Transform XElement to FlowDocument failed.", aException);
      }
    }

    private static FlowDocument TransformDocument(string theDocumentPath)
    {
      // Load errors occur outside the try in TransformXElement, so they get no fallback and reach
      // the public caller's wrapper.
      return TransformXElement(XElement.Load(theDocumentPath));
    }

    private static FlowDocument TransformXElement(XElement theXElement)
    {
      try
      {
        // The bare catch discards every failure of the colored path, so XmlDyer or XamlReader
        // errors never surface and the simple rendering is used instead.
        return TransformXElementColored(theXElement);
      }
      catch
      {
        return TransformXElementSimple(theXElement);
      }
    }

    private static FlowDocument TransformXElementColored(XElement theXElement)
    {
      XmlDyer aXmlDyer = new XmlDyer();
      aXmlDyer.Highlighting = new XmlWpfDocumentHighlighting();
      aXmlDyer.IndentString = "   ";

      // DisableFormatting serializes the element without whitespace, leaving indentation to the
      // three-space IndentString. The Dye output must parse to a FlowDocument root, or the cast
      // throws and the fallback runs.
      return (FlowDocument) XamlReader.Parse(aXmlDyer.Dye(theXElement.ToString(SaveOptions.DisableFormatting)));
    }

    private static FlowDocument TransformXElementSimple(XElement theXElement)
    {
      FlowDocument aViewerDocument = new FlowDocument();
      // 50 cm converts to device-independent units of 1/96 inch, about 1889.8. This wide page,
      // together with NoWrap, keeps long lines unbroken.
      aViewerDocument.PageWidth = (double) new LengthConverter().ConvertFrom(@"50cm");
      aViewerDocument.FontFamily = new FontFamily("Courier New");
      aViewerDocument.FontSize = 12;
      aViewerDocument.Background = Brushes.White;

      Section anAccumulatedViewerSection = new Section();
      // The indented ToString output is split into one entry per line.
      foreach (string aTextLine in theXElement.ToString().Split(new string[] { Environment.NewLine }, StringSplitOptions.None))
      {
        Paragraph aTextBlockParagraph = new Paragraph();
        // Zero margin and padding let the lines stack without gaps, like a plain text listing.
        aTextBlockParagraph.Margin = new Thickness(0);
        aTextBlockParagraph.Padding = new Thickness(0);

        System.Windows.Controls.TextBlock aTextLineTextBlock = new System.Windows.Controls.TextBlock(new Span(new Run(aTextLine)));
        aTextLineTextBlock.TextWrapping = TextWrapping.NoWrap;
        aTextBlockParagraph.Inlines.Add(aTextLineTextBlock);
        anAccumulatedViewerSection.Blocks.Add(aTextBlockParagraph);
      }
      aViewerDocument.Blocks.Add(anAccumulatedViewerSection);

      return aViewerDocument;
    }
  }
}
