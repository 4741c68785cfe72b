/*
 * Flag button states: Untoggled, the default, Toggled, or Disabled.
 */
namespace Assets.Scripts.UI
{
    public enum EFlagButtonState
    {
        Untoggled,
        Toggled,
        Disabled
    }
}
