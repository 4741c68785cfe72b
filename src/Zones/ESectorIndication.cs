/*
 * Sector indication: none, available for attack, or available for attack half.
 */
namespace Assets.Scripts.Zones
{
    public enum ESectorIndication
    {
        None,
        AvailableForAttack,
        AvailableForAttackHalf
    }
}
