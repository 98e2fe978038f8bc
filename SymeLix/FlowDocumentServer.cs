/*
 * Saves a FlowDocument as an XPS package by writing a paginated copy into a fresh file.
 * Separately, it converts an XPS file to PDF by running the GhostXPS executable found at
 * PathProvider.Instance.GhostXpsExecutableFilePath and waiting for it to finish. Both public
 * methods wrap any failure in a GarralioToolException that names the files involved.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Windows.Documents;
using System.Windows.Markup;
using System.Windows.Xps.Packaging;

namespace TorneNex.SymeLix
{
    /// <summary>
    /// Saves the browser's FlowDocuments as XPS files, and XPS files as PDF files through GhostXPS,
    /// a program of the user's machine at PathProvider.GhostXpsExecutableFilePath.
    /// </summary>
    public class FlowDocumentServer
    {
        #region Public Methods ---------------

        public static void SaveAsXpsFile(FlowDocument theFlowDocument, string theXpsFilePath)
        {
            try
            {
                // Deletes any existing file first so the package is written into a new file;
                // File.Delete does not throw when the file is absent.
                File.Delete(theXpsFilePath);
                // Disposing the XpsDocument closes the package, which completes the file on disk.
                using (XpsDocument anXpsDocument = new XpsDocument(theXpsFilePath, FileAccess.ReadWrite))
                    WriteXpsDocument(theFlowDocument, anXpsDocument);
            }
            catch (Exception e)
            {
                throw new GarralioToolException($"Save flow document as XML Paper Specification (XPS) file '{theXpsFilePath}' failed.", e);
            }
        }

        public static void SaveAsPdfFile(string theXpsFilePath, string thePdfFilePath)
        {
            try
            {
                // Uses the pdfwrite device with the given output file. NOPAUSE and BATCH let the
                // program run without prompts and exit when done. Both paths are quoted so that
                // spaces in them survive.
                ProcessStartInfo aGhostXps = new ProcessStartInfo(PathProvider.Instance.GhostXpsExecutableFilePath,
                                                                  $"-sDEVICE=pdfwrite -sOutputFile=\"{thePdfFilePath}\" -dNOPAUSE -dBATCH \"{theXpsFilePath}\"");
                // Runs the executable directly, with no shell and no console window.
                aGhostXps.UseShellExecute = false;
                aGhostXps.CreateNoWindow = true;
                using (Process aProcess = Process.Start(aGhostXps))
                {
                    // Blocks the calling thread until the conversion ends.
                    aProcess.WaitForExit();
                    // A nonzero exit code is thrown here and then caught below, so the caller sees
                    // the outer conversion message with this one as its inner exception.
                    if (aProcess.ExitCode != 0)
                        throw new GarralioToolException($"Run GhostXPS (exit code {aProcess.ExitCode}) failed.");
                }
            }
            catch (Exception e)
            {
                throw new GarralioToolException($"Convert XML Paper Specification (XPS) file '{theXpsFilePath}' to Portable Document Format (PDF) file '{thePdfFilePath}' failed.", e);
            }
        }

        #endregion Public Methods ------------

        #region Internal Methods ---------------

        /// <summary>
        /// Paginates a copy, so that the document stays as its viewer shows it.
        /// </summary>
        internal static void WriteXpsDocument(FlowDocument theFlowDocument, XpsDocument theXpsDocument)
        {
            // The XamlWriter/XamlReader round trip makes a separate FlowDocument, so paginating
            // for XPS does not change the document its viewer shows.
            FlowDocument aCopy = (FlowDocument)XamlReader.Parse(XamlWriter.Save(theFlowDocument));
            XpsDocument.CreateXpsDocumentWriter(theXpsDocument).Write(((IDocumentPaginatorSource)aCopy).DocumentPaginator);
        }

        #endregion Internal Methods ------------

    } // Class
} // Namespace
