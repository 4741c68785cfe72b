/*
 * Cast types None, Random and Around; None, as value zero, is the default.
 */
namespace Assets.Scripts.Models
{
    public enum ECastType
    {
        None,
        Random,
        Around
    }
}
