/*
 * Serves an exercise's sequence list through the training base class, unchanged.
 */
namespace TorneNex.SymeLix
{
    public class ExerciseSequenceListProvider : TrainingSequenceListProvider
    {
        public ExerciseSequenceListProvider(Exercise theExercise)
            : base(theExercise)
        {
        }
    } // Class
} // Namespace
