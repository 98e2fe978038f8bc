/*
 * The training file provider bound to the "Übungen" directory name, as a lazily created single
 * instance. Its exercise-named members forward unchanged to the training base members.
 */
namespace TorneNex.SymeLix
{
    /// <summary>
    /// The exercise files of Data-User\Übungen, Data-Pool\Übungen and the sets of
    /// Data-Archive\Übungen, and the files the user loads.
    /// </summary>
    public class ExercisesProvider : TrainingsProvider
    {
        #region Singleton

        /// <summary>
        /// A separate field from any base singleton, so this Instance returns an ExercisesProvider.
        /// </summary>
        private static ExercisesProvider myInstance = null;

        #endregion Singleton

        #region Construction and Finalization - Singleton Pattern with late construction ----

        private ExercisesProvider()
            : base("Übungen")
        {
        }

        /// <summary>
        /// "new" hides the base class Instance; code that reaches it through a TrainingsProvider
        /// reference gets the base property instead.
        /// </summary>
        public static new ExercisesProvider Instance
        {
            get
            {
                if (myInstance == null)
                    myInstance = new ExercisesProvider();
                return myInstance;
            }
        }

        #endregion Construction and Finalization ---------------------------

        #region Properties and Methods -------

        public string UserExercisesDataRootDirectoryPath
        {
            get { return UserTrainingsDataRootDirectoryPath; }
        }

        /// <summary>
        /// Forwards the file path to the base loader unchanged.
        /// </summary>
        public void LoadExerciseFileData(string theFilePath)
        {
            LoadTrainingFileData(theFilePath);
        }

        #endregion Properties and Methods ----

    } // Class
} // Namespace
