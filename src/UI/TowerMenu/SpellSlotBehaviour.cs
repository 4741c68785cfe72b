/*
 * Switches a spell slot's plus sign, glare and dark overlay together; Enable and Disable always
 * set all three images to the same state.
 */
using UnityEngine;
using UnityEngine.UI;

namespace Assets.Scripts.UI.TowerMenu
{
    public class SpellSlotBehaviour : MonoBehaviour
    {
        public Image Glare;
        public Image Plus;
        public Image Dark;

        public void Disable()
        {
            Plus.enabled = false;
            Glare.enabled = false;
            Dark.enabled = false;
        }

        public void Enable()
        {
            Plus.enabled = true;
            Glare.enabled = true;
            Dark.enabled = true;
        }
    }
}
