/*
 * Exposes ChiudiApp as one parameterless call that returns no result.
 */
namespace RennoRo.Interface
{
    public interface ICloseApp
    {
        void ChiudiApp();
    }
}
