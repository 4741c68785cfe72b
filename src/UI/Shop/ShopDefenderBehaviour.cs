/*
 * Fills a defender card's content. SetModel fetches the level-1 DefenderModel for the item's kind
 * from BalanceService, writes the localized name, creates a skill miniature for each skill under
 * SkillPanel and places the defender's avatar prefab under DefenderPanel. Quality and unlock level
 * come from that model. InitLock changes nothing, so a locked defender card keeps its full
 * content.
 */
namespace Assets.Scripts.UI.Shop
{
    using UnityEngine;
    using UnityEngine.UI;
    using Zenject;

    using Assets.Scripts.Interfaces;
    using Assets.Scripts.Utility;
    using Assets.Scripts.Models;
    using Assets.Scripts.Services;
    using Assets.Scripts.Models.Enums;
    using Assets.Scripts.Factories;

    public class ShopDefenderBehaviour : MonoBehaviour, IModelHolder, IShopCardContent
    {
        public Text DefenderName;
        public GameObject SkillPanel;
        public GameObject DefenderPanel;

        private UiService _uiService;
        private BalanceService _balanceService;
        private LocalizationService _localizationService;

        private DefenderModel _defenderModel;

        [Inject]
        public void Inject(UiService uiService, BalanceService balanceService, LocalizationService localizationService)
        {
            _uiService = uiService;
            _balanceService = balanceService;
            _localizationService = localizationService;
        }

        public void SetModel(object model)
        {
            var item = model as SellingItemModel;
            // Level 1 is looked up regardless of the item, so the card shows the defender's base
            // stats, quality and unlock level.
            _defenderModel = _balanceService.GetDefenderModel(item.Kind, 1);

            init(_defenderModel);
        }

        public EQuality GetQuality()
        {
            return _defenderModel.Quality;
        }

        public int GetUnlockLevel()
        {
            return _defenderModel.PlayerLevel;
        }

        public void InitLock()
        {
        }

        private void init(DefenderModel defenderModel)
        {   
            DefenderName.text = _localizationService.LocalizeName(defenderModel.Kind);

            foreach (var skill in defenderModel.Skills)
            {
                FactoryDescriptionBuilder skillBld = FactoryDescriptionBuilder
                    .Object(EFactoryType.UI).Model(skill).Parent(SkillPanel)
                    .Prefab("TowerMenu\\SkillMiniature");

                var skillMiniatureGo = _uiService.Factory.Create(skillBld.Build());

                // The first child of each miniature is recentred on its parent, with pivot and
                // both anchors at (0.5, 0.5), and scaled to 1.5 times its size. A missing object
                // or an empty miniature is skipped.
                if (skillMiniatureGo != null && skillMiniatureGo.transform.childCount > 0)
                {
                    var skillRect = skillMiniatureGo.transform.GetChild(0).GetComponent<RectTransform>();
                    skillRect.pivot = Vector2.one / 2;
                    skillRect.anchorMin = Vector2.one / 2;
                    skillRect.anchorMax = Vector2.one / 2;
                    skillRect.localScale = Vector3.one * 1.5f;
                }
            }
            
            // The avatar prefab is chosen by the defender's Kind. The position given here is
            // overridden below once the anchors are set.
            FactoryDescriptionBuilder bld = FactoryDescriptionBuilder
                .Object(EFactoryType.UI).Parent(DefenderPanel)
                .Prefab("TowerMenu\\Defenders\\" + defenderModel.Kind)
                .AtPosition(DefenderPanel.transform.localPosition);

            var avatarGO = _uiService.Factory.Create(bld.Build());

            if (avatarGO != null)
            {
                var avatarRect = avatarGO.GetComponent<RectTransform>();
                // Pivot and anchors at the bottom centre with a zero anchored position make the
                // avatar stand on the bottom edge of DefenderPanel, centred horizontally.
                avatarRect.pivot = new Vector2(0.5f, 0);
                avatarRect.anchorMin = new Vector2(0.5f, 0);
                avatarRect.anchorMax = new Vector2(0.5f, 0);
                avatarRect.anchoredPosition = Vector2.zero;
                AvatarMaker avatarMaker = avatarGO.GetComponent<AvatarMaker>();
                // Removes the AvatarMaker component from this avatar instance. Unity destroys
                // components at the end of the frame, not at once.
                Destroy(avatarMaker);
            }
        }
    }
}
