/*
 * Lists six value kinds matching JSON's own: object, array, string, number, boolean and null.
 */
namespace DalroNix
{
    public enum JObjectKind
    {
        Object,
        Array,
        String,
        Number,
        Boolean,
        Null,
    }
}
