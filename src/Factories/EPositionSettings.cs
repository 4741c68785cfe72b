/*
 * Five placement choices: override the position or world position, or take the prefab's position
 * or one axis.
 */
namespace Assets.Scripts.Factories
{
    public enum EPositionSettings
    {
        OverridePosition,
        OverrideWorldPosition,
        UsePrefabPosition,
        UsePrefabX,
        UsePrefabY
    }
}
