/*
 * Fills an icon and a localized description for the skill model passed through
 * IModelHolder.SetModel, choosing the branch by the model's runtime type. Damage skills branch
 * again on their Floor zone. Each stored fraction is scaled to a whole percent before it is handed
 * to the localizer as the format argument.
 */
using UnityEngine;
using Assets.Scripts.Models;
using Zenject;
using Assets.Scripts.Services.Events.Ui;
using Assets.Scripts.Services;
using UnityEngine.UI;
using Assets.Scripts.Models.Enums;

namespace Assets.Scripts.UI.TowerMenu
{
	public class SkillInfoBehaviour : MonoBehaviour, IModelHolder
	{
		public Image Icon;
		public Text Description;

		public Sprite MortarIcon;
		public Sprite RifleIcon;
		public Sprite BallistaIcon;
		public Sprite BowIcon;
		public Sprite ElementalIcon;
		public Sprite ArmorPenetrationIcon;
		public Sprite StunIcon;

		SkillModel _model;

		private LocalizationService _localizationService;

		[Inject]
		public void Inject(LocalizationService localizationService)
		{
			_localizationService = localizationService;
		}

		void IModelHolder.SetModel(object model)
		{
			// A model that is not a SkillModel becomes null, no branch in refresh matches, and the
			// previous icon and text stay on screen.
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

				// Mathf.Round rounds halves to even, so an AddChancePercent of 0.125 gives 12.5
				// and then 12, while 0.257 gives 26.
				float percent = Mathf.Round(100 * ((ElementalSkillModel)_model).AddChancePercent);
				Description.text = _localizationService.Localize("skill-elemental-info", percent);
			}
			else if (_model is ArmorPenetrationSkillModel)
			{
				Icon.sprite = ArmorPenetrationIcon;

				float percent = Mathf.Round(100 * ((ArmorPenetrationSkillModel)_model).PenetrationPercent);
				Description.text = _localizationService.Localize("skill-penetration-info", percent);
			}
			else if (_model is StunSkillModel)
			{
				Icon.sprite = StunIcon;

				float percent = Mathf.Round(100 * ((StunSkillModel)_model).AddChancePercent);
				Description.text = _localizationService.Localize("skill-stun-info", percent);
			}

		}

		void updateDamageSkillInfo(DamageSkillModel damageSkill)
		{
			float percent = Mathf.Round(100 * damageSkill.AddDamagePercent);

			// A Floor other than the four zones handled here leaves both icon and description
			// unchanged.
			switch (damageSkill.Floor)
			{
				case EZoneType.Mortar:
					Icon.sprite = MortarIcon;
					Description.text = _localizationService.Localize("skill-mortar-info", percent);
					break;

				case EZoneType.Rifle:
					Icon.sprite = RifleIcon;
					Description.text = _localizationService.Localize("skill-rifle-info", percent);
					break;

				case EZoneType.Ballista:
					Icon.sprite = BallistaIcon;
					Description.text = _localizationService.Localize("skill-ballista-info", percent);
					break;

				case EZoneType.Bow:
					Icon.sprite = BowIcon;
					Description.text = _localizationService.Localize("skill-bow-info", percent);
					break;
			}
		}
	}
}
