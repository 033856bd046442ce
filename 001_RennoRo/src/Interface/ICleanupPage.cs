/*
 * Gives a page a single parameterless Cleanup call that returns nothing.
 */
namespace RennoRo.Interface
{
    public interface ICleanupPage
    {
        void Cleanup();
    }
}
