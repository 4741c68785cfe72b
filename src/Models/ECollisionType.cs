/*
 * Five collision types: projectile kinds, Explosion, and Floor.
 */
namespace Assets.Scripts.Models
{
    public enum ECollisionType
    {
        Arrow,
        Bullet,
        Explosion,
        BallistaArrow,
        Floor
    }
}
