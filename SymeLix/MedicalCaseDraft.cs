using System.IO;

namespace TorneNex.SymeLix
{
    /// <summary>
    /// The medical case the definition tab works on: its title, its scope ("Study" or
    /// "Emergency"), the origin of its record and its data file.
    /// </summary>
    public class MedicalCaseDraft
    {
        public string Title { get; set; }

        public string Scope { get; set; }

        public string Origin { get; set; }

        public string DataFilePath { get; set; }

        public string DataFileName
        {
            get { return DataFilePath == null ? null : Path.GetFileName(DataFilePath); }
        }

        public bool ExistsDataFile
        {
            get { return DataFilePath != null && File.Exists(DataFilePath); }
        }

    } // Class
} // Namespace
