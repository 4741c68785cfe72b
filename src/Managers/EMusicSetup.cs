/*
 * Three music setups: Loading, Town and Battle; Loading is the default.
 */
namespace Assets.Scripts.Managers
{
    public enum EMusicSetup
    {
        Loading,
        Town,
        Battle
    }
}
