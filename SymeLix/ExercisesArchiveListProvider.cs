/*
 * The training archive list, bound to the "Übungen" directory name.
 */
namespace TorneNex.SymeLix
{
    public class ExercisesArchiveListProvider : TrainingsArchiveListProvider
    {
        public ExercisesArchiveListProvider()
            : base("Übungen")
        {
        }
    } // Class
} // Namespace
