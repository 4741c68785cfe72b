/*
 * Three values: None, the default, then Up and Down.
 */
namespace Assets.Scripts.Managers
{
    public enum EMusicTranslate
    {
        None,
        Up,
        Down
    }
}
