/*
 * Creates a random sequence from an integer seed.
 */
namespace NorreTo.PlatformServices
{
    public interface IRandomSequenceService
    {
        IRandomSequence Create(int seed);
    }
}
