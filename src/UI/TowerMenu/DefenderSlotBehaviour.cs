/*
 * Two looks for a defender slot: Enable shows the plus and glare on DarkBg, while Disable hides
 * both on LightBg.
 */
using UnityEngine;
using UnityEngine.UI;

namespace Assets.Scripts.UI.TowerMenu
{
    public class DefenderSlotBehaviour : MonoBehaviour
    {
        public Image Glare;
        public Image Plus;
        public Image Background;
        public Sprite LightBg;
        public Sprite DarkBg;

        public void Disable()
        {
            Plus.enabled = false;
            Glare.enabled = false;
            Background.sprite = LightBg;
        }

        public void Enable()
        {
            Plus.enabled = true;
            Glare.enabled = true;
            Background.sprite = DarkBg;
        }        
    }
}
