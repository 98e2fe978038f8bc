/*
 * Holds the medical records in a singleton that is created on first use: a list of studies, a list
 * of emergency types, a list of placeholders for study files that failed to load, and the
 * locations element. ReloadData clears the lists and fills them from the product's three XML files
 * under Data\MedicalCases with origin "ValleVan", then from the Fallbeispiel--*.xml files below
 * Data-Archive, Data-Pool and Data-User, in that order. A record whose title is already held is
 * stored with origin "Dublette" instead of its own. Lookups by title take the last matching
 * record, and study lookups search the studies followed by the failed files.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml.Linq;

namespace TorneNex.SymeLix
{
    /// <summary>
    /// Holds the medical records: the product's own studies, emergency types and locations
    /// (origin "ValleVan") and the study files below Data-Archive, Data-Pool and Data-User.
    /// </summary>
    public class MedicalRecordProvider
    {
        #region Singleton

        /// <summary>
        /// Stays null until Instance is first read.
        /// </summary>
        private static MedicalRecordProvider myInstance = null;

        #endregion Singleton

        #region Fields ------------------

        /// <summary>
        /// Studies in the order they were added, those marked "Dublette" included; the order
        /// decides which record a title lookup returns.
        /// </summary>
        private List<MedicalRecord> myStudys = new List<MedicalRecord>();
        private List<MedicalRecord> myEmergencys = new List<MedicalRecord>();
        /// <summary>
        /// One placeholder per study file that failed to load, titled with the file name and with
        /// origin "Error"; it keeps the file path so later scans do not try that file again.
        /// </summary>
        private List<MedicalRecord> myErrors = new List<MedicalRecord>();
        /// <summary>
        /// Starts as an empty element, so IsLoaded reads false until a locations file with entries
        /// is loaded or a study is added.
        /// </summary>
        private XElement myLocations = new XElement("Notfallorte");

        #endregion Fields ---------------

        #region Construction and Finalization - Singleton Pattern with late construction ----

        private MedicalRecordProvider()
        {
        }

        /// <summary>
        /// The first read creates the instance; every later read returns that same object.
        /// </summary>
        public static MedicalRecordProvider Instance
        {
            get
            {
                if (myInstance == null)
                    myInstance = new MedicalRecordProvider();
                return myInstance;
            }
        }

        #endregion Construction and Finalization ---------------------------

        #region Properties -------------------

        public IEnumerable<XAttribute> StudyTitles
        {
            // The list is built at each read, so adding or removing studies later does not change
            // a list already handed out.
            get { return myStudys.Select(aRecord => aRecord.Data.Attribute("Titel")).ToList(); }
        }

        public IEnumerable<XAttribute> LocationTitles
        {
            get { return myLocations.Elements("Notfallort").Select(aLocation => aLocation.Attribute("Titel")).ToList(); }
        }

        /// <summary>
        /// Studies come before failed files, so when a failed file's name equals a study title,
        /// GetRecord returns the placeholder.
        /// </summary>
        internal IEnumerable<MedicalRecord> StudyRecords
        {
            get { return myStudys.Concat(myErrors).ToList(); }
        }

        #endregion Properties ----------------

        #region Public Methods ---------------

        /// <summary>
        /// Loads the records once; later calls keep what is loaded.
        /// </summary>
        public void LoadData()
        {
            // Makes repeated calls cheap; use ReloadData to read the files again.
            if (IsLoaded)
                return;
            ReloadData();
        }

        /// <summary>
        /// Adds the study files below Data-Archive that the records do not hold yet, such as those
        /// of a set just moved there; records not loaded yet get them with the rest from LoadData.
        /// </summary>
        public void LoadArchiveData()
        {
            // Before the first load this does nothing, because ReloadData scans Data-Archive along
            // with the other folders.
            if (IsLoaded)
                LoadStudyFilesData("Archive");
        }

        public void ReloadData()
        {
            try
            {
                // Clearing first keeps a reload from doubling every record; the locations element
                // is replaced by the load below.
                myStudys.Clear();
                myEmergencys.Clear();
                myErrors.Clear();

                string aMedicalCasesDirectoryPath = Path.Combine(PathProvider.Instance.ApplicationRootDirectoryPath, "Data", "MedicalCases");
                // If any load below throws, the lists keep whatever was filled up to that point
                // and the exception is wrapped.
                myLocations = XElement.Load(Path.Combine(aMedicalCasesDirectoryPath, "Notfallorte.xml"));
                // Emergency types load before the studies, so a combined study that carries a type
                // with a product title gets that type marked "Dublette".
                foreach (XElement anEmergency in XElement.Load(Path.Combine(aMedicalCasesDirectoryPath, "Notfallarten.xml")).Elements("Notfallart"))
                    AddEmergency(anEmergency, "ValleVan");
                foreach (XElement aStudy in XElement.Load(Path.Combine(aMedicalCasesDirectoryPath, "Fallbeispiele.xml")).Elements("Fallbeispiel"))
                    AddStudy(aStudy, "ValleVan");

                // Later folders win a title: a Pool study with an Archive study's title is marked
                // "Dublette" and is the one a lookup finds.
                foreach (string anOrigin in new[] { "Archive", "Pool", "User" })
                    LoadStudyFilesData(anOrigin);
            }
            catch (Exception e)
            {
                throw new GarralioToolException("Load medical records failed.", e);
            }
        }

        /// <summary>
        /// Adds the study of a Fallbeispiel file. A file that cannot be loaded is listed under its
        /// file name with origin "Error", and its failure is added to theErrors unless that is null.
        /// </summary>
        public void LoadStudyFileData(string theFilePath, string theOrigin, IList<Exception> theErrors)
        {
            XElement aStudy;
            try
            {
                aStudy = XElement.Load(theFilePath);
                // The root element and each Notfallart directly inside it need a Titel that is not
                // blank; otherwise the FormatException goes to the catch below like a parse error.
                if (aStudy.Name != "Fallbeispiel" || new[] { aStudy }.Concat(aStudy.Elements("Notfallart")).Any(aCase => string.IsNullOrWhiteSpace((string)aCase.Attribute("Titel"))))
                    throw new FormatException("Root element 'Fallbeispiel' and each 'Notfallart' in it with a non-empty attribute 'Titel' expected.");
            }
            catch (Exception e)
            {
                // The placeholder makes the failed file show up in the study list and, through its
                // DataFilePath, keeps LoadStudyFilesData from loading it again.
                myErrors.Add(new MedicalRecord(new XElement("Fallbeispiel",
                                                            new XAttribute("Titel", Path.GetFileName(theFilePath)),
                                                            new XAttribute("DataFilePath", theFilePath)),
                                               "Error"));
                // LoadStudyFilesData passes null, so failures found while scanning folders appear
                // only as "Error" records.
                if (theErrors != null)
                    theErrors.Add(new GarralioToolException($"Load study file '{theFilePath}' failed.", e));
                return;
            }
            // The path is stored on the study element so that folder scans skip this file and the
            // study list can show where it came from.
            aStudy.SetAttributeValue("DataFilePath", theFilePath);
            AddStudy(aStudy, theOrigin);
        }

        public void AddStudy(string theFilePath, string theOrigin, IList<Exception> theErrors)
        {
            LoadStudyFileData(theFilePath, theOrigin, theErrors);
        }

        /// <summary>
        /// A combined study carries its emergency type, which is added with it.
        /// </summary>
        public void AddStudy(XElement theStudy, string theOrigin)
        {
            // The study must have a Titel attribute. The title is checked against studies and
            // failed files before the add, so the record added second is the one marked
            // "Dublette".
            myStudys.Add(new MedicalRecord(theStudy, IsStudyTitle(theStudy.Attribute("Titel").Value) ? "Dublette" : theOrigin));
            // Element returns only the first carried Notfallart, so only that one is added to the
            // emergency types.
            XElement anEmergency = theStudy.Element("Notfallart");
            if (anEmergency != null)
            {
                // Gives the carried emergency type the path of its study's file.
                if (theStudy.Attribute("DataFilePath") != null)
                    anEmergency.SetAttributeValue("DataFilePath", theStudy.Attribute("DataFilePath").Value);
                AddEmergency(anEmergency, theOrigin);
            }
        }

        public void RemoveStudy(string theTitle)
        {
            // Searches studies and failed files alike, so it also removes a failed file's
            // placeholder by its file name.
            MedicalRecord aRecord = GetRecord(StudyRecords, theTitle);
            if (aRecord == null)
                return;
            // The record is in only one of the two lists; Remove on the other list changes
            // nothing. Removing a Dublette makes the earlier record with that title the one
            // lookups find again.
            myStudys.Remove(aRecord);
            myErrors.Remove(aRecord);
            // Finds the emergency type by reference to the study's first carried Notfallart, the
            // element AddStudy added as it was.
            if (aRecord.Data.Element("Notfallart") != null)
                myEmergencys.Remove(myEmergencys.FirstOrDefault(anEmergency => anEmergency.Data == aRecord.Data.Element("Notfallart")));
        }

        public XElement GetStudy(string theTitle)
        {
            // Throws a GarralioToolException with a message such as "Get Study 'X' failed." when
            // no study or failed file has that title.
            return GetRequiredRecord(StudyRecords, theTitle, "Study").Data;
        }

        public bool IsStudyTitle(string theTitle)
        {
            return GetRecord(StudyRecords, theTitle) != null;
        }

        public string GetStudyOrigin(string theTitle)
        {
            return GetRequiredRecord(StudyRecords, theTitle, "Study").Origin;
        }

        public bool IsCombined(string theTitle)
        {
            // Only the studies are searched, so a failed file's placeholder never counts as
            // combined.
            MedicalRecord aRecord = GetRecord(myStudys, theTitle);
            return aRecord != null && aRecord.Data.Element("Notfallart") != null;
        }

        public void AddEmergency(XElement theEmergency, string theOrigin)
        {
            // Same title rule as for studies: a second emergency type with a title already held
            // gets origin "Dublette".
            myEmergencys.Add(new MedicalRecord(theEmergency, IsEmergencyTitle(theEmergency.Attribute("Titel").Value) ? "Dublette" : theOrigin));
        }

        public void RemoveEmergency(string theTitle)
        {
            MedicalRecord aRecord = GetRecord(myEmergencys, theTitle);
            if (aRecord != null)
                myEmergencys.Remove(aRecord);
        }

        public XElement GetEmergency(string theTitle)
        {
            return GetRequiredRecord(myEmergencys, theTitle, "Emergency").Data;
        }

        /// <summary>
        /// The emergency types a study plays: the one it carries, or those its Notfallart
        /// attribute names.
        /// </summary>
        public IEnumerable<XElement> GetEmergencys(string theStudyTitle)
        {
            XElement aStudy = GetStudy(theStudyTitle);
            // Carried types win over the attribute. When the attribute names a title that is not
            // held, the result is an empty list and no exception is thrown.
            if (aStudy.Element("Notfallart") != null)
                return aStudy.Elements("Notfallart").ToList();
            MedicalRecord anEmergency = aStudy.Attribute("Notfallart") == null ? null : GetRecord(myEmergencys, aStudy.Attribute("Notfallart").Value);
            return anEmergency == null ? new List<XElement>() : new List<XElement> { anEmergency.Data };
        }

        public bool IsEmergencyTitle(string theTitle)
        {
            return GetRecord(myEmergencys, theTitle) != null;
        }

        public string GetEmergencyOrigin(string theTitle)
        {
            return GetRequiredRecord(myEmergencys, theTitle, "Emergency").Origin;
        }

        /// <summary>
        /// The titles of the locations where the study can be played, or null when it names none.
        /// </summary>
        public IEnumerable<XAttribute> GetLocationTitles(string theStudyTitle)
        {
            List<XAttribute> aTitles = GetStudy(theStudyTitle).Elements("Notfallorte").Elements("Notfallort")
                                                              .Select(aLocation => aLocation.Attribute("Titel")).ToList();
            // Callers get null, not an empty list, when the study names no locations.
            return aTitles.Count > 0 ? aTitles : null;
        }

        /// <summary>
        /// The location of that title; none for "allgemein" or a title the records do not hold.
        /// </summary>
        internal IEnumerable<XElement> GetLocations(string theTitle)
        {
            // Titles must match exactly, and every Notfallort needs a Titel attribute. The result
            // is empty unless a location's Titel equals the argument.
            return myLocations.Elements("Notfallort").Where(aLocation => aLocation.Attribute("Titel").Value == theTitle).ToList();
        }

        #endregion Public Methods ------------

        #region Private Methods --------------

        private bool IsLoaded
        {
            // Counts as loaded as soon as the locations element has any child or any study is
            // held; if the locations file is empty and no study is found, each LoadData call
            // reloads everything.
            get { return myLocations.HasElements || myStudys.Count > 0; }
        }

        /// <summary>
        /// Loads the study files below Data-&lt;theOrigin&gt; that the records do not hold yet.
        /// </summary>
        private void LoadStudyFilesData(string theOrigin)
        {
            // The folder sits directly under the application root, for example Data-Pool for
            // origin "Pool"; a folder that is missing means nothing to add.
            string aDirectoryPath = Path.Combine(PathProvider.Instance.ApplicationRootDirectoryPath, $"Data-{theOrigin}");
            if (!Directory.Exists(aDirectoryPath))
                return;
            // Built from studies and failed files, so both loaded and failed files are skipped;
            // records without a path put null into the set.
            HashSet<string> aHeldFilePaths = new HashSet<string>(StudyRecords.Select(aRecord => (string)aRecord.Data.Attribute("DataFilePath")));
            // Subfolders are searched as well. Sorting by path makes the load order, and with it
            // which of two equal titles becomes "Dublette", independent of the order in which the
            // folder lists its files.
            foreach (string aFilePath in Directory.GetFiles(aDirectoryPath, "Fallbeispiel--*.xml", SearchOption.AllDirectories).OrderBy(aFilePath => aFilePath))
                if (!aHeldFilePaths.Contains(aFilePath))
                    LoadStudyFileData(aFilePath, theOrigin, null);
        }

        /// <summary>
        /// The record added last for that title, so that a Dublette or an edit is found before the
        /// record it doubles.
        /// </summary>
        private static MedicalRecord GetRecord(IEnumerable<MedicalRecord> theRecords, string theTitle)
        {
            // Every record here must have a Titel attribute.
            return theRecords.LastOrDefault(aRecord => aRecord.Data.Attribute("Titel").Value == theTitle);
        }

        private static MedicalRecord GetRequiredRecord(IEnumerable<MedicalRecord> theRecords, string theTitle, string theScope)
        {
            MedicalRecord aRecord = GetRecord(theRecords, theTitle);
            // theScope goes into the message only, for example "Get Emergency 'X' failed."
            if (aRecord == null)
                throw new GarralioToolException($"Get {theScope} '{theTitle}' failed.");
            return aRecord;
        }

        #endregion Private Methods -----------

        /// <summary>
        /// Pairs a record's element with its origin: "ValleVan", a folder origin, "Dublette" or
        /// "Error". Data is the element as it was added, so changes to it reach every caller
        /// holding it.
        /// </summary>
        internal class MedicalRecord
        {
            public MedicalRecord(XElement theData, string theOrigin)
            {
                Data = theData;
                Origin = theOrigin;
            }

            public XElement Data { get; private set; }

            public string Origin { get; private set; }
        }

    } // Class
} // Namespace
