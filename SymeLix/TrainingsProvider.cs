/*
 * Keeps ordered lists of training file paths, found in the user, pool and archive data folders,
 * plus paths loaded by hand, and hands them out merged. One instance is created on first access to
 * Instance, and its constructor scans all three folders at once. Each Reload method rescans its
 * own folder, and ReloadData also forgets the loaded files. Rescanning the archive also makes the
 * medical records reload their archive data.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace TorneNex.SymeLix
{
    /// <summary>
    /// The training files (Fallsammlung--*.xml) of Data-User\Trainings, Data-Pool\Trainings and
    /// the sets of Data-Archive\Trainings, and the files the user loads.
    /// </summary>
    public class TrainingsProvider
    {
        #region Singleton

        /// <summary>
        /// Created on first access to Instance and kept from then on.
        /// </summary>
        private static TrainingsProvider myInstance = null;

        #endregion Singleton

        #region Fields ------------------

        private readonly string myFolderName;
        private List<string> myUserFilePaths = new List<string>();
        private List<string> myPoolFilePaths = new List<string>();
        private List<string> myArchiveFilePaths = new List<string>();
        /// <summary>
        /// Full paths of files the user loaded. They are kept until ReloadData, even if a file goes
        /// away.
        /// </summary>
        private List<string> myLoadedFilePaths = new List<string>();

        #endregion Fields ---------------

        #region Construction and Finalization - Singleton Pattern with late construction ----

        protected TrainingsProvider(string theFolderName)
        {
            myFolderName = theFolderName;
            ReloadData();
        }

        public static TrainingsProvider Instance
        {
            get
            {
                if (myInstance == null)
                    myInstance = new TrainingsProvider("Trainings");
                return myInstance;
            }
        }

        #endregion Construction and Finalization ---------------------------

        #region Properties -------------------

        public string UserTrainingsDataRootDirectoryPath
        {
            get { return GetDataRootDirectoryPath("User"); }
        }

        internal IEnumerable<string> UserFilePaths
        {
            get { return myUserFilePaths; }
        }

        internal IEnumerable<string> FilePaths
        {
            // The order is user, pool, archive, then loaded files that still exist. Distinct keeps
            // the first of equal strings, so a loaded file already found in a folder is listed
            // once when both paths are spelled identically.
            get { return myUserFilePaths.Concat(myPoolFilePaths).Concat(myArchiveFilePaths).Concat(myLoadedFilePaths.Where(File.Exists)).Distinct().ToList(); }
        }

        #endregion Properties ----------------

        #region Public Methods ---------------

        public void LoadTrainingFileData(string theFilePath)
        {
            // Stored as a full path. Nothing is read here; the file is loaded only when a list is
            // built from FilePaths, and a path added twice appears there once.
            myLoadedFilePaths.Add(new FileInfo(theFilePath).FullName);
        }

        public void ReloadData()
        {
            myLoadedFilePaths.Clear();
            ReloadUserData();
            ReloadPoolData();
            ReloadArchiveData();
        }

        public void ReloadUserData()
        {
            myUserFilePaths = GetFilePaths("User", SearchOption.TopDirectoryOnly);
        }

        public void ReloadPoolData()
        {
            myPoolFilePaths = GetFilePaths("Pool", SearchOption.TopDirectoryOnly);
        }

        public void ReloadArchiveData()
        {
            // Archive sets are subfolders, so the search goes through all levels.
            myArchiveFilePaths = GetFilePaths("Archive", SearchOption.AllDirectories);
            MedicalRecordProvider.Instance.LoadArchiveData();
        }

        #endregion Public Methods ------------

        #region Private Methods --------------

        private string GetDataRootDirectoryPath(string theOrigin)
        {
            // For example, User gives Data-User\Trainings below the application root.
            return Path.Combine(PathProvider.Instance.ApplicationRootDirectoryPath, $"Data-{theOrigin}", myFolderName);
        }

        private List<string> GetFilePaths(string theOrigin, SearchOption theSearchOption)
        {
            string aDirectoryPath = GetDataRootDirectoryPath(theOrigin);
            if (!Directory.Exists(aDirectoryPath))
                return new List<string>();
            // Only files named Fallsammlung--*.xml count, sorted by path. A missing folder gives
            // an empty list.
            return Directory.GetFiles(aDirectoryPath, "Fallsammlung--*.xml", theSearchOption).OrderBy(aFilePath => aFilePath).ToList();
        }

        #endregion Private Methods -----------

    } // Class
} // Namespace
