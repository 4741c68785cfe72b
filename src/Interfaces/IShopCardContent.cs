/*
 * Shop card contract reporting quality and unlock level, and initialising a lock.
 */
using Assets.Scripts.Models.Enums;

namespace Assets.Scripts.Interfaces
{
    public interface IShopCardContent
    {
        EQuality GetQuality();
        int GetUnlockLevel();
        void InitLock();
    }
}
