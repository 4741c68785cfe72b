/*
 * Names two floating-point widths; Double, as value zero, is the default.
 */
namespace DalroNix
{
    public enum FloatSize
    {
        Double,
        Single,
    }
}
