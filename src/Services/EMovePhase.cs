/*
 * Three move phases in declared order: Begin, Update, End; Begin is the default.
 */
namespace Assets.Scripts.Services
{
    public enum EMovePhase
    {
        Begin,
        Update,
        End
    }
}
