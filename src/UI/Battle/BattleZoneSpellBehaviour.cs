/*
 * Controls one spell button in the battle UI: its icon, its charge count text, a cooldown overlay
 * and a background highlight that fades in and out. SetSpell fills it from the models. SpellUsed
 * takes one charge and starts a cooldown GameTimer. Update drains the overlay as the timer runs
 * and fades BackImage toward _showTarget using unscaled time. UntargetSpell and SetTarget set the
 * highlight flags, and Close empties and hides the button.
 */
using Assets.Scripts.Factories;
using Assets.Scripts.Models;
using Assets.Scripts.Services;
using Assets.Scripts.Utility;
using UnityEngine;
using UnityEngine.UI;
using Zenject;

namespace Assets.Scripts.UI.Battle
{
    public class BattleZoneSpellBehaviour : MonoBehaviour
    {
        /// <summary>
        /// The values 0, 1 and 2 match the int passed to UntargetSpell. Cast and any other value go
        /// to the default branch.
        /// </summary>
        private enum UntargetSpellAnimation : int
        {
            Prepare,
            Cancel,
            Cast
        }

        public Image CooldownImage;

        public GameTimer Cooldown;
        public bool OnCooldown;
        public Image BackImage;
        public Sprite[] BackSprites;

        private TimeService _timeService;
        private SpriteCache _spriteCache;
        private GameObject _myGameObject;
        private Image _myImage;
        public SpellModel Model;
        public SpellPersistentModel PersistentModel;

        private bool _updateFill;
        private bool _showTarget;
        /// <summary>
        /// Set by Cast. Once the highlight has fully faded in, this flag turns it off.
        /// </summary>
        private bool _untargedCancel;

        /// <summary>
        /// Alpha change per unscaled second. Fading from 0 to 0.8 takes about 0.4 s.
        /// </summary>
        private readonly float SHOW_SPEED = 2.0f;

        [Inject]
        public void Inject(SpriteCache spriteCache, TimeService timeService)
        {
            _timeService = timeService;
            _spriteCache = spriteCache;
            _myGameObject = gameObject;
            _myImage = _myGameObject.GetComponent<Image>();
        }

        public void Update()
        {
            // The cooldown only advances while charges remain. At zero, the full overlay set by
            // SpellUsed stays.
            if (OnCooldown && PersistentModel.Count > 0)
            {
                if (Cooldown.Update())
                {
                    CooldownImage.enabled = false;
                    OnCooldown = false;
                    Cooldown = null;
                }
                else
                {
                    // Fill is GetCurrentTime divided by UseCooldown. For example, 3 with a
                    // cooldown of 10 gives 0.3.
                    CooldownImage.fillAmount = Cooldown.GetCurrentTime() / Model.UseCooldown;
                }
            }
            if (_showTarget)
            {
                // Fades in until alpha reaches 0.8. The image is enabled first so the fade can be
                // seen.
                if (BackImage.color.a < 0.8f)
                {
                    if (!BackImage.enabled)
                    {
                        BackImage.enabled = true;
                    }
                    // Time.unscaledDeltaTime ignores Time.timeScale, so the fade still runs while
                    // game time is scaled or paused.
                    BackImage.color += new Color(0, 0, 0, Time.unscaledDeltaTime * SHOW_SPEED);
                }
                else if (_untargedCancel)
                {
                    // A pending Cast waits for the fade-in to finish, then switches the highlight
                    // off so it fades out.
                    _untargedCancel = false;
                    _showTarget = false;
                }

            }
            else
            {
                if (BackImage.color.a > 0.0f)
                {
                    BackImage.color -= new Color(0, 0, 0, Time.unscaledDeltaTime * SHOW_SPEED);
                    // Alpha can drop slightly below zero on the last step. The image is then
                    // disabled, and the alpha > 0 check stops further fading.
                    if (BackImage.color.a <= 0.0f)
                    {
                        BackImage.enabled = false;
                    }
                }
            }
        }

        public void Show()
        {
            _myGameObject.SetActive(true);
        }

        public void UntargetSpell(int state)
        {
            switch ((UntargetSpellAnimation)state)
            {
                case UntargetSpellAnimation.Prepare:
                    _showTarget = true;
                    break;
                case UntargetSpellAnimation.Cancel:
                    _showTarget = false;
                    break;
                default:
                    // Cast sets a flag instead of clearing _showTarget, so the highlight finishes
                    // fading in before it fades out.
                    _untargedCancel = true;
                    break;
            }
        }

        public void TacticalUse(bool state)
        {
            // The overlay is either shown full or hidden empty, with nothing in between.
            CooldownImage.enabled = state;
            if (state)
            {
                CooldownImage.fillAmount = 1;
            }
            else
            {
                CooldownImage.fillAmount = 0;
            }

        }

        /// <summary>
        /// Set spell picture and model.
        /// </summary>
        public void SetSpell(SpellModel model, SpellPersistentModel persistentModel)
        {
            PersistentModel = persistentModel;
            Model = model;
            _myImage.sprite = _spriteCache.GetSprite("Spells/" + Model.Kind);
            // BackSprites is indexed by the int value of the spell Type, so it needs an entry for
            // every value used.
            BackImage.sprite = BackSprites[(int)model.Type];
            CooldownImage.sprite = _myImage.sprite;
            if (persistentModel.Count > 0)
            {
                _myGameObject.GetComponentInChildren<Text>().text = persistentModel.Count.ToString();
                _myGameObject.GetComponentInChildren<Text>().enabled = true;
            }
            else
            {
                _myGameObject.GetComponentInChildren<Text>().enabled = false;
            }
            // A spell with no charges starts with a full, visible overlay. Otherwise the overlay
            // is empty and hidden.
            if (PersistentModel.Count > 0)
            {
                CooldownImage.fillAmount = 0;
                CooldownImage.enabled = false;
            }
            else
            {
                CooldownImage.fillAmount = 1;
                CooldownImage.enabled = true;
            }
        }

        /// <summary>
        /// Close button.
        /// </summary>
        public void Close()
        {
            Cooldown = null;
            OnCooldown = false;
            CooldownImage.enabled = false;
            _myImage.sprite = _spriteCache.GetSprite("Spells/Empty");
            Model = null;
            PersistentModel = null;
            _myGameObject.SetActive(false);
            // The true argument includes inactive children, which is needed because the GameObject
            // was just deactivated.
            _myGameObject.GetComponentInChildren<Text>(true).enabled = false;
            BackImage.enabled = false;
        }

        public void SetTarget(bool state)
        {
            _showTarget = state;
        }

        /// <summary>
        /// Start the cooldown and decrease the spell count.
        /// </summary>
        public void SpellUsed()
        {
            OnCooldown = true;
            CooldownImage.fillAmount = 1;
            CooldownImage.enabled = true;
            // Model must have been set by SetSpell, since the cooldown length comes from it.
            Cooldown = new GameTimer(_timeService, Model.UseCooldown);
            PersistentModel.Count--;
            // After the last charge the count text is hidden, and Update stops advancing the
            // cooldown because Count is 0.
            if (PersistentModel.Count > 0)
            {
                _myGameObject.GetComponentInChildren<Text>().text = PersistentModel.Count.ToString();
            }
            else
            {
                _myGameObject.GetComponentInChildren<Text>().enabled = false;
            }
        }
    }
}
