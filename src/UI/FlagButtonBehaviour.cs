/*
 * Shows one flag button's background and optional icon for the toggled, untoggled or disabled
 * state. On touch it plays a click sound and asks the FlagButtonGroupBehaviour on its direct
 * parent to make it the active button.
 */
using Assets.Scripts.Managers;
using UnityEngine;
using UnityEngine.UI;
using Zenject;

namespace Assets.Scripts.UI
{
    [RequireComponent(typeof(Image))]
    public class FlagButtonBehaviour : MonoBehaviour
    {
        public Sprite Toggled;

        public Sprite Untoggled;

        public Sprite Disabled;

		public Sprite ToggledIcon;

		public Sprite UntoggledIcon;

		public Image Icon;

        private SoundManager _soundManager;

        private Image _image;

        [Inject]
        public void Inject(SoundManager soundManager)
        {
            _soundManager = soundManager;
        }

        public void Awake()
        {
            _image = GetComponent<Image>();

            SetState(EFlagButtonState.Untoggled);
        }

        public void SetState(EFlagButtonState state)
        {
            switch (state)
            {
                // Disabled changes only the background; Icon keeps whatever sprite it had.
                case EFlagButtonState.Disabled:
                    _image.sprite = Disabled;
                    break;

                case EFlagButtonState.Toggled:
                    _image.sprite = Toggled;
					// Icon is optional, so buttons without one switch only their background.
					if (Icon != null)
					{
						Icon.sprite = ToggledIcon;
					}
					break;

                case EFlagButtonState.Untoggled:
                    _image.sprite = Untoggled;
					if (Icon != null)
					{
						Icon.sprite = UntoggledIcon;
					}
					break;
            }
        }

        public void HandleTouch()
        {
            // Only the direct parent is searched. Without a group there the touch does nothing,
            // not even the sound.
            var parent = transform.parent.gameObject.GetComponent<FlagButtonGroupBehaviour>();
            if (parent == null)
            {
                return;
            }
    
            _soundManager.SoundPlayByType("Button_4");
            parent.SetActiveFlagButton(gameObject);
        }
    }
}
