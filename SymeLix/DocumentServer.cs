/*
 * Builds the browser's ValleVanDocument objects from a Uniform Document Identifier, sometimes with
 * data that comes alongside it. Each public GetDocument overload wraps its matching internal
 * GetDocumentXaml in a lambda and hands it to CreateDocument. CreateDocument runs the lambda,
 * builds the document with the find pattern, sets its title and wraps any failure in a
 * GarralioToolException that names the identifier. Most GetDocumentXaml overloads split the
 * identifier at its first "::" into a kind and an argument, then switch on the kind to return a
 * XAML element and the title the history shows. A kind an overload does not handle throws the
 * unknown-identifier exception. The class keeps no state between calls.
 */
using System;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using System.Xml.Xsl;

namespace TorneNex.SymeLix
{
    /// <summary>
    /// Builds the browser's documents from their Uniform Document Identifiers: "Kind::argument",
    /// or a kind alone that comes with its data. Each document gets the title the history shows.
    /// </summary>
    public class DocumentServer
    {
        #region Public Methods ---------------

        public ValleVanDocument GetDocument(string theUniformDocumentIdentifier, string theFindPattern)
        {
            // The lambda puts off building the XAML until CreateDocument is inside its try block,
            // so failures while loading or transforming are wrapped like any other.
            return CreateDocument(theUniformDocumentIdentifier, () => GetDocumentXaml(theUniformDocumentIdentifier), theFindPattern);
        }

        public ValleVanDocument GetDocument(string theUniformDocumentIdentifier, string theLocationTitle, string theQualificationTitle,
                                            string theLateralityTitle, string[] theStressFactorTitles, string theFindPattern)
        {
            return CreateDocument(theUniformDocumentIdentifier, () => GetDocumentXaml(theUniformDocumentIdentifier, theLocationTitle, theQualificationTitle,
                                                                                        theLateralityTitle, theStressFactorTitles), theFindPattern);
        }

        public ValleVanDocument GetDocument(string theUniformDocumentIdentifier, Training theTraining, string theQualificationTitle, string theFindPattern)
        {
            return CreateDocument(theUniformDocumentIdentifier, () => GetDocumentXaml(theUniformDocumentIdentifier, theTraining, theQualificationTitle), theFindPattern);
        }

        public ValleVanDocument GetDocument(string theUniformDocumentIdentifier, XElement theDocumentData, string theFindPattern)
        {
            // Forwards with a null stylesheet, which only the XmlData kind reads.
            return GetDocument(theUniformDocumentIdentifier, theDocumentData, null, theFindPattern);
        }

        /// <summary>
        /// XmlTree shows the data itself and takes no stylesheet; XmlData shows it through the given one.
        /// </summary>
        public ValleVanDocument GetDocument(string theUniformDocumentIdentifier, XElement theDocumentData, FileInfo theXsltFile, string theFindPattern)
        {
            return CreateDocument(theUniformDocumentIdentifier, () => GetDocumentXaml(theUniformDocumentIdentifier, theDocumentData, theXsltFile), theFindPattern);
        }

        public ValleVanDocument GetDocument(string theUniformDocumentIdentifier, Exception theException, string theFindPattern)
        {
            return CreateDocument(theUniformDocumentIdentifier, () => GetDocumentXaml(theUniformDocumentIdentifier, theException), theFindPattern);
        }

        #endregion Public Methods ------------

        #region Internal Methods ---------------

        internal (XElement Xaml, string Title) GetDocumentXaml(string theUniformDocumentIdentifier)
        {
            // These kinds all read anIdentifier[1], so the identifier needs a "::". Without one
            // the split gives a single element, indexing fails and CreateDocument reports the
            // failure.
            string[] anIdentifier = SplitIdentifier(theUniformDocumentIdentifier);
            switch (anIdentifier[0])
            {
                case "XhtmlFilePath":
                    return GetXhtmlDocumentXaml(anIdentifier[1]);
                case "XamlFilePath":
                    // The title is the file name without directory or extension, so
                    // "Docs\Intro.xaml" gives "Intro".
                    return (XElement.Load(anIdentifier[1]), Path.GetFileNameWithoutExtension(anIdentifier[1].Replace('\\', '/')));
                case "StudyDataPage":
                    return (MedicalStudyRecordXamlEngine.GetStudyDataPageXamlXElement(anIdentifier[1]), $"Datenblatt: {anIdentifier[1]}");
                default:
                    throw UnknownIdentifier(theUniformDocumentIdentifier);
            }
        }

        internal (XElement Xaml, string Title) GetDocumentXaml(string theUniformDocumentIdentifier, string theLocationTitle, string theQualificationTitle,
                                                               string theLateralityTitle, string[] theStressFactorTitles)
        {
            string[] anIdentifier = SplitIdentifier(theUniformDocumentIdentifier);
            // StudyScript builds its XAML straight from the argument. The two other kinds first
            // build study script data from the same parameters and share it.
            if (anIdentifier[0] == "StudyScript")
                return (MedicalStudyRecordXamlEngine.GetStudyScriptXamlXElement(anIdentifier[1], theLocationTitle, theQualificationTitle, theLateralityTitle, theStressFactorTitles),
                        $"Drehbuch: {anIdentifier[1]}");

            // Anything but StudyCallSheet or StudyProcessing throws here, before the record
            // factory does any work.
            if (anIdentifier[0] != "StudyCallSheet" && anIdentifier[0] != "StudyProcessing")
                throw UnknownIdentifier(theUniformDocumentIdentifier);

            XElement aStudyScriptData = new MedicalRecordFactory().GetStudyScriptData(anIdentifier[1], theLocationTitle, theQualificationTitle, theLateralityTitle, theStressFactorTitles);
            if (anIdentifier[0] == "StudyCallSheet")
                return (MedicalRecordXamlEngine.GetCallSheetXamlXElement(aStudyScriptData), $"Einsatzmeldung: {anIdentifier[1]}");
            return (MedicalRecordXamlEngine.GetProcessingXamlXElement(aStudyScriptData), $"Abarbeitung: {anIdentifier[1]}");
        }

        /// <summary>
        /// The kinds of an exercise begin with "Exercise", those of a training with "Training".
        /// </summary>
        internal (XElement Xaml, string Title) GetDocumentXaml(string theUniformDocumentIdentifier, Training theTraining, string theQualificationTitle)
        {
            // An Exercise is also a Training, so this test decides which prefix and which title
            // word apply.
            bool anIsExercise = theTraining is Exercise;
            string aKind = anIsExercise ? "Exercise" : "Training";
            string aTitle = $"{(anIsExercise ? "Übung" : "Training")}: {theTraining.Title}";
            // Only the text after the kind prefix is switched on, and there is no "::" split.
            // "ExerciseScripts" with an Exercise gives "Scripts"; "TrainingScripts" with an
            // Exercise gives null and throws.
            switch (theUniformDocumentIdentifier.StartsWith(aKind) ? theUniformDocumentIdentifier.Substring(aKind.Length) : null)
            {
                case "Scripts":
                    return (MedicalTrainingRecordXamlEngine.GetTrainingScriptsXamlXElement(theTraining, theQualificationTitle), aTitle);
                case "DataPages":
                    return (MedicalTrainingRecordXamlEngine.GetTrainingDataPagesXamlXElement(theTraining), aTitle);
                case "CallSheets":
                    return (MedicalTrainingRecordXamlEngine.GetTrainingCallSheetsXamlXElement(theTraining, theQualificationTitle), aTitle);
                case "Processings":
                    return (MedicalTrainingRecordXamlEngine.GetTrainingProcessingsXamlXElement(theTraining, theQualificationTitle), aTitle);
                default:
                    throw UnknownIdentifier(theUniformDocumentIdentifier);
            }
        }

        internal (XElement Xaml, string Title) GetDocumentXaml(string theUniformDocumentIdentifier, XElement theDocumentData, FileInfo theXsltFile)
        {
            string[] anIdentifier = SplitIdentifier(theUniformDocumentIdentifier);
            // The title falls back in order: the DisplayTitle, Titel and Title attributes, then
            // the element's local name.
            string aTitle = (string)theDocumentData.Attribute("DisplayTitle") ?? (string)theDocumentData.Attribute("Titel")
                            ?? (string)theDocumentData.Attribute("Title") ?? theDocumentData.Name.LocalName;
            switch (anIdentifier[0])
            {
                case "StudyPresentation":
                    // The argument is split at every "##". The second part goes to the engine, and
                    // both parts appear in the title, so "A##B" gives "Präsentation: A; B" and
                    // needs at least one "##".
                    string[] aPresentation = anIdentifier[1].Split(new[] { "##" }, StringSplitOptions.None);
                    return (MedicalRecordXamlEngine.GetPresentationXamlXElement(theDocumentData, aPresentation[1]), $"Präsentation: {aPresentation[0]}; {aPresentation[1]}");
                case "StatusReport":
                    return (XamlEngine.GetXamlXElement(theDocumentData, "StatusReport-Xaml.xslt"), aTitle);
                case "XmlTree":
                    // The engine returns XAML text, which is parsed back into an element; the
                    // title is prefixed with "XML: ".
                    return (XElement.Parse(XmlDocumentXamlEngine.GetXElementXamlString(theDocumentData)), $"XML: {aTitle}");
                case "XmlData":
                    // Runs the given stylesheet file over the data and parses the writer's text
                    // into an element.
                    return (XElement.Parse(DocumentTransformer.GetXamlStringWriter(theDocumentData, theXsltFile).ToString()), aTitle);
                default:
                    throw UnknownIdentifier(theUniformDocumentIdentifier);
            }
        }

        /// <summary>
        /// The message of each exception of the chain, outermost first, with the method that threw
        /// it and its stack trace.
        /// </summary>
        internal (XElement Xaml, string Title) GetDocumentXaml(string theUniformDocumentIdentifier, Exception theException)
        {
            // Only the exact identifier "Exception" is accepted, with no "::" argument.
            if (theUniformDocumentIdentifier != "Exception")
                throw UnknownIdentifier(theUniformDocumentIdentifier);

            XElement aReport = new XElement("Exception");
            // Walks the InnerException chain and adds one Failure element per exception. Method is
            // empty when TargetSite is null; a null stack trace gives no Frame elements; blank
            // trace lines are dropped and the rest are trimmed.
            for (Exception anException = theException; anException != null; anException = anException.InnerException)
                aReport.Add(new XElement("Failure",
                                         new XAttribute("Type", anException.GetType().FullName),
                                         new XAttribute("Message", anException.Message),
                                         new XAttribute("Method", anException.TargetSite == null ? "" : $"{anException.TargetSite.DeclaringType}.{anException.TargetSite.Name}"),
                                         (anException.StackTrace ?? "").Split(new[] { Environment.NewLine }, StringSplitOptions.RemoveEmptyEntries).Select(aLine => new XElement("Frame", aLine.Trim()))));
            // The title carries only the outermost exception's message.
            return (XamlEngine.GetXamlXElement(aReport, "Exception-Xaml.xslt"), $"Fehler: {theException.Message}");
        }

        #endregion Internal Methods ------------

        #region Private Methods ---------------

        private ValleVanDocument CreateDocument(string theUniformDocumentIdentifier, Func<(XElement Xaml, string Title)> theDocumentXaml, string theFindPattern)
        {
            try
            {
                (XElement aXaml, string aTitle) = theDocumentXaml();
                ValleVanDocument aDocument = new ValleVanDocument(aXaml, theFindPattern);
                aDocument.Title = aTitle;
                return aDocument;
            }
            catch (Exception e)
            {
                // The original exception stays as the inner exception, under a message that names
                // the identifier.
                throw new GarralioToolException($"Get document '{theUniformDocumentIdentifier}' failed.", e);
            }
        }

        /// <summary>
        /// A missing file gives the page that says so. Images are found relative to the document.
        /// </summary>
        private (XElement Xaml, string Title) GetXhtmlDocumentXaml(string theDocumentPath)
        {
            XElement aDocument;
            try
            {
                // Other load failures are not caught here. They propagate to CreateDocument, which
                // wraps them.
                aDocument = XhtmlDocumentProvider.LoadDocument(theDocumentPath);
            }
            catch (GarralioToolException e) when (e.InnerException is FileNotFoundException || e.InnerException is DirectoryNotFoundException)
            {
                // A replacement page is served in place of the missing file, identified by a
                // NonConformity string that carries the requested path.
                aDocument = XhtmlNonConformityDocumentProvider.GetDocument($"NonConformity=>FileOrDirectoryNotFound=>{theDocumentPath}");
            }

            XsltArgumentList anArguments = new XsltArgumentList();
            anArguments.AddParam("BaseUri", "", new Uri(Path.GetDirectoryName(Path.GetFullPath(theDocumentPath)) + Path.DirectorySeparatorChar).AbsoluteUri);
            // The title is the trimmed text of the first XHTML title element; First throws when
            // the document has none.
            return (XamlEngine.GetXamlXElement(aDocument, "Xhtml-Xaml.xslt", anArguments),
                    aDocument.Descendants(XhtmlDocumentProvider.XhtmlNamespace + "title").First().Value.Trim());
        }

        private static string[] SplitIdentifier(string theUniformDocumentIdentifier)
        {
            // The count of 2 keeps any later "::" inside the argument: "XamlFilePath::a::b" gives
            // "XamlFilePath" and "a::b".
            return theUniformDocumentIdentifier.Split(new[] { "::" }, 2, StringSplitOptions.None);
        }

        /// <summary>
        /// Returns the exception rather than throwing it, so callers can write "throw
        /// UnknownIdentifier(...)" in switch defaults.
        /// </summary>
        private static GarralioToolException UnknownIdentifier(string theUniformDocumentIdentifier)
        {
            return new GarralioToolException($"Resolve unknown Uniform Document Identifier '{theUniformDocumentIdentifier}' failed.");
        }

        #endregion Private Methods ------------

    } // Class
} // Namespace
