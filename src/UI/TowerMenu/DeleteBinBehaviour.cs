/*
 * Bin indicator whose background and light images start hidden; the write-only-public properties
 * Light and Background switch each image on or off.
 */
using UnityEngine;
using UnityEngine.UI;

namespace Assets.Scripts.UI.TowerMenu
{
    public class DeleteBinBehaviour : MonoBehaviour
    {
        public Image BackgroundImage;
        public Image LightImage;

        public void Awake()
        {
            BackgroundImage.enabled = false;
            LightImage.enabled = false;
        }

        public bool Light
        {
            set { LightImage.enabled = value; }
            private get { return LightImage.enabled;  }
        }
        
        public bool Background
        {
            set { BackgroundImage.enabled = value; }
            private get { return BackgroundImage.enabled; }
        }
    }
}
