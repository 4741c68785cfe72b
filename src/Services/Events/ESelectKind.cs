/*
 * Selection events: select a floor, deselect a floor, or select a sector.
 */
namespace Assets.Scripts.Services.Events
{
    public enum ESelectKind
    {
        SelectFloor,
        DeselectFloor,
        SelectSector
    }
}
