/*
 * Shows one drop slot for draggable cards and turns its highlight images on or off as switches;
 * the glare pulses every frame, and Open decides whether cards may target the slot.
 */
using UnityEngine;
using UnityEngine.UI;

namespace Assets.Scripts.UI.TowerMenu
{
    public class DragSlotBehaviour : TaggedTouchHandlerBehaviour
    {
        private const float BLINK_FREQUENCY = 2;

        private const float BLINK_AMPLITUDE = 1;

        public Image BackgroundImage;

        public Image GlareImage;

        public Image PlusImage;

        public Image LightImage;

        public Image BannerImage;

        private bool _open;

        public void Awake()
        {
            if (LightImage != null)
            {
                LightImage.enabled = false;
            }
        }

        public void Update()
        {
            if (GlareImage != null)
            {
                Color c = GlareImage.color;
                // Alpha is 1 + 0.5 × (sin(2t) − 1), so it swings between 0 and 1 with a period of
                // π seconds; unscaled time keeps it pulsing when the time scale is zero.
                c.a = 1 + BLINK_AMPLITUDE / 2 * (Mathf.Sin(BLINK_FREQUENCY * Time.unscaledTime) - 1);
                GlareImage.color = c;
            }
        }

        public bool Light
        {
            private get { return LightImage != null ? LightImage.enabled : false; }
            set { if (LightImage != null) LightImage.enabled = value; }
        }

        public bool Background
        {
            private get { return BackgroundImage != null ? BackgroundImage.enabled : false; }
            set { if (BackgroundImage != null) BackgroundImage.enabled = value; }
        }

        public bool Plus
        {
            // Unlike the other getters, this one reports true when no plus image is assigned.
            private get { return PlusImage == null || PlusImage.enabled; }
            set
            {
                // The glare and banner follow the plus image only when a plus image exists.
                if (PlusImage != null)
                {
                    PlusImage.enabled = value;
                    if (GlareImage != null)
                    {
                        GlareImage.enabled = value;
                    }
                    if (BannerImage != null)
                    {
                        BannerImage.enabled = value;
                    }
                }
            }
        }

        /// <summary>
        /// Card currently placed in this slot; DragObjectBehaviour sets and clears it during
        /// placement.
        /// </summary>
        public DragObjectBehaviour Content
        {
            get;
            set;
        }

        public void Open(bool state)
        {
            _open = state;
            GlareImage.enabled = state;
            PlusImage.enabled = state;
        }

        /// <summary>
        /// DragObjectBehaviour lets a card target this slot only while this returns true.
        /// </summary>
        public bool Active()
        {
            return _open;
        }
    }
}
