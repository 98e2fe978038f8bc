/*
 * Resolves the file and directory locations used by the application from one Configuration.xml
 * file. A single instance, created on first access to Instance, loads that file from the
 * application root into Data. The root itself is worked out on every read: the hosting physical
 * path under ASP.NET hosting, otherwise the working directory. Most root properties go through
 * GetRootDirectoryPath, which matches Result entries by Id and probes candidate directories. Tool
 * paths come from child elements of the PathProvider element, and the GetNew methods add a
 * time-stamped folder name to a root.
 */
using System;
using System.IO;
using System.Linq;
using System.Web.Hosting;
using System.Xml.Linq;

namespace TorneNex.SymeLix
{
    public class PathProvider
    {
        #region Static

        /// <summary>
        /// Assigned only after the constructor returns, so a failed configuration load leaves it
        /// null and the next access retries.
        /// </summary>
        private static PathProvider Singleton { get; set; }

        #endregion

        #region Private

        /// <summary>
        /// Root of Configuration.xml, loaded once; every lookup reads its PathProvider child, so
        /// later edits to the file are not seen by the existing instance.
        /// </summary>
        private XElement Data { get; set; } = null;

        #endregion

        #region Construction and Finalization - Singleton Pattern with late construction ----

        /// <summary>
        /// The configuration path comes from ApplicationRootDirectoryPath. Outside hosting, that is
        /// the working directory at the first Instance access. A load failure surfaces there as
        /// GarralioToolException.
        /// </summary>
        private PathProvider()
        {
            LoadData();
        }

        public static PathProvider Instance
        {
            get
            {
                if (Singleton == null)
                    Singleton = new PathProvider();
                return Singleton;
            }
        }

        #endregion Construction and Finalization ----------------------

        #region Properties

        public string ApplicationRootDirectoryPath
        {
            // Not cached; outside hosting each read returns the working directory at that moment,
            // so derived paths follow later changes of it while Data does not.
            get { return FindApplicationRootDirectoryPath(); }
        }

        public string ApplicationRootParentDirectoryPath
        {
            // One level above the root; a root that is itself a drive root has no parent, and
            // reading FullName then throws.
            get { return new DirectoryInfo(FindApplicationRootDirectoryPath()).Parent.FullName; }
        }

        public string ApplicationsRootDirectoryPath
        {
            get { return GetRootDirectoryPath("Applications"); }
        }

        public string ArticleListsRootDirectoryPath
        {
            // The fallback argument is evaluated before GetRootDirectoryPath runs, so
            // FallbackSaveLocation with its DirectoryPath must exist even when the configured
            // directory is found; this holds for every property here that passes a fallback.
            get { return GetRootDirectoryPath("ArticleLists", GetFallbackSaveLocationDirectoryPath()); }
        }

        public string ClipartsDirectoryPath
        {
            get { return GetClipartsDirectoryPath(); }
        }

        public string CompareExecutableDirectoryPath
        {
            // Only the path text is used; neither the file nor its directory is checked for
            // existence.
            get { return new FileInfo(CompareExecutableFilePath).DirectoryName; }
        }

        public string CompareExecutableFilePath
        {
            get { return GetCompareExecutableFilePath(); }
        }

        public string CssBooksRootDirectoryPath
        {
            get { return GetRootDirectoryPath("CssBooks"); }
        }

        public string DownloadsRootDirectoryPath
        {
            get { return GetRootDirectoryPath("Downloads"); }
        }

        public string EpubBooksRootDirectoryPath
        {
            get { return GetRootDirectoryPath("EpubBooks"); }
        }

        public string FactoryDataRootDirectoryPath
        {
            get { return GetRootDirectoryPath("FactoryData"); }
        }

        public string FactoryStudioImagesDirectoryPath
        {
            // Built directly under the application root, with no configuration lookup.
            get { return $@"{ApplicationRootDirectoryPath}\Data\Images\FactoryStudio"; }
        }

        public string FormsRootDirectoryPath
        {
            get { return GetRootDirectoryPath("Forms"); }
        }

        public string GhostXpsExecutableFilePath
        {
            get { return GetGhostXpsExecutableFilePath(); }
        }

        public string Html4WebsitesRootDirectoryPath
        {
            get { return GetRootDirectoryPath("Html4Websites"); }
        }

        public string Html5WebsitesRootDirectoryPath
        {
            get { return GetRootDirectoryPath("Html5Websites"); }
        }

        public string IconsDirectoryPath
        {
            get { return GetIconsDirectoryPath(); }
        }

        public string ImagesRootDirectoryPath
        {
            get { return FindImagesRootDirectoryPath(); }
        }

        public string JavaExecutableDirectoryPath
        {
            // Takes the directory of whatever JavaExecutableFilePath returns, including a path
            // that still contains an unexpanded %JAVA_HOME%.
            get { return new FileInfo(JavaExecutableFilePath).DirectoryName; }
        }

        public string JavaExecutableFilePath
        {
            get { return GetJavaExecutableFilePath(); }
        }

        public string InternetBrowserExecutableFilePath
        {
            get { return GetInternetBrowserExecutableFilePath(); }
        }

        public string PdfBooksRootDirectoryPath
        {
            get { return GetRootDirectoryPath("PdfBooks"); }
        }

        public string PicturesRootDirectoryPath
        {
            get { return GetRootDirectoryPath("Pictures"); }
        }

        public string PostersRootDirectoryPath
        {
            get { return GetRootDirectoryPath("Posters"); }
        }

        public string ProductRawDataRootDirectoryPath
        {
            get { return GetRootDirectoryPath("ProductRawData"); }
        }

        public string UserDocumentsRootDirectoryPath
        {
            get { return GetRootDirectoryPath("UserDocuments", GetFallbackSaveLocationDirectoryPath()); }
        }

        public string ReleaseArtefactsRootDirectoryPath
        {
            get { return GetRootDirectoryPath("ReleaseArtefacts"); }
        }

        public string PdfPngRendererExecutableFilePath
        {
            get { return GetPdfPngRendererExecutableFilePath(); }
        }

        public string SourceCodeRootDirectoryPath
        {
            // A SourceCode folder beside the application root, not read from the configuration.
            get { return new DirectoryInfo(ApplicationRootDirectoryPath).Parent.FullName + $@"\SourceCode"; }
        }

        public string StudyTestServiceRootDirectoryPath
        {
            // Does not consult the configuration; it always returns the same absolute path.
            get { return GetStudyTestServiceRootDirectoryPath(); }
        }

        public string StudyServiceRootDirectoryPath
        {
            get { return GetRootDirectoryPath("StudyService"); }
        }

        public string TestsRootDirectoryPath
        {
            get { return GetRootDirectoryPath("Tests", GetFallbackSaveLocationDirectoryPath()); }
        }

        public string TrainingBooksRootDirectoryPath
        {
            get { return GetRootDirectoryPath("TrainingBooks", GetFallbackSaveLocationDirectoryPath()); }
        }

        public string SanDrkCreatorDocumentsRootDirectoryPath
        {
            get { return GetRootDirectoryPath("SanDrkDocuments"); }
        }

        public string UserExercisesRootDirectoryPath
        {
            get { return GetRootDirectoryPath("UserExercises", GetFallbackSaveLocationDirectoryPath()); }
        }

        public string UserTrainingsRootDirectoryPath
        {
            get { return GetRootDirectoryPath("UserTrainings", GetFallbackSaveLocationDirectoryPath()); }
        }

        public string WeasyPrintExecutableDirectoryPath
        {
            get { return new FileInfo(WeasyPrintExecutableFilePath).DirectoryName; }
        }

        public string WeasyPrintExecutableFilePath
        {
            get { return GetWeasyPrintExecutableFilePath(); }
        }

        public string XmlEncodingRootDirectoryPath
        {
            get { return GetRootDirectoryPath("XmlEncoding"); }
        }

        public string XpsBooksRootDirectoryPath
        {
            get { return GetRootDirectoryPath("XpsBooks"); }
        }

        #endregion Properties -----------

        #region Methods -------------------

        public string GetNewApplicationsRootDirectoryPath()
        {
            // Like every GetNew method here, this resolves the product root first, so a failing
            // root lookup throws before a name is formed; only a path string is returned and no
            // directory is created.
            return GetNewProductRootDirectoryPath(ApplicationsRootDirectoryPath);
        }

        public string GetNewStudyServiceRootDirectoryPath()
        {
            return GetNewProductRootDirectoryPath(StudyServiceRootDirectoryPath);
        }

        public string GetNewCssBookRootDirectoryPath()
        {
            return GetNewProductRootDirectoryPath(CssBooksRootDirectoryPath);
        }

        public string GetNewPdfBookRootDirectoryPath()
        {
            return GetNewProductRootDirectoryPath(PdfBooksRootDirectoryPath);
        }

        public string GetNewEpubBookRootDirectoryPath()
        {
            return GetNewProductRootDirectoryPath(EpubBooksRootDirectoryPath);
        }

        public string GetNewHtml4WebsiteRootDirectoryPath()
        {
            return GetNewProductRootDirectoryPath(Html4WebsitesRootDirectoryPath);
        }

        public string GetNewHtml5WebsiteRootDirectoryPath()
        {
            return GetNewProductRootDirectoryPath(Html5WebsitesRootDirectoryPath);
        }

        public string GetNewTrainingBooksRootDirectoryPath()
        {
            return GetNewProductRootDirectoryPath(TrainingBooksRootDirectoryPath);
        }

        public string GetNewSanDrkCreatorDocumentsRootDirectoryPath()
        {
            return GetNewProductRootDirectoryPath(SanDrkCreatorDocumentsRootDirectoryPath);
        }

        public string GetNewXpsBookRootDirectoryPath()
        {
            return GetNewProductRootDirectoryPath(XpsBooksRootDirectoryPath);
        }

        public string GetNewXmlEncodingRootDirectoryPath()
        {
            return GetNewProductRootDirectoryPath(XmlEncodingRootDirectoryPath);
        }

        public string GetNewProductRawDataRootDirectoryPath()
        {
            return GetNewProductRootDirectoryPath(ProductRawDataRootDirectoryPath);
        }

        public string GetNewUserDocumentsRootDirectoryPath()
        {
            return GetNewProductRootDirectoryPath(UserDocumentsRootDirectoryPath);
        }

        /// <summary>
        /// Resolution order: with no Result of this Id, return Sf-&lt;Id&gt; two levels above the
        /// root without checking it exists. Otherwise try the three DirectoryName candidates in
        /// turn, then the fallback, then throw. Every Result element must carry an Id, or the
        /// filter throws. All errors are wrapped in GarralioToolException.
        /// </summary>
        private string GetRootDirectoryPath(string theId, string theFallbackDirectoryPath = null)
        {
            try
            {
                // A configuration without a PathProvider element gets this explicit error, which
                // the catch below wraps once more with the Id.
                XElement aPathProvider = Data.Element("PathProvider");
                if (aPathProvider == null)
                    throw new GarralioToolException("PathProvider configuration missing.");

                var aResults = aPathProvider.Elements("Result")
                                         .Where(aResult => aResult.Attribute("Id").Value == theId)
                                         .ToList();

                // Example: root C:\A\B\App and Id Pictures give C:\A\Sf-Pictures.
                if (!aResults.Any())
                    return new DirectoryInfo(Path.Combine(ApplicationRootDirectoryPath,
                                                          "..",
                                                          "..",
                                                          $"Sf-{theId}"))
                                 .FullName;

                // Holds the last candidate tried, only for the error message; it stays empty when
                // no entry had a DirectoryName.
                string aCandidate = String.Empty;
                // Only the first matching entry with a DirectoryName counts; if matching entries
                // exist but none has one, the candidates are skipped and the fallback or the error
                // follows.
                var aConfiguration = aResults.FirstOrDefault(aResult => aResult.Attribute("DirectoryName") != null);
                if (aConfiguration != null)
                {
                    // Example with root C:\A\B\App and DirectoryName Out: the candidates are
                    // C:\A\Out, then C:\RkSuite-Results\Out, then Out under the working directory.
                    // A rooted DirectoryName makes Path.Combine drop the earlier parts, so all
                    // three candidates are that path.
                    string aDirectoryName = aConfiguration.Attribute("DirectoryName").Value;

                    // Two directories up and then sibling of ApplicationRootDirectory
                    string aFirstCandidate = new DirectoryInfo(Path.Combine(ApplicationRootDirectoryPath,
                                                                            "..",
                                                                            "..",
                                                                            aDirectoryName))
                                            .FullName;
                    aCandidate = aFirstCandidate;
                    // Directory.Exists returns false rather than throwing for a path it cannot
                    // check, so such a candidate falls through to the next.
                    if (Directory.Exists(aFirstCandidate))
                        return aFirstCandidate;

                    // Three directories up and then inside RkSuite-Results
                    string aSecondCandidate = new DirectoryInfo(Path.Combine(ApplicationRootDirectoryPath,
                                                                             "..",
                                                                             "..",
                                                                             "..",
                                                                             "RkSuite-Results",
                                                                             aDirectoryName))
                                             .FullName;
                    aCandidate = aSecondCandidate;
                    if (Directory.Exists(aSecondCandidate))
                        return aSecondCandidate;

                    // Current Directory
                    string aThirdCandidate = new DirectoryInfo(aDirectoryName).FullName;
                    aCandidate = aThirdCandidate;
                    if (Directory.Exists(aThirdCandidate))
                        return aThirdCandidate;
                }

                // The fallback is returned without checking that it exists.
                if (theFallbackDirectoryPath != null)
                    return theFallbackDirectoryPath;

                // Thrown inside the try, so it is caught below and passed on in a
                // GarralioToolException naming the Id.
                throw new ArgumentOutOfRangeException($"Configured result directory '{aCandidate}' does not exist.");
            }
            catch (Exception e)
            {
                throw new GarralioToolException($"Get '{theId}' root directory path failed.", e);
            }
        }

        private string FindApplicationRootDirectoryPath()
        {
            try
            {
                // The trailing backslash is trimmed so that paths joined with a backslash, as
                // throughout this class, get no doubled separator; 'C:\Site\' becomes 'C:\Site'.
                if (HostingEnvironment.IsHosted)
                    return HostingEnvironment.ApplicationPhysicalPath.TrimEnd(new char[] { '\\' });
                else
                    return new DirectoryInfo(".").FullName;
            }
            catch (Exception e)
            {
                throw new GarralioToolException($"Find application root directory failed.", e);
            }
        }

        private string FindImagesRootDirectoryPath()
        {
            try
            {
                // Under hosting the configuration is not consulted for images; Sf-Images two
                // levels above the root is used without an existence check.
                if (HostingEnvironment.IsHosted)
                    return new DirectoryInfo(Path.Combine(ApplicationRootDirectoryPath, "..", "..", "Sf-Images")).FullName;
                else
                    return GetRootDirectoryPath("Images");
            }
            catch (Exception e)
            {
                throw new GarralioToolException($"Find images root directory failed.", e);
            }
        }

        private string GetNewProductRootDirectoryPath(string theProductRootDirectoryPath)
        {
            // The folder name is a fixed prefix plus the local time to the second, in the form
            // yyyy-MM-dd-HHmmss, so two calls within one second return the same path.
            return $@"{theProductRootDirectoryPath}\VirtuelleValleVan-Erlangen--{DateTime.Now.ToString("yyyy-MM-dd-HHmmss")}";
        }

        private string GetIconsDirectoryPath()
        {
            // Under hosting icons sit in the site's Icons folder; otherwise they are below the
            // images root, so the non-hosted value depends on the Images configuration entry.
            if (HostingEnvironment.IsHosted)
                return $@"{Instance.ApplicationRootDirectoryPath}\Icons";
            else
                return $@"{Instance.ImagesRootDirectoryPath}\Data\Icons\Images";
        }

        private string GetClipartsDirectoryPath()
        {
            // Cliparts follow the same rule as the icons.
            if (HostingEnvironment.IsHosted)
                return $@"{Instance.ApplicationRootDirectoryPath}\Cliparts";
            else
                return $@"{Instance.ImagesRootDirectoryPath}\Data\Cliparts\Images";
        }

        private string GetGhostXpsExecutableFilePath()
        {
            // The GhostXPS and PdfPngRenderer executables are expected in fixed folders under the
            // application root; no configuration entry or existence check applies.
            return $@"{Instance.ApplicationRootDirectoryPath}\GhostXPS\gxpswin64.exe";
        }

        private string GetPdfPngRendererExecutableFilePath()
        {
            return $@"{Instance.ApplicationRootDirectoryPath}\PdfPngRenderer\PdfPngRenderer.exe";
        }

        /// <summary>
        /// These tool and fallback lookups read the PathProvider element without a null check, so a
        /// configuration lacking it makes them throw NullReferenceException instead of
        /// GarralioToolException.
        /// </summary>
        private string GetJavaExecutableFilePath()
        {
            // With no JavaExecutable element the path comes from JAVA_HOME; if that variable is
            // undefined, ExpandEnvironmentVariables leaves the %JAVA_HOME% text in place. An
            // element without FilePath is an error, not a reason to fall back.
            if (Data.Element("PathProvider").Element("JavaExecutable") == null)
                return System.Environment.ExpandEnvironmentVariables(@"%JAVA_HOME%\bin\java.exe");
            else if (Data.Element("PathProvider").Element("JavaExecutable").Attribute("FilePath") != null)
                return Data.Element("PathProvider").Element("JavaExecutable").Attribute("FilePath").Value;
            else
                throw new GarralioToolException($"Get java executable file path failed.");
        }

        private string GetWeasyPrintExecutableFilePath()
        {
            // Both the element and its FilePath attribute are required here; there is no default
            // path.
            if (Data.Element("PathProvider").Element("WeasyPrintExecutable") == null)
                throw new GarralioToolException($"Get weasyprint executable file path failed.");
            if (Data.Element("PathProvider").Element("WeasyPrintExecutable").Attribute("FilePath") == null)
                throw new GarralioToolException($"Get weasyprint executable file path failed.");

            return Data.Element("PathProvider").Element("WeasyPrintExecutable").Attribute("FilePath").Value;
        }

        private string GetInternetBrowserExecutableFilePath()
        {
            // The InternetBrowserExecutable element must exist. Only a missing FilePath gives the
            // GarralioToolException.
            if (Data.Element("PathProvider").Element("InternetBrowserExecutable").Attribute("FilePath") != null)
                return Data.Element("PathProvider").Element("InternetBrowserExecutable").Attribute("FilePath").Value;
            else
                throw new GarralioToolException($"Get internet browser executable file path failed.");
        }

        private string GetCompareExecutableFilePath()
        {
            // The CompareExecutable element must exist. Only a missing FilePath gives the
            // GarralioToolException.
            if (Data.Element("PathProvider").Element("CompareExecutable").Attribute("FilePath") != null)
                return Data.Element("PathProvider").Element("CompareExecutable").Attribute("FilePath").Value;
            else
                throw new GarralioToolException($"Get compare executable file path failed.");
        }

        private string GetStudyTestServiceRootDirectoryPath()
        {
            return $@"D:\RkSuite-StudyTestService";
        }

        private string GetFallbackSaveLocationDirectoryPath()
        {
            // The FallbackSaveLocation element must exist. Only a missing DirectoryPath gives the
            // GarralioToolException.
            if (Data.Element("PathProvider").Element("FallbackSaveLocation").Attribute("DirectoryPath") != null)
                return Data.Element("PathProvider").Element("FallbackSaveLocation").Attribute("DirectoryPath").Value;
            else
                throw new GarralioToolException($"Get fallback save location directory path failed.");
        }

        private void LoadData()
        {
            // Example: outside hosting with the working directory C:\Work, this reads
            // C:\Work\Configuration.xml.
            string aFilePath = $@"{ApplicationRootDirectoryPath}\Configuration.xml";
            try
            {
                Data = XElement.Load(aFilePath);
            }
            catch (Exception e)
            {
                // The exception from XElement.Load, for a missing file or XML that is not
                // well-formed, is passed on with the file path in the message.
                throw new GarralioToolException($"Load Path Provider data file '{aFilePath}' failed.", e);
            }
        }

        #endregion Methods -----------
    }
}
