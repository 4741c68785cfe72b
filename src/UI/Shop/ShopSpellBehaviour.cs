/*
 * Fills a spell card's content from the item's kind. The level-1 SpellModel from BalanceService
 * gives the unlock level, and the icon comes from SpriteCache under "Spells/" plus the kind.
 */
namespace Assets.Scripts.UI.Shop
{
    using UnityEngine;
    using UnityEngine.UI;
    using Zenject;

    using Assets.Scripts.Interfaces;
    using Assets.Scripts.Factories;
    using Assets.Scripts.Models;
    using Assets.Scripts.Models.Enums;
    using Assets.Scripts.Services;

    public class ShopSpellBehaviour : MonoBehaviour, IModelHolder, IShopCardContent
    {
        public Image Spell;

        private SpriteCache _spriteCache;
        private SpellModel _spellModel;
        private BalanceService _balanceService;

        
        [Inject]
        public void Inject(SpriteCache spriteCache, BalanceService balanceService)
        {
            _spriteCache = spriteCache;
            _balanceService = balanceService;
        }

        public void SetModel(object model)
        {
            var item = model as SellingItemModel;
            // The model is kept only for GetUnlockLevel. The sprite is found by the item's kind
            // directly.
            _spellModel = _balanceService.GetSpellModel(item.Kind, 1);

            Spell.sprite = _spriteCache.GetSprite("Spells/" + item.Kind);
        }

        public EQuality GetQuality()
        {
            // Every spell reports Common, so the card always shows the common frame. InitLock
            // leaves the icon unchanged.
            return EQuality.Common;
        }

        public int GetUnlockLevel()
        {
            return _spellModel.PlayerLevel;
        }

        public void InitLock()
        {            
        }
    }
}
