using System;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace TorneNex.SymeLix.Tests
{
    /// <summary>
    /// The programs run in their output folder, which holds the content of ApplicationRoot; the
    /// tests do the same.
    /// </summary>
    public abstract class ApplicationRoot
    {
        protected static readonly XNamespace Xaml = "http://schemas.microsoft.com/winfx/2006/xaml/presentation";

        protected ApplicationRoot()
        {
            Directory.SetCurrentDirectory(AppDomain.CurrentDomain.BaseDirectory);
        }

        protected static string RootPath(params string[] theParts)
        {
            return Path.Combine(AppDomain.CurrentDomain.BaseDirectory, Path.Combine(theParts));
        }

        /// <summary>
        /// The text of a FlowDocument's paragraphs, joined by "|".
        /// </summary>
        protected static string Text(XElement theXaml)
        {
            return string.Join("|", theXaml.Descendants(Xaml + "Paragraph").Select(aParagraph => aParagraph.Value));
        }
    }
}
