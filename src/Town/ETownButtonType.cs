/*
 * Three town buttons: Camp, Barracks and Tower; Camp is the default.
 */
namespace Assets.Scripts.Town
{
    public enum ETownButtonType
    {
        Camp,
        Barracks,
        Tower
    }
}
