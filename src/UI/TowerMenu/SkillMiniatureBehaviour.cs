/*
 * Sets only the icon for a skill model, using the same type and Floor branching as the skill info
 * panel but with no text; a null, unknown model or unmatched Floor leaves the previous sprite in
 * place.
 */
using UnityEngine;
using Assets.Scripts.Models;
using Assets.Scripts.Models.Enums;
using UnityEngine.UI;

namespace Assets.Scripts.UI.TowerMenu
{
	public class SkillMiniatureBehaviour : MonoBehaviour, IModelHolder
	{
		public Image Icon;

		public Sprite MortarIcon;
		public Sprite RifleIcon;
		public Sprite BallistaIcon;
		public Sprite BowIcon;
		public Sprite ElementalIcon;
		public Sprite ArmorPenetrationIcon;
		public Sprite StunIcon;

		SkillModel _model;

		void IModelHolder.SetModel(object model)
		{
			_model = model as SkillModel;
			refresh();
		}

		void refresh()
		{
			if (_model is DamageSkillModel)
			{
				updateDamageSkillInfo((DamageSkillModel)_model);
			}
			else if (_model is ElementalSkillModel)
			{
				Icon.sprite = ElementalIcon;
			}
			else if (_model is ArmorPenetrationSkillModel)
			{
				Icon.sprite = ArmorPenetrationIcon;
			}
			else if (_model is StunSkillModel)
			{
				Icon.sprite = StunIcon;
			}
		}

		void updateDamageSkillInfo(DamageSkillModel damageSkill)
		{
			switch (damageSkill.Floor)
			{
				case EZoneType.Mortar:
					Icon.sprite = MortarIcon;
					break;

				case EZoneType.Rifle:
					Icon.sprite = RifleIcon;
					break;

				case EZoneType.Ballista:
					Icon.sprite = BallistaIcon;
					break;

				case EZoneType.Bow:
					Icon.sprite = BowIcon;
					break;
			}
		}
	}
}
