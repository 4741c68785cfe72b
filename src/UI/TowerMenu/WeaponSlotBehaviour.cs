/*
 * Shows a tower floor's banner: SetFloor picks the sprite that matches the zone type, and Open
 * shows or hides the banner image.
 */
using UnityEngine;
using UnityEngine.UI;

using Assets.Scripts.Models.Enums;

namespace Assets.Scripts.UI.TowerMenu
{
    public class WeaponSlotBehaviour : MonoBehaviour
    {
        public Sprite MortarBanner;
        public Sprite BallistaBanner;
        public Sprite RifleBanner;
        public Sprite BowBanner;
        public Image Banner;

        public void SetFloor(EZoneType floor)
        {
            // Zone types other than these four keep the current banner sprite.
            switch (floor)
            {
                case EZoneType.Mortar: Banner.sprite = MortarBanner; break;
                case EZoneType.Ballista: Banner.sprite = BallistaBanner; break;
                case EZoneType.Rifle: Banner.sprite = RifleBanner; break;
                case EZoneType.Bow: Banner.sprite = BowBanner; break;
            }
        }

        public void Open(bool state)
        {
            Banner.enabled = state;
        }
    }
}
