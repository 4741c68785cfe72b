/*
 * Draws one spell card, showing the spell's sprite and the player's remaining count, greyed with
 * EmptyColor when none are left. Its model comes from SetModel, which also looks up the player's
 * persistent entry of the same Kind. Start subscribes to persistent updates so the count
 * refreshes, and OnDestroy disposes the subscription. Remove and Move pass slot changes to
 * MagicManager.
 */
using System.Linq;
using Assets.Scripts.Factories;
using UnityEngine;
using Zenject;
using System;
using Assets.Scripts.Models;
using Assets.Scripts.Managers;
using UnityEngine.UI;
using Assets.Scripts.Utility;
using Assets.Scripts.Services;
using Assets.Scripts.Services.Events;

namespace Assets.Scripts.UI.TowerMenu
{
	public class SpellCardBehaviour : MonoBehaviour
	{
		private const string SPELL_KEY = "spell_key";

		public Image SpellImage;
		public Color EmptyColor;
		public Text Counter;

		private SpellModel _model;
		private SpellPersistentModel _persistent;
		private SpriteCache _spriteCache;
		private MagicManager _magicManager;
		private EventService _eventService;
		private GameModelService _gameModelService;
		private SubscriptionHolder _subscriptions;

		[Inject]
		public void Inject(SpriteCache spriteCache, MagicManager magicManager, EventService eventService, GameModelService gameModelService)
		{
			_spriteCache = spriteCache;
			_magicManager = magicManager;
			_eventService = eventService;
			_gameModelService = gameModelService;
		}

		public void Start()
		{
			// Subscribing in Start means updates sent before Start are missed; SetModel does its
			// own lookup, so the first draw does not depend on an event.
			_subscriptions = new SubscriptionHolder(_eventService);
			_subscriptions.Subscribe<SpellsPersistentsUpdatedEvent>(handleSpellsPersistentsUpdated);
		}

		public void OnDestroy()
		{
			_subscriptions.Dispose();
		}

		public void SetModel(SpellModel model)
		{
			_model = model;
			_persistent = _gameModelService.PlayerModel.Spells.Where(s => s.Kind == _model.Kind).FirstOrDefault();

			refresh();
		}

		public void Remove()
		{
			_magicManager.RemoveSpell(_model.Kind);
		}

		public void Move(DragSlotBehaviour slot)
		{
			// The spell is removed first and then reassigned, so it leaves its old slot before it
			// takes the new one. The slot's Tag is unwrapped with SPELL_KEY, and Convert.ToInt32
			// throws if what remains is not numeric.
			_magicManager.RemoveSpell(_model.Kind);

			int index = Convert.ToInt32(EventIdHelper.DewrapId(SPELL_KEY, slot.Tag));
			_magicManager.AssignSpell(_model.Kind, index);
		}

		private void refresh()
		{
			SpellImage.sprite = _spriteCache.GetSprite("Spells/" + _model.Kind);

			// Example: a Count of 0 tints the image with EmptyColor and blanks the counter; a
			// Count of 3 restores white and shows "3".
			if (_persistent.Count == 0)
			{
				SpellImage.color = EmptyColor;
			}
			else
			{
				SpellImage.color = Color.white;
			}

			int count = _persistent.Count;
			Counter.text = count == 0 ? string.Empty : count.ToString();
		}

		/// <summary>
		/// Обновление счетчика заклинаний
		/// </summary>
		private bool handleSpellsPersistentsUpdated(SpellsPersistentsUpdatedEvent e)
		{
			// Unity overloads equality, so `this != null` is false once the component is
			// destroyed; this drops events that arrive after destruction, and the _model check
			// skips events that arrive before SetModel.
			if (this != null && gameObject != null && _model != null)
			{
				_persistent = _gameModelService.PlayerModel.Spells.Where(s => s.Kind == _model.Kind).FirstOrDefault();
				refresh();
			}

			return true;
		}
	}
}
