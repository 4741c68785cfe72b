/*
 * Shows the tower upgrade screen and carries out the upgrade. initAll reads the player's tower
 * level and the balance tables to fill in current stats, green "+n" gains for the next level, and
 * the gold and scroll costs, and it sets _upgradePossible. The upgrade button calls the backend
 * only when that flag is set. The backend's answer in checkoutUpgradePermission then raises the
 * level, deducts the costs, applies the new health, slots and zones, saves assignments, plays
 * sounds, sends events and calls initAll again to refresh the screen.
 */
namespace Assets.Scripts.UI.Buildings
{
     using Assets.Scripts.Managers;
     using Assets.Scripts.Models;
     using Assets.Scripts.Models.Enums;
     using Assets.Scripts.Server;
     using Assets.Scripts.Services;
     using Assets.Scripts.Services.Events;
     using Assets.Scripts.Services.Events.Ui;
     using Assets.Scripts.Interfaces;
     using System;
	using System.Linq;
     using UnityEngine;
     using UnityEngine.UI;
     using Zenject;

     public class TowerUpgradeBehaviour : BackstackHandlerBehaviour
     {
          public Text TopText;
          public Text TowerLevelText;
          public Text HealthCount;
          public Text SlotsCount;
          public Text RoomsCount;
          public Text MagicCount;
          public Text PlayerLevelText;
          public Text UpgradeText;
          public Image UpgradeButtonLight;
          public Image RedFon;
          public Text GoldText;
          public Text ScrollsText;
          private UiService _uiService;
          private GameModelService _gameModelService;
          private LocalizationService _localizationService;
          private BalanceService _balanceService;
          private bool _upgradePossible;
          /// <summary>
          /// Cost text colour used when the player can afford a cost; an unaffordable cost switches
          /// its text to red instead.
          /// </summary>
          private Color32 _standartColor = new Color32(216, 172, 87, 255);
          private IBackendClient _backendClient;
          private EventService _eventService;
          private TutorialService _tutorialService;
          private MagicManager _magicManager;
          private SoundManager _soundManager;

          [Inject]
          public void Inject(SoundManager soundManager, EventService eventService, UiService uiService, ShopManager shopManager, LocalizationService localizationService, GameModelService gameModelService, TimeService timeService, BalanceService balanceService, IBackendClient backendClient, TutorialService tutorialService, MagicManager magicManager)
          {
               this._soundManager = soundManager;
               this._uiService = uiService;
               this._gameModelService = gameModelService;
               this._localizationService = localizationService;
               this._balanceService = balanceService;
               this._backendClient = backendClient;
               this._eventService = eventService;
               this._tutorialService = tutorialService;
               this._magicManager = magicManager;
          }

          /// <summary>
          /// Fills the screen once on start; after a granted upgrade, initAll runs again from the
          /// backend callback.
          /// </summary>
          public void Start()
          {
               this.initAll();
          }
		
          public void HandleBackButtonClick()
          {
               this._soundManager.SoundPlayByType("Button_3");
               this._uiService.PopBackstack(null);
          }

          /// <summary>
          /// _upgradePossible comes from the most recent initAll, so the click is ignored at max
          /// level or while any cost is unaffordable. All model changes wait for the backend
          /// callback.
          /// </summary>
          public void HandleUpgradeButtonClick()
          {
               if(!this._upgradePossible)
               {
                    return;
               }

               this._backendClient.UpgradeTower(this.checkoutUpgradePermission);
          }

          /// <summary>
          /// An error is only logged, and a denied permission returns silently; in both cases the
          /// local model is left untouched.
          /// </summary>
          private void checkoutUpgradePermission(string error, bool permission)
          {
               if(!string.IsNullOrEmpty(error))
               {
                    Debug.LogError("Upgrade error: " + error);
                    return;
               }
			
               if(!permission)
               {
                    return;
               }
			
               // The level is raised first, so newTowerLevel - 1 indexes the same balance row that
               // initAll showed as the upgrade target. Going from level 2 to 3, initAll read row
               // 2, and this reads row 3 - 1 = 2, so the deducted costs are the displayed ones.
               this._gameModelService.PlayerModel.Properties.Level++;
               var newTowerLevel = this._gameModelService.PlayerModel.Properties.Level;
               var towerNewLevelModel = this._balanceService.GetTowerLevelModel(newTowerLevel - 1);
			
               // Only cost types "AU" (gold) and "SC" (scrolls) are deducted; other types are
               // skipped, matching the two cost texts that initAll fills.
               foreach(var cost in towerNewLevelModel.Cost)
               {
                    switch(cost.Type)
                    {
                         case "AU":
                              this._gameModelService.PlayerModel.Properties.Gold -= cost.Count;
                              break;

                         case "SC":
                              this._gameModelService.PlayerModel.Properties.Scrolls -= cost.Count;
                              break;
                    }
               }
			
               // Tells resource displays the new gold and scroll totals; the middle argument is
               // passed as null.
               this._eventService.SendMessage(new UIMainResourcesChangeEvent(this._gameModelService.PlayerModel.Properties.Gold, null, this._gameModelService.PlayerModel.Properties.Scrolls));
			
               // The tower is healed to full: both the current value and the maximum take the new
               // level's health.
               this._gameModelService.PlayerModel.Properties.Health.MaxValue = towerNewLevelModel.Health;
             this._gameModelService.PlayerModel.Properties.Health.Value = towerNewLevelModel.Health;

             this._gameModelService.PlayerModel.Properties.MaxDefenders = towerNewLevelModel.Slots;
             this._gameModelService.PlayerModel.Properties.MaxSpells = towerNewLevelModel.MagicSlots;

             // Zones are added only when the new level lists more zones than the tower has. Each
             // listed name is parsed to EZoneType (Enum.Parse throws on an unknown name), and only
             // types not yet present get a new zone.
             if (towerNewLevelModel.Zones.Count > this._gameModelService.PlayerModel.TowerZones.Count)
             {
			     foreach(var zoneStr in towerNewLevelModel.Zones)
			     {
				     var roomType = (EZoneType)Enum.Parse(typeof(EZoneType), zoneStr);
				     var tz = this._gameModelService.PlayerModel.TowerZones.FirstOrDefault(z=>z.ZoneType == roomType);
				     if (tz == null)
				     {
					     // A new zone starts at level 1, with MaxCells defender entries each
					     // filled with the empty Guid string.
					     var towerZone = new TowerZoneModel();
					     towerZone.Level = 1;
					     towerZone.ZoneType = roomType;
					     for (var j = 0; j < TowerZoneModel.MaxCells; ++j)
					     {
						     towerZone.AssignedDefenders.Add(Guid.Empty.ToString());
					     }
					     // The zone's weapon is the first owned weapon whose balance model belongs
					     // to this zone; with none owned the zone is left without a weapon.
					     var zoneWeapon = this._gameModelService.PlayerModel.Weapons.FirstOrDefault(weapon => this._gameModelService.GetWeapon(weapon.Kind).ZoneType == roomType);
					     if (zoneWeapon != null)
					     {
						     towerZone.AssignedWeapon = zoneWeapon.Kind;
					     }
					     this._gameModelService.PlayerModel.TowerZones.Add(towerZone);
				     }
			     }
		     }
			
               // Saving is handed to the backend with a callback, and a failure is only logged;
               // the local level, resources and zones stay changed either way.
               this._backendClient.SaveAssignments(this._gameModelService.PlayerModel, saveError =>
               {
                    if(saveError != null)
                    {
                         Debug.LogError(saveError);
                    }
               });

               this._soundManager.SoundPlayByType("Upgrade");
               this._soundManager.SoundPlayByType("TowerUpgrade");
               this._eventService.SendMessage(new TowerUpgradedEvent());

               // During the tutorial, reaching tower level 2 assigns the "heal-castle" spell, with
               // 0 as the second argument.
               if(_tutorialService.Showing && this._gameModelService.PlayerModel.Properties.Level == 2)
               {
                    this._magicManager.AssignSpell("heal-castle", 0);
               }

               // UpgratedTower is sent before initAll, which itself sends TowerUpgrade, so
               // listeners receive both triggers in that order.
               this._eventService.SendMessage(new TutorialTriggerEvent(ETutorialTrigger.UpgratedTower));			
               this.initAll();
          }
		
          /// <summary>
          /// Tower level L uses balance row L - 1. Below CheckoutMaxTowerLevel the target is L + 1,
          /// and its row L is compared with the current row. At the maximum, upgradeLevel stays 0
          /// and the cost and upgrade parts are switched off.
          /// </summary>
          private void initAll()
          {
               var upgradeLevel = 0;
               var towerCurrentLevelModel = this._balanceService.GetTowerLevelModel(this._gameModelService.PlayerModel.Properties.Level - 1);
               if(this._gameModelService.PlayerModel.Properties.Level < this._balanceService.CheckoutMaxTowerLevel())
               {
                    upgradeLevel = this._gameModelService.PlayerModel.Properties.Level + 1;
               }
               else
               {
                    upgradeLevel = 0;
               }
               if(upgradeLevel > 0)
               {
                    this.TopText.text = this._localizationService.Localize("building-head");
                    this.TopText.text += " " + upgradeLevel;
               }
               else
               {
                    this.TopText.text = this._localizationService.Localize("building-tower-maxlevel");
                    this.TowerLevelText.text = this._localizationService.Localize("building-tower-maxlevel");
               }
               // Runs at every level, so TowerLevelText ends as the localized level label followed
               // by the current level.
               this.TowerLevelText.text = this._localizationService.Localize("building-tower-level");
               this.TowerLevelText.text += " " + this._gameModelService.PlayerModel.Properties.Level;
               this.HealthCount.text = towerCurrentLevelModel.Health.ToString();
               this.SlotsCount.text = towerCurrentLevelModel.Slots.ToString();
               this.RoomsCount.text = towerCurrentLevelModel.Zones.Count.ToString();
               this.MagicCount.text = towerCurrentLevelModel.MagicSlots.ToString();
               if(upgradeLevel > 0)
               {
                    var towerUpgradeLevelModel = this._balanceService.GetTowerLevelModel(upgradeLevel - 1);
                    // Each gain is appended in green only when it is positive. For example, health
                    // rising from 500 to 650 shows "500 (+150)", while an unchanged or lower value
                    // shows the plain number.
                    var difference = towerUpgradeLevelModel.Health - towerCurrentLevelModel.Health;
                    if(difference > 0)
                    {
                         this.HealthCount.text += " <color=#00ff00ff>(+" + difference + ")</color>";
                    }
                    difference = towerUpgradeLevelModel.Slots - towerCurrentLevelModel.Slots;
                    if(difference > 0)
                    {
                         this.SlotsCount.text += " <color=#00ff00ff>(+" + difference + ")</color>";
                    }
                    difference = towerUpgradeLevelModel.Zones.Count - towerCurrentLevelModel.Zones.Count;
                    if(difference > 0)
                    {
                         this.RoomsCount.text += " <color=#00ff00ff>(+" + difference + ")</color>";
                    }
                    difference = towerUpgradeLevelModel.MagicSlots - towerCurrentLevelModel.MagicSlots;
                    if(difference > 0)
                    {
                         this.MagicCount.text += " <color=#00ff00ff>(+" + difference + ")</color>";
                    }
                    // The flag starts true and any unaffordable cost clears it. For example, 100
                    // gold against an AU cost of 150 turns GoldText red and blocks the upgrade,
                    // even if scrolls suffice.
                    this._upgradePossible = true;
                    foreach(var cost in towerUpgradeLevelModel.Cost)
                    {
                         switch(cost.Type)
                         {
                              case "AU":
                                   if(this._gameModelService.PlayerModel.Properties.Gold < cost.Count)
                                   {
                                        this._upgradePossible = false;
                                        this.GoldText.color = new Color32(231, 1, 51, 255);
                                   }
                                   else
                                   {
                                        this.GoldText.color = this._standartColor;
                                   }
                                   this.GoldText.text = cost.Count.ToString();
                                   break;

                              case "SC":
                                   if(this._gameModelService.PlayerModel.Properties.Scrolls < cost.Count)
                                   {
                                        this._upgradePossible = false;
                                        this.ScrollsText.color = new Color32(231, 1, 51, 255);
                                   }
                                   else
                                   {
                                        this.ScrollsText.color = this._standartColor;
                                   }
                                   this.ScrollsText.text = cost.Count.ToString();
                                   break;
                         }
                    }
                    // Exactly one of the two is enabled: the glow when the upgrade is affordable,
                    // the red background when it is not.
                    if(this._upgradePossible)
                    {
                         this.UpgradeButtonLight.enabled = true;
                         this.RedFon.enabled = false;
                    }
                    else
                    {
                         this.UpgradeButtonLight.enabled = false;
                         this.RedFon.enabled = true;
                    }
               }
               else
               {
                    // At max level the glow object is deactivated rather than just disabled, both
                    // costs read 0, and the click handler stays blocked.
                    this.RedFon.enabled = false;
                    this.UpgradeButtonLight.gameObject.SetActive(false);
                    this.GoldText.text = "0";
                    this.ScrollsText.text = "0";
                    this._upgradePossible = false;
               }

               // Sent on every refresh, including the first one from Start.
               this._eventService.SendMessage(new TutorialTriggerEvent(ETutorialTrigger.TowerUpgrade));
          }
     }
}
