/*
 * Shared data for the tower weapon states: the tower's view to animate and the weapon controller
 * that checks cooldown and performs attacks.
 */
using Assets.Scripts.Interfaces;

namespace Assets.Scripts.AI.Tower
{
	public class TowerWeaponContext
	{
		public ICharacterView TowerCharacterView;
		public Armory.WeaponController Controller;

		public TowerWeaponContext(ICharacterView towerCharacterView, Armory.WeaponController controller)
		{
			TowerCharacterView = towerCharacterView;
			Controller = controller;

		}
	}
}
