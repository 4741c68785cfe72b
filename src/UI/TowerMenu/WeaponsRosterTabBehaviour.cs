/*
 * Builds the weapons tab of a roster screen. It lists the player's weapons usable in the tower's
 * zones, draws a background of at least five rows, and fills a three-per-row grid of cards padded
 * with empty ones. Start reads the quick-assign flag and optional zone filter from a
 * RosterBehaviour two levels up. It then runs gatherWeapons, initBackground and the initWeapons
 * coroutine in that order, because the last two use the list and row count gathered first.
 * Pressing a card either returns the weapon through the backstack or opens its info screen.
 */
namespace Assets.Scripts.UI.TowerMenu
{
	using Assets.Scripts.Factories;
	using Assets.Scripts.Models;
	using Assets.Scripts.Models.Enums;
	using Assets.Scripts.Services;
	using Assets.Scripts.Services.Events;
	using Assets.Scripts.Services.Events.Ui;
	using Assets.Scripts.UI.Buildings;
	using Assets.Scripts.Utility;
	using System;
	using System.Collections;
	using System.Linq;
	using UnityEngine;
	using Zenject;

	public class WeaponsRosterTabBehaviour : MonoBehaviour
	{
		/// <summary>
		/// Key wrapped into each card's tag so that presses on this tab's cards can be told apart
		/// from other UI button events.
		/// </summary>
		private const string WEAPON_ROSTER_KEY = "weapon_roster_key";
		private const int ROW_LENGTH = 3;
		private const int MIN_ROWS = 5;
		public GameObject Content;
		public GameObject Background;
		public GameObject AnyRosterBgSpaceTopPrefab;
		public GameObject WeaponsRosterBgTopPrefab;
		public GameObject WeaponsRosterBgCenterPrefab;
		public GameObject AnyRosterBgSpaceBottomPrefab;
		public GameObject WeaponCardPrefab;

		private int _count;
		private int _rows;
		private bool _quickAssign;
		private EZoneType? _zoneType;
		private EventService _eventService;
		
		private UiService _uiService;
		private ExternalPrefabFactory _externalPrefabFactory;
		private GameModelService _gameModelService;
		private SubscriptionHolder _subscriptions;
		private System.Collections.Generic.List<string> _weapons;

		[Inject]
		public void Inject(EventService eventService, UiService uiService, GameModelService gameModelService, ExternalPrefabFactory externalPrefabFactory)
		{
			_eventService = eventService;
			_uiService = uiService;
			_externalPrefabFactory = externalPrefabFactory;
			_gameModelService = gameModelService;
			// The subscription lasts from injection until OnDestroy disposes it.
			_subscriptions = new SubscriptionHolder(_eventService);
			_subscriptions.Subscribe<UiButtonPressedEvent>(this.handleCellTouch);
		}

		public void OnDestroy()
		{
			this._subscriptions.Dispose();
		}

		// Use this for initialization
		public void Start()
		{
			// Without a RosterBehaviour there, quick assign stays off and _zoneType stays null,
			// which means no zone filter.
			var rosterBehaviour = this.gameObject.transform.parent.parent.gameObject.GetComponent<RosterBehaviour>();
			if(rosterBehaviour != null)
			{
				_quickAssign = rosterBehaviour.QuickAssign;
				_zoneType = rosterBehaviour.ZoneType;
			}
			this.gatherWeapons();
			this.initBackground();
			this.StartCoroutine(this.initWeapons());
		}
		
		private void gatherWeapons()
		{
			var zones = _gameModelService.PlayerModel.TowerZones.Select(z => z.ZoneType).ToList();
			// Keeps weapons of the chosen zone (or all weapons when no zone is set) whose zone the
			// tower already has, ordered by highest PlayerLevel first.
			_weapons = _gameModelService.PlayerModel.Weapons
				.Select(w => _gameModelService.GetWeapon(w.Kind))
				.Where(w => w.ZoneType == this._zoneType || this._zoneType == null)
				.Where(w => zones.Contains(w.ZoneType))
				.OrderByDescending(w => w.PlayerLevel)
				.Select(w => w.Kind)
				.ToList();
			this._count = this._weapons.Count;
			// Rows round up: 7 weapons give ceil(7 / 3) = 3 rows.
			this._rows = Mathf.CeilToInt(_count / (float)WeaponsRosterTabBehaviour.ROW_LENGTH);
		}

		private void initBackground()
		{
			var bgTopSpaceDescription = FactoryDescriptionBuilder.Prototype(this.AnyRosterBgSpaceTopPrefab)
				.UseDefaultPrefabPosition().Parent(this.Background).Build();
			this._externalPrefabFactory.Create(bgTopSpaceDescription);
			var bgTopDescription = FactoryDescriptionBuilder.Prototype(this.WeaponsRosterBgTopPrefab)
				.UseDefaultPrefabPosition().Parent(this.Background).Build();
			this._externalPrefabFactory.Create(bgTopDescription);
			             
			// At least MIN_ROWS centre pieces are drawn so a short list still fills the panel, and
			// each piece receives its row index.
			for(var i = 0; i < Math.Max(this._rows, WeaponsRosterTabBehaviour.MIN_ROWS); ++i)
			{
				var bgCenterDescription = FactoryDescriptionBuilder.Prototype(this.WeaponsRosterBgCenterPrefab)
					.UseDefaultPrefabPosition().Parent(this.Background).Build();
				var bgCenter = this._externalPrefabFactory.Create(bgCenterDescription);
				var centerBehaviour = bgCenter.GetComponent<DefendersRosterBgCenterBehaviour>();
				centerBehaviour.SetIndex(i);
			}

			// The bottom edge reuses the top description and is then rotated.
			var bottomBg = this._externalPrefabFactory.Create(bgTopDescription);
			var bottomBehaviour = bottomBg.GetComponent<DefendersRosterBgTopBehaviour>();
			bottomBehaviour.Rotate();

			var bgBottomSpaceDescription = FactoryDescriptionBuilder.Prototype(this.AnyRosterBgSpaceBottomPrefab)
				.UseDefaultPrefabPosition().Parent(this.Background).Build();
			this._externalPrefabFactory.Create(bgBottomSpaceDescription);
		}

		private IEnumerator initWeapons()
		{
			var builder = FactoryDescriptionBuilder.Prototype(this.WeaponCardPrefab)
				.UseDefaultPrefabPosition().Parent(this.Content).Build();
			foreach(var weaponKind in this._weapons)
			{
				var card = this._externalPrefabFactory.Create(builder);
				var weaponCard = card.GetComponent<WeaponCardBehaviour>();
				weaponCard.SetModel(this._gameModelService.GetWeapon(weaponKind));
				weaponCard.SetMode(this._quickAssign ? WeaponCardMode.PurpleRoster : WeaponCardMode.BlueRoster);
				weaponCard.Tag = EventIdHelper.WrapId(WEAPON_ROSTER_KEY, weaponKind);
				weaponCard.Enabled = true;
			}

			// Pads the grid to whole rows and to at least MIN_ROWS rows. For 7 weapons: 3 rows,
			// add = (5 - 3) * 3 = 6, plus 3 * 3 - 7 = 2, giving 8 empty cards and 15 cards in
			// total. For 20 weapons: 7 rows, add = 0, plus 1 empty card.
			var add = this._rows < WeaponsRosterTabBehaviour.MIN_ROWS ? (WeaponsRosterTabBehaviour.MIN_ROWS - this._rows) * WeaponsRosterTabBehaviour.ROW_LENGTH : 0;
			for(var i = 0; i < add + (this._rows * WeaponsRosterTabBehaviour.ROW_LENGTH - this._count); ++i)
			{
				var card = this._externalPrefabFactory.Create(builder);
				var weaponCard = card.GetComponent<WeaponCardBehaviour>();
				weaponCard.SetModel(null);
				weaponCard.SetMode(this._quickAssign ? WeaponCardMode.PurpleRoster : WeaponCardMode.BlueRoster);
			}

			// Waiting until the end of the frame lets the created cards exist before the tutorial
			// trigger is sent.
			yield return new WaitForEndOfFrame();
			_eventService.SendMessage(new TutorialTriggerEvent(ETutorialTrigger.RosterMenuWeaponTab));
		}

		private bool handleCellTouch(UiButtonPressedEvent arg)
		{
			// Only tags that dewrap under this tab's key to a non-null id are handled; empty cards
			// get no tag. The handler returns true in every case.
			var id = EventIdHelper.DewrapId(WEAPON_ROSTER_KEY, arg.Tag);
			if(id != null)
			{
				var weaponModel = this._gameModelService.GetWeapon(id);
				if(this._quickAssign)
				{
					this._uiService.PopBackstack(new WeaponSelectorResult(weaponModel));
				}
				else
				{
					// The player's own record for this weapon kind, or null if none matches.
					var weaponPersistentModel = this._gameModelService.PlayerModel.Weapons.Where(w => w.Kind == weaponModel.Kind).FirstOrDefault();
					var towerMenuWeaponInfoParams = new TowerMenuWeaponInfoParams(weaponModel, weaponPersistentModel);
					this._uiService.AddToBackstack("TowerMenu\\WeaponInfo", towerMenuWeaponInfoParams);
				}
			}
			return true;
		}
	}
}
