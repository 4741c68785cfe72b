/*
 * Names eight factory categories; Enemy, as value zero, is the default.
 */
namespace Assets.Scripts.Factories
{
    public enum EFactoryType
    {
        Enemy,
        Defender,
        Bullet,
        TowerFloor,
        UI,
        TowerBack,
        FX,
        Town
    }
}
