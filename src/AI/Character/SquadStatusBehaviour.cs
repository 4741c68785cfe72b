/*
 * Keeps a status display over one squad, driven by the event service. Inject subscribes three
 * handlers, and each one ignores events for any squad but the one given to SetSquad. LateUpdate
 * also reads that squad, so SetSquad must run before the first frame. Recharge events show, pause,
 * resume or hide the bar. Impact events create, blink or remove one icon copy per impact model,
 * and destroying the squad destroys this object.
 */
using System.Collections.Generic;
using Assets.Scripts.Factories;
using Assets.Scripts.Models;
using Assets.Scripts.Services;
using Assets.Scripts.Services.Events;
using Assets.Scripts.UI.Battle;
using Assets.Scripts.Utility;
using UnityEngine;
using Zenject;

namespace Assets.Scripts.AI.Character
{
    /// <summary>
    /// Status shown over one squad: the recharge bar of a rechargeable squad and an icon per
    /// impact cast on the squad. It stays over the top middle of the squad's characters and goes
    /// away with the squad.
    /// </summary>
    public class SquadStatusBehaviour : MonoBehaviour
    {
        public ProgressbarRecharge Progressbar;

        /// <summary>
        /// Inactive prototype; each impact gets a copy beside it, whose first child shows the
        /// impact's Icon sprite.
        /// </summary>
        public SquadImpactIcon ImpactIcon;

        private DiContainer _container;
        private SpriteCache _spriteCache;
        private SubscriptionHolder _subscriptions;
        private SquadController _squad;
        /// <summary>
        /// Keys each icon copy by the impact model that made it, so later PrepareToFinish and
        /// Finish events reach that copy; a second Start for the same model overwrites the entry.
        /// </summary>
        private readonly Dictionary<ImpactModel, SquadImpactIcon> _icons = new Dictionary<ImpactModel, SquadImpactIcon>();

        [Inject]
        public void Inject(DiContainer container, EventService eventService, SpriteCache spriteCache)
        {
            _container = container;
            _spriteCache = spriteCache;

            _subscriptions = new SubscriptionHolder(eventService);
            _subscriptions.Subscribe<ProgressbarRechargeStateEvent>(handleProgressbarRechargeState);
            _subscriptions.Subscribe<ImpactStateChangeEvent>(handleImpactStateChange);
            _subscriptions.Subscribe<SquadDestroyedEvent>(handleSquadDestroyed);
        }

        public void OnDestroy()
        {
            // Releases the subscriptions made in Inject, so the handlers stop with the object.
            _subscriptions.Dispose();
        }

        /// <summary>
        /// The bar stays hidden until the squad starts a recharge.
        /// </summary>
        public void SetSquad(SquadController squad)
        {
            _squad = squad;
            // Hidden here so a reused or fresh status shows no bar until a Start recharge event
            // arrives.
            Progressbar.gameObject.SetActive(false);
        }

        public void LateUpdate()
        {
            var characters = _squad.GetAll();
            // An empty squad leaves the status where it last stood.
            if (characters.Count == 0)
            {
                return;
            }
            // Seeds the extremes with the first character so the loop only widens them; visiting
            // it again changes nothing.
            var bounds = characters[0].GetComponent<BoxCollider2D>().bounds;
            var left = bounds.min.x;
            var right = bounds.max.x;
            var top = bounds.max.y;
            foreach (var character in characters)
            {
                bounds = character.GetComponent<BoxCollider2D>().bounds;
                left = Mathf.Min(left, bounds.min.x);
                right = Mathf.Max(right, bounds.max.x);
                top = Mathf.Max(top, bounds.max.y);
            }
            // Centres x between the outermost collider edges and sits on the highest top, e.g.
            // boxes spanning x 0..1 (top 2) and 3..4 (top 2.5) give (2, 2.5).
            transform.position = new Vector3((left + right) / 2, top, transform.position.z);
        }

        private bool handleProgressbarRechargeState(ProgressbarRechargeStateEvent e)
        {
            if (e.Squad != _squad)
            {
                return true;
            }
            switch (e.State)
            {
                // Start activates the bar and plays it from e.Start over e.Time, while Pause and
                // Continue leave its visibility as it is.
                case ERechargeState.Start:
                    Progressbar.gameObject.SetActive(true);
                    Progressbar.Play(e.Start, e.Time);
                    break;
                case ERechargeState.Pause:
                    Progressbar.Pause();
                    break;
                case ERechargeState.Continue:
                    Progressbar.Continue();
                    break;
                case ERechargeState.Finish:
                    Progressbar.gameObject.SetActive(false);
                    break;
            }
            return true;
        }

        private bool handleImpactStateChange(ImpactStateChangeEvent e)
        {
            if (e.Squad != _squad)
            {
                return true;
            }
            SquadImpactIcon icon;
            switch (e.State)
            {
                case EImpactState.Start:
                    // The copy goes under the prototype's parent and is injected by hand, since
                    // Instantiate alone fills no Zenject members.
                    icon = Instantiate(ImpactIcon, ImpactIcon.transform.parent);
                    _container.InjectGameObject(icon.gameObject);
                    icon.transform.GetChild(0).GetComponent<SpriteRenderer>().sprite = _spriteCache.GetSprite(e.Model.Icon);
                    // The copy comes from an inactive prototype, so it is activated only after its
                    // sprite is set.
                    icon.gameObject.SetActive(true);
                    _icons[e.Model] = icon;
                    break;
                case EImpactState.PrepareToFinish:
                    if (_icons.TryGetValue(e.Model, out icon))
                    {
                        icon.Blink();
                    }
                    break;
                case EImpactState.Finish:
                    // Hide fades the icon out and destroys it.
                    if (_icons.TryGetValue(e.Model, out icon))
                    {
                        // Removed before hiding so a repeated Finish for the model finds nothing
                        // to hide twice.
                        _icons.Remove(e.Model);
                        icon.Hide();
                    }
                    break;
            }
            return true;
        }

        private bool handleSquadDestroyed(SquadDestroyedEvent e)
        {
            if (e.Squad == _squad)
            {
                // Destroying the GameObject runs OnDestroy, which releases the subscriptions.
                Destroy(gameObject);
            }
            return true;
        }
    }
}
