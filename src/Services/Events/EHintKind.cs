/*
 * Hint kinds: select a floor, select a sector, or dismiss all.
 */
namespace Assets.Scripts.Services.Events
{
    public enum EHintKind
    {
        SelectFloor,
        SelectSector,
        DismissAll
    }
}
