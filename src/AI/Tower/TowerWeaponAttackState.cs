/*
 * Runs a tower weapon's attack cycle against the battle zone sector passed as the state parameter,
 * and only while the weapon's cooldown has elapsed. Each cycle picks a random living enemy in the
 * zone and plays the attack animation. The weapon controller fires once the animation time passes
 * 0.12. The state exits when no target is left or when the animation time reaches 1.
 */
using System;
using System.Linq;
using UnityEngine;
using Assets.Scripts.AI.Character;
using Assets.Scripts.Interfaces;
using Assets.Scripts.Zones;

namespace Assets.Scripts.AI.Tower
{
	public class TowerWeaponAttackState : BaseState<TowerWeaponContext>
	{
        private BattleZoneSectorBehaviour _targetZone;
		private GameObject _targetUnit;
		private bool _shooted;

		public TowerWeaponAttackState(StateMachine<TowerWeaponContext> stateMachine) : base(stateMachine)
		{

		}

		public override void OnStart(object parameter)
		{
			// Without a target zone there is nothing to attack, so the state reports completion at
			// once.
			if (parameter == null)
			{
				ExitState();
				return;
			}

            _targetZone = parameter as BattleZoneSectorBehaviour;
			if (Context.Controller.IsCooldownElapsed())
			{
				Context.TowerCharacterView.PlayAnimation((int)EAnimationType.Idle);
			}
		}

        public override void OnUpdate()
        {
            if(Context.Controller.IsCooldownElapsed())
            {
                if (!Context.TowerCharacterView.IsAnimationActive("Attack"))
                {
                    _targetUnit = getEnemyFromTarget();
                    if (_targetUnit != null)
                    {
                        Context.TowerCharacterView.PlayAnimation((int)EAnimationType.Attack);
                        _shooted = false;
                    }
                    else 
                        ExitState ();
                }
                else if (Context.TowerCharacterView.AnimationTime >= 0.12 && !_shooted)
                {
					// Fires once per cycle; _shooted blocks a second shot until a new target is
					// chosen.
					Context.TowerCharacterView.PlayAnimation((int)EAnimationType.Idle);
                    Context.Controller.Attack(Context.TowerCharacterView, _targetUnit);
                    _shooted = true;
                }
                else if (Context.TowerCharacterView.AnimationTime >= 1.0f)
                    ExitState();
            }
        }

        private GameObject getEnemyFromTarget()
        {
            // Only enemies with health above zero are candidates. Random.Range with int arguments
            // excludes the upper bound, so idx is always a valid index.
            var enemies = _targetZone.GetEnemies().Where(c => c.GetComponent<CharacterBehaviour>().Model.Health.Value > 0).ToList();
            if (!enemies.Any())
            {
                return null;
            }
            var idx = UnityEngine.Random.Range(0, enemies.Count);
            return enemies[idx];
        }
    }    
}
