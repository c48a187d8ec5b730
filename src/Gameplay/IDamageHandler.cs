/*
 * Tries to handle a damage instance, returning whether it did.
 */
namespace Gameplay
{
    public interface IDamageHandler
    {
        bool TryHandle(PPRHD_Damage damage);
    }
}
