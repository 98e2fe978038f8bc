/*
 * Title lists for the pool and user exercise files. Both use the shared training helper, which
 * opens each file as an Exercise rather than a Training.
 */
using System.Collections.Generic;
using System.Xml.Linq;

namespace TorneNex.SymeLix
{
    public class ExercisesListProvider
    {
        public static List<XElement> TitleItems
        {
            get { return TrainingsListProvider.GetTitleItems(ExercisesProvider.Instance.FilePaths, aFilePath => new Exercise(aFilePath)); }
        }

        public static List<XElement> UserTitleItems
        {
            get { return TrainingsListProvider.GetTitleItems(ExercisesProvider.Instance.UserFilePaths, aFilePath => new Exercise(aFilePath)); }
        }
    } // Class
} // Namespace
