/*
 * Stuns one character for the impact's lifetime. start sets the stun flag and attaches a personal
 * stun effect. finish clears the flag, then calls Delete to release the effect object.
 */
using Assets.Scripts.AI.Character;
using Assets.Scripts.Factories;
using Assets.Scripts.Managers;
using Assets.Scripts.Models;
using Assets.Scripts.Services;

using UnityEngine;

namespace Assets.Scripts.AI.Armory
{
    public class ImpactStun : ImpactSingleBase
    {
        #region Fields

        /// <summary>
        /// Kept so that Delete can release the stun visual created in start.
        /// </summary>
        private GameObject _effectBehaviour;

        #endregion

        public ImpactStun(CharacterBehaviour target, ImpactModel model, TimeService timeService,
            EventService eventService, EffectsManager effectsManager)
            : base(target, model, timeService, eventService, effectsManager) {}

        protected override void start()
        {
            _target.SetStun(true);
            _effectBehaviour = _effectsManager.CreatePersonalEffect(_target, "FxStun");
        }

        protected override void finish()
        {
            _target.SetStun(false);
            Delete();
        }

        public override void Delete()
        {
            base.Delete();

            // Effects that carry a PoolObject are hidden, so they can be reused. Any other effect
            // object is destroyed outright.
            if (_effectBehaviour != null)
            {
                var poolBehaviour = _effectBehaviour.GetComponent<PoolObject>();
                if (poolBehaviour != null)
                {
                    poolBehaviour.Hide();
                }
                else
                {
                    Object.Destroy(_effectBehaviour);
                }
            }
        }
    }
}
