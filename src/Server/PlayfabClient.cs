/*
 * Connects the game to PlayFab. It signs in by device id, keeps the title data returned at login
 * to build balance data, and runs named CloudScript functions for player data, missions, shop
 * content, purchases, upgrades and persistent state. Every outcome goes to a callback whose first
 * string argument is an error message, or null on success. Login has to run first, because
 * LoadBalanceData reads the title data it stores and GetAccountID returns the id it records.
 * LoadPlayerModel builds a PlayerModel in stages: initializePlayer reads the readonly data, then
 * the gold is adjusted, and then applyAssignments and applyPersistents lay saved choices and
 * per-item state over it, checked against BalanceService.
 */
using Assets.Scripts.Interfaces;
using Assets.Scripts.Models;
using Assets.Scripts.Models.Enums;
using Assets.Scripts.Services;
using Newtonsoft.Json;
using PlayFab;
using PlayFab.ClientModels;
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace Assets.Scripts.Server
{
    /// <summary>
    /// Implements IBackendClient explicitly, so its interface methods can only be called through an
    /// IBackendClient reference; GetAccountID is the one public member besides the constructor. An
    /// instance holds session state from login (title data and player id) that later calls depend
    /// on.
    /// </summary>
    public class PlayfabClient : IBackendClient
    {
        /// <summary>
        /// Compared in LoadBalanceData with the "ProjectVersion" title data entry. A mismatch is
        /// reported as an error, but the parsed balance data is still handed to the caller.
        /// </summary>
        private const int PROJECT_VERSION = 0;
        /// <summary>
        /// Written into PlayFabSettings only when no title id is already configured at login.
        /// </summary>
        private const string TITLE_ID = "YOUR_TITLE_ID";
        /// <summary>
        /// Sent as SpecificRevision on every CloudScript request in this class, so changing it here
        /// changes which server script revision all calls ask for.
        /// </summary>
        private int? SPECIFIC_REVISION = null;

        /// <summary>
        /// User data key under which SaveAssignments stores the serialized assignments.
        /// </summary>
        private const string ASSIGNMENTS_KEY = "Assignments";
        private const string DEFENDERS_PERSISTENT_KEY = "DefendersPersistent";
        private const string SPELLS_PERSISTENT_KEY = "SpellsPersistent";
        /// <summary>
        /// Asks PlayFab to return title data together with the login result, so Login can keep it
        /// without a separate request.
        /// </summary>
        private static readonly GetPlayerCombinedInfoRequestParams _loginParams = new GetPlayerCombinedInfoRequestParams() { GetTitleData = true };
        /// <summary>
        /// PlayFab's serializer plugin; only LoadPlayerModel uses it, to turn the untyped
        /// FunctionResult back into JSON, while the other calls use JsonConvert for that step.
        /// </summary>
        private static readonly ISerializerPlugin _serializer = PluginManager.GetPlugin<ISerializerPlugin>(PluginContract.PlayFab_Serializer);

        private BalanceService _balanceService;
        private TutorialService _tutorialService;
        private PurchaseManager _purchaseManager;
        /// <summary>
        /// Null until a login returns title data; LoadBalanceData reports an error while it is
        /// null.
        /// </summary>
        private Dictionary<string, string> _titleData;
        /// <summary>
        /// Read once in the constructor; when false, login and script timing lines are not logged,
        /// though server errors and script log statements still are.
        /// </summary>
        private bool _logServerScriptCalls;
        /// <summary>
        /// Set by a successful login callback and returned by GetAccountID.
        /// </summary>
        private string _playfabID;

        public PlayfabClient(BalanceService balanceService, TutorialService tutorialService, PurchaseManager purchaseManager)
        {
            _balanceService = balanceService;
            _tutorialService = tutorialService;
            _purchaseManager = purchaseManager;

            // GameObject.Find returns null when no object named GameManager exists, and logging
            // then stays off.
            var gameManager = GameObject.Find("GameManager");
            _logServerScriptCalls = gameManager != null ? gameManager.GetComponent<GameManager>().RequestsLogs : false;
        }

        void IBackendClient.Login(Action<string> callback)
        {
            // Start time used only to log the login round-trip duration.
            DateTime start = DateTime.Now;
            // An id that was configured before this call is left untouched.
            if (string.IsNullOrEmpty(PlayFabSettings.TitleId))
            {
                PlayFabSettings.TitleId = TITLE_ID; // PlayfFab API requires you to set your title Id
            }
            // CreateAccount set to true makes PlayFab create an account the first time this device
            // identifier logs in, instead of failing the login.
            PlayFabClientAPI.LoginWithAndroidDeviceID(new LoginWithAndroidDeviceIDRequest()
            {
                AndroidDeviceId = SystemInfo.deviceUniqueIdentifier,
                CreateAccount = true,
                InfoRequestParameters = _loginParams
            }, result =>
            {
                if (_logServerScriptCalls)
                {
                    // Seconds from the request to the response, printed with two decimals, e.g.
                    // 0.734 becomes "0.73".
                    float duration = (float)(DateTime.Now - start).TotalSeconds;
                    var log = string.Format("SERVER login    FlayFabId {0}    last login {1}    time {2} sec", result.PlayFabId,
                    result.LastLoginTime == null ? "null" : result.LastLoginTime.Value.ToLocalTime().ToString("yyyy-MM-dd HH:mm:ss"),
                    duration.ToString("0.00"));
                    Debug.Log(log);
                }
                // Recorded before the title data check, so GetAccountID returns the id even when
                // this callback then reports a missing title data error.
                _playfabID = result.PlayFabId;
                // Title data is stored only when present; otherwise the error is reported and
                // _titleData keeps its previous value, which is null after a first failed login.
                if (result.InfoResultPayload.TitleData != null)
                {
                    _titleData = result.InfoResultPayload.TitleData;
                    callback(null);
                }
                else
                {
                    callback("There is no TitleData in login result");
                }
            }, error => callback("Error during login: " + error.GenerateErrorReport()));
        }

        /// <summary>
        /// Checks that every required title data key exists, then deserializes each entry into
        /// BalanceData. Keys are checked one at a time, so only the first missing key is reported,
        /// with null data.
        /// </summary>
        void IBackendClient.LoadBalanceData(System.Action<string, BalanceData> callback)
        {
            if (_titleData != null)
            {
                if (!_titleData.ContainsKey("Enemy"))
                {
                    callback("Title data does not contain Enemy", null);
                    return;
                }
                if (!_titleData.ContainsKey("Weapon"))
                {
                    callback("Title data does not contain Weapon", null);
                    return;
                }
                if (!_titleData.ContainsKey("Defender"))
                {
                    callback("Title data does not contain Defender", null);
                    return;
                }
                if (!_titleData.ContainsKey("Spell"))
                {
                    callback("Title data does not contain Spell", null);
                    return;
                }
                if (!_titleData.ContainsKey("TowerUpgrade"))
                {
                    callback("Title data does not contain TowerUpgrade", null);
                    return;
                }
                if (!_titleData.ContainsKey("Coefficients"))
                {
                    callback("Title data does not contain Coefficients", null);
                    return;
                }
                if (!_titleData.ContainsKey("ProjectVersion"))
                {
                    callback("Title data does not contain ProjectVersion", null);
                    return;
                }
                // The three upgrade lists are required as well, checked in the same way inside a
                // loop.
                foreach (var key in new[] { "DefenderUpgrades", "WeaponUpgrades", "SpellUpgrades" })
                {
                    if (!_titleData.ContainsKey(key))
                    {
                        callback("Title data does not contain " + key, null);
                        return;
                    }
                }

                // Each base list gets its upgrade entries appended, so defenders, weapons and
                // spells each end up in a single collection of untyped dictionaries. Enemies,
                // tower levels and coefficients are instead deserialized into typed models.
                var defenders = JsonConvert.DeserializeObject<List<Dictionary<string, object>>>(_titleData["Defender"]);
                defenders.AddRange(JsonConvert.DeserializeObject<List<Dictionary<string, object>>>(_titleData["DefenderUpgrades"]));
                var weapons = JsonConvert.DeserializeObject<List<Dictionary<string, object>>>(_titleData["Weapon"]);
                weapons.AddRange(JsonConvert.DeserializeObject<List<Dictionary<string, object>>>(_titleData["WeaponUpgrades"]));
                var spells = JsonConvert.DeserializeObject<List<Dictionary<string, object>>>(_titleData["Spell"]);
                spells.AddRange(JsonConvert.DeserializeObject<List<Dictionary<string, object>>>(_titleData["SpellUpgrades"]));

                // ProjectVersion goes through int.Parse, so a non-numeric value throws here
                // instead of reaching the callback.
                var result = new BalanceData()
                {
                    EnemyModelCollection = JsonConvert.DeserializeObject<List<EnemyModel>>(_titleData["Enemy"]),
                    DefenderModelCollection = defenders,
                    WeaponModelCollection = weapons,
                    SpellModelCollection = spells,
                    TowerLevelModel = JsonConvert.DeserializeObject<List<TowerLevelModel>>(_titleData["TowerUpgrade"]),
                    BalanceCoefficients = JsonConvert.DeserializeObject<List<BalanceCoefficient>>(_titleData["Coefficients"]),
                    ProjectVersion = int.Parse(_titleData["ProjectVersion"])
                };
                // Example: title data "ProjectVersion" of "1" against PROJECT_VERSION 0 produces
                // callback("Wrong version", result), so the caller gets both an error and usable
                // data.
                if (result.ProjectVersion == PROJECT_VERSION)
                {
                    callback(null, result);
                }
                else
                {                    
                    callback("Wrong version", result);
                }
            }
            else
            {
                // Reached when Login has not run or did not return title data.
                callback("There is no title data", null);
            }

        }

        /// <summary>
        /// Builds a PlayerAssignments from the current model and stores it as JSON under
        /// ASSIGNMENTS_KEY with private permission. Only that one key is sent in the request. This
        /// is a plain user data update, not a CloudScript call, so no server log is printed.
        /// </summary>
        void IBackendClient.SaveAssignments(PlayerModel playerModel, Action<string> callback)
        {
            var assignments = new PlayerAssignments();
            assignments.Update(playerModel);

            var data = JsonConvert.SerializeObject(assignments);
            PlayFabClientAPI.UpdateUserData(
            new UpdateUserDataRequest()
            {
                Data = new Dictionary<string, string>()
            {
                {ASSIGNMENTS_KEY, data }
            },
                Permission = UserDataPermission.Private
            },
                result => callback(null),
                error => callback("Error during saving assignments: " + error.GenerateErrorReport())
            );
        }

        /// <summary>
        /// Runs the server function that returns readonly data, assignments and persistents, then
        /// turns them into a PlayerModel. It also returns the persistent update times and healing
        /// parameters.
        /// </summary>
        void IBackendClient.LoadPlayerModel(Action<string, LoadPlayerModelResult> callback)
        {
            DateTime start = DateTime.Now;
            PlayFabClientAPI.ExecuteCloudScript(
                new ExecuteCloudScriptRequest()
                {
                    FunctionName = "GetPlayerData",
                    GeneratePlayStreamEvent = true,
                    SpecificRevision = SPECIFIC_REVISION
                },
                result =>
                {
                    // Logging happens before the error check, so script failures are written to
                    // the log too.
                    printServerLogs(result, callTime: start);
                    // A script failure arrives inside a successful SDK result, so it is checked
                    // here; the SDK error callback only covers transport and API failures.
                    if (result.Error != null)
                    {
                        callback("Error during loading player readonly data: " + result.Error.Message, null);
                        return;
                    }
                    // FunctionResult is an untyped object. Serializing it and reading it back with
                    // JsonConvert converts it into the typed GetPlayerDataResult.
                    var str = _serializer.SerializeObject(result.FunctionResult);
                    GetPlayerDataResult playerData = JsonConvert.DeserializeObject<GetPlayerDataResult>(str);
                    // The order matters. initializePlayer creates the zones and inventory that
                    // applyAssignments looks up, and the -1 health and count placeholders that
                    // applyPersistents fills.
                    var playerModel = initializePlayer(playerData.ReadonlyData);
                    // The stored gold is lowered by the tutorial service's shift. For example, 500
                    // gold from the server and a shift of 100 leaves 400 in the model.
                    playerModel.Properties.Gold -= _tutorialService.GetGoldShift();
                    applyAssignments(playerModel, playerData.Assignments);
                    // The three persistent lists from the server response are bundled into one
                    // Persistents object for applyPersistents.
                    applyPersistents(playerModel, new Persistents() { Defenders = playerData.DefendersPersistent, Weapons = playerData.WeaponsPersistent, Spells = playerData.SpellsPersistent });
                    // Both last-updated times are converted to local time before they reach the
                    // caller.
                    callback(null, new LoadPlayerModelResult()
                    {
                        PlayerModel = playerModel,
                        DefendersPersistentLastUpdated = playerData.DefendersPersistentLastUpdated.ToLocalTime(),
                        SpellsPersistentLastUpdated = playerData.SpellsPersistentLastUpdated.ToLocalTime(),
                        HealingParameters = playerData.HealingParameters
                    });
                },
                error => callback("Error during loading player readonly data: " + error.GenerateErrorReport(), null)
            );
        }

        /// <summary>
        /// Runs the server reset function. Success carries no data, only a null error.
        /// </summary>
        void IBackendClient.ResetReadonlyPlayerData(Action<string> callback)
        {
            DateTime start = DateTime.Now;
            PlayFabClientAPI.ExecuteCloudScript(
               new ExecuteCloudScriptRequest()
               {
                   FunctionName = "ResetPlayerData",
                   GeneratePlayStreamEvent = true,
                   SpecificRevision = SPECIFIC_REVISION
               },
               result =>
               {
                   printServerLogs(result, callTime: start);
                   if (result.Error != null)
                   {
                       callback("Error during reset player readonly data: " + result.Error.Message);
                       return;
                   }
                   callback(null);
               },
               error => callback("Error during reset player readonly data: " + error.GenerateErrorReport())
           );
        }

        /// <summary>
        /// The server result is read as a bool, and both error paths also pass false, so the caller
        /// has to check the error string to tell a refused upgrade from a failure.
        /// </summary>
        void IBackendClient.UpgradeTower(Action<string, bool> callback)
        {
            DateTime start = DateTime.Now;
            PlayFabClientAPI.ExecuteCloudScript(
              new ExecuteCloudScriptRequest()
              {
                  FunctionName = "TowerUpgrade",
                  GeneratePlayStreamEvent = true,
                  SpecificRevision = SPECIFIC_REVISION
              },
              result =>
              {
                  printServerLogs(result, callTime: start);
                  if (result.Error != null)
                  {
                      callback("Error during getting rewards: " + result.Error.Message, false);
                      return;
                  }
                  var str = JsonConvert.SerializeObject(result.FunctionResult);
                  var requestResult = JsonConvert.DeserializeObject<bool>(str);
                  callback(null, requestResult);
              },
              error => callback("Error during getting rewards: " + error.GenerateErrorReport(), false)
          );
        }

        /// <summary>
        /// Packs the mission id, win flag and dead units power into an EndMissionRequest and sends
        /// it as a JSON string parameter. The server's reply is read as the list of rewards.
        /// </summary>
        void IBackendClient.FinishBattle(Action<string, List<Reward>> callback, bool won, int id, int power)
        {
            var data = JsonConvert.SerializeObject(new EndMissionRequest() { MissionId = id, Won = won, DeadUnitsPower = power });
            DateTime start = DateTime.Now;
            PlayFabClientAPI.ExecuteCloudScript(
                new ExecuteCloudScriptRequest()
                {
                    FunctionName = "MissionFinished",
                    FunctionParameter = data,
                    GeneratePlayStreamEvent = true,
                    SpecificRevision = SPECIFIC_REVISION
                },
                result =>
                {
                    printServerLogs(result, callTime: start);
                    if (result.Error != null)
                    {
                        callback("Error during getting rewards: " + result.Error.Message, null);
                        return;
                    }
                    var str = JsonConvert.SerializeObject(result.FunctionResult);
                    var rewards = JsonConvert.DeserializeObject<List<Reward>>(str);
                    callback(null, rewards);
                },
                error => callback("Error during getting rewards: " + error.GenerateErrorReport(), null)
            );
        }

        /// <summary>
        /// Fetches mission data from the server and deserializes it into MissionsData without
        /// further processing.
        /// </summary>
        void IBackendClient.GetMissions(Action<string, MissionsData> callback)
        {
            DateTime start = DateTime.Now;
            PlayFabClientAPI.ExecuteCloudScript(
                new ExecuteCloudScriptRequest()
                {
                    FunctionName = "GetMissions",
                    GeneratePlayStreamEvent = true,
                    SpecificRevision = SPECIFIC_REVISION
                },
                result =>
                {
                    printServerLogs(result, callTime: start);
                    if (result.Error != null)
                    {
                        callback("Error during getting missions: " + result.Error.Message, null);
                        return;
                    }
                    var str = JsonConvert.SerializeObject(result.FunctionResult);
                    var missions = JsonConvert.DeserializeObject<MissionsData>(str);
                    callback(null, missions);
                },
                error => callback("Error during getting missions: " + error.GenerateErrorReport(), null)
            );
        }

        /// <summary>
        /// Loads the sellable weapons, defenders and spells, then stamps each item with its catalog
        /// name. Purchase logs item.Catalog and sends the whole item as its parameter, so the
        /// catalog travels with the item.
        /// </summary>
        void IBackendClient.LoadShopContent(Action<string, ShopContent> callback)
        {
            DateTime start = DateTime.Now;
            PlayFabClientAPI.ExecuteCloudScript(
                new ExecuteCloudScriptRequest()
                {
                    FunctionName = "GetSellingItems",
                    GeneratePlayStreamEvent = true,
                    SpecificRevision = SPECIFIC_REVISION
                },
                result =>
                {
                    printServerLogs(result, callTime: start);
                    if (result.Error != null)
                    {
                        callback("Error during loading shop content: " + result.Error.Message, null);
                        return;
                    }
                    var str = JsonConvert.SerializeObject(result.FunctionResult);
                    var shop = JsonConvert.DeserializeObject<ShopContent>(str);
                    foreach (var weapon in shop.Weapons)
                    {
                        weapon.Catalog = "Weapons";
                    }
                    foreach (var defender in shop.Defenders)
                    {
                        defender.Catalog = "Defenders";
                    }
                    foreach (var spell in shop.Spells)
                    {
                        spell.Catalog = "Spells";
                    }
                    callback(null, shop);
                },
                error => callback("Error during loading shop content: " + error.GenerateErrorReport(), null)
            );
        }

        /// <summary>
        /// Loads resource bundles, then hands the real-money bundles to the purchase manager. The
        /// callback fires only from inside that manager's completion, after the localized prices
        /// are attached to the shop.
        /// </summary>
        void IBackendClient.LoadResourcesShopContent(Action<string, ResourcesShopContent> callback)
        {
            DateTime start = DateTime.Now;
            PlayFabClientAPI.ExecuteCloudScript(
                new ExecuteCloudScriptRequest()
                {
                    FunctionName = "GetSellingBundles",
                    GeneratePlayStreamEvent = true,
                    SpecificRevision = SPECIFIC_REVISION
                },
                result =>
                {
                    printServerLogs(result, callTime: start);
                    if (result.Error != null)
                    {
                        callback("Error during loading shop content: " + result.Error.Message, null);
                        return;
                    }
                    var str = JsonConvert.SerializeObject(result.FunctionResult);
                    var shop = JsonConvert.DeserializeObject<ResourcesShopContent>(str);
                    _purchaseManager.InitializePurchasing(shop.RealBundles, (Dictionary<string, LocalizedPrice> prices) =>
                    {
                        shop.LocalizedPrices = prices;
                        callback(null, shop);
                    });
                },
                error => callback("Error during loading shop content: " + error.GenerateErrorReport(), null)
            );
        }

        /// <summary>
        /// Sends the item itself as the script parameter. Two error layers are checked: the script
        /// failing, and the script's own PurchaseResult.Error. On success the same item object is
        /// returned, with its Id replaced by the server's ItemId.
        /// </summary>
        void IBackendClient.Purchase(SellingItemModel item, Action<string, SellingItemModel> callback)
        {
            DateTime start = DateTime.Now;
            PlayFabClientAPI.ExecuteCloudScript(
                new ExecuteCloudScriptRequest()
                {
                    FunctionName = "Purchase",
                    FunctionParameter = item,
                    GeneratePlayStreamEvent = true,
                    SpecificRevision = SPECIFIC_REVISION
                },
                result =>
                {
                    printServerLogs(result, callTime: start);
                    if (result.Error != null)
                    {
                        callback("Error during purchasing: " + result.Error.Message, null);
                        return;
                    }
                    var str = JsonConvert.SerializeObject(result.FunctionResult);
                    var res = JsonConvert.DeserializeObject<PurchaseResult>(str);
                    if (res.Error != null)
                    {
                        callback(res.Error, null);
                    }
                    else
                    {
                        // Cost entries are printed as "value key" joined by " & ". For example,
                        // costs of 100 gold and 2 scrolls print as "100 gold & 2 scrolls".
                        Debug.Log(string.Format("Purchased {0} from {1} for {2}", item.Kind, item.Catalog, string.Join(" & ", item.Cost.Select(x => x.Value + " " + x.Key).ToArray())));
                        item.Id = res.ItemId;
                        callback(null, item);
                    }
                },
                error => callback("Error during purchasing: " + error.GenerateErrorReport(), null)
            );
        }

        /// <summary>
        /// Real-money items first go through the purchase manager. The server call
        /// "OpenPurchasedBundles" then runs inside that manager's completion callback and sends no
        /// parameter. Any other currency goes straight to "PurchaseResourceBundle" with the item id
        /// as "Kind". Both paths return the server's NewResources dictionary.
        /// </summary>
        void IBackendClient.ResourcesPurchase(ResourcesShopItemModel item, Action<string, Dictionary<string, int>> callback)
        {
            if (item.Cost.Type == EShopCurrencyType.RM)
            {
                _purchaseManager.Purchase(item.Id, error =>
                {
                    DateTime start = DateTime.Now;
                    PlayFabClientAPI.ExecuteCloudScript(
                        new ExecuteCloudScriptRequest()
                        {
                            FunctionName = "OpenPurchasedBundles",
                            GeneratePlayStreamEvent = true,
                            SpecificRevision = SPECIFIC_REVISION
                        },
                        result =>
                        {
                            printServerLogs(result, callTime: start);
                            if (result.Error != null)
                            {
                                callback("Error during purchasing: " + result.Error.Message, null);
                                return;
                            }
                            var str = JsonConvert.SerializeObject(result.FunctionResult);
                            var requestResult = JsonConvert.DeserializeObject<PurchaseResourceBundleResult>(str);
                            // Besides the script-level error, the bundle result carries its own
                            // Error field, which is passed to the caller as it is.
                            if (requestResult.Error != null)
                            {
                                callback(requestResult.Error, null);
                            }
                            else
                            {
                                Debug.Log(string.Format("Purchased {0} from {1}", item.Id, "Bundles"));
                                callback(null, requestResult.NewResources);
                            }
                        },
                        errorPurchase => callback("Error during purchasing: " + errorPurchase.GenerateErrorReport(), null)
                    );
                });
            }
            else
            {
                // Non real-money branch: the server charges the in-game currency and opens the
                // bundle in one script call.
                DateTime start = DateTime.Now;
                PlayFabClientAPI.ExecuteCloudScript(
                    new ExecuteCloudScriptRequest()
                    {
                        FunctionName = "PurchaseResourceBundle",
                        FunctionParameter = new Dictionary<string, string>
                        {
                            { "Kind" , item.Id}
                        },
                        GeneratePlayStreamEvent = true,
                        SpecificRevision = SPECIFIC_REVISION
                    },
                    result =>
                    {
                        printServerLogs(result, callTime: start);
                        if (result.Error != null)
                        {
                            callback("Error during purchasing: " + result.Error.Message, null);
                            return;
                        }
                        var str = JsonConvert.SerializeObject(result.FunctionResult);
                        var requestResult = JsonConvert.DeserializeObject<PurchaseResourceBundleResult>(str);
                        if (requestResult.Error != null)
                        {
                            callback(requestResult.Error, null);
                        }
                        else
                        {
                            Debug.Log(string.Format("Purchased {0} from {1}", item.Id, "Bundles"));
                            callback(null, requestResult.NewResources);
                        }
                    },
                    error => callback("Error during purchasing: " + error.GenerateErrorReport(), null)
                );
            }
        }

        /// <summary>
        /// Sends the client's spell persistents and returns the list the server sends back, not the
        /// list that was sent.
        /// </summary>
        void IBackendClient.UpdateSpellsPersistents(List<SpellPersistentModel> clientPersistents, Action<string, List<SpellPersistentModel>> callback)
        {
            DateTime start = DateTime.Now;
            PlayFabClientAPI.ExecuteCloudScript(
                new ExecuteCloudScriptRequest()
                {
                    FunctionName = "UpdateSpellsPersistents",
                    FunctionParameter = clientPersistents,
                    GeneratePlayStreamEvent = true,
                    SpecificRevision = SPECIFIC_REVISION
                },
                result =>
                {
                    printServerLogs(result, callTime: start);
                    if (result.Error != null)
                    {
                        callback("Error during spells updating: " + result.Error.Message, null);
                        return;
                    }
                    var str = JsonConvert.SerializeObject(result.FunctionResult);
                    var serverPersistents = JsonConvert.DeserializeObject<List<SpellPersistentModel>>(str);
                    callback(null, serverPersistents);
                },
                error => callback("Error during spells updating: " + error.GenerateErrorReport(), null)
            );
        }

        /// <summary>
        /// The spell kind is sent as a bare string parameter rather than wrapped in a dictionary.
        /// </summary>
        void IBackendClient.BuySpellCharge(string kind, Action<string, BuySpellChargeResult> callback)
        {
            DateTime start = DateTime.Now;
            PlayFabClientAPI.ExecuteCloudScript(
                new ExecuteCloudScriptRequest()
                {
                    FunctionName = "BuySpellCharge",
                    FunctionParameter = kind,
                    GeneratePlayStreamEvent = true,
                    SpecificRevision = SPECIFIC_REVISION
                },
                result =>
                {
                    printServerLogs(result, callTime: start);
                    if (result.Error != null)
                    {
                        callback("Error during buying spell charge: " + result.Error.Message, null);
                        return;
                    }
                    var str = JsonConvert.SerializeObject(result.FunctionResult);
                    var res = JsonConvert.DeserializeObject<BuySpellChargeResult>(str);
                    callback(null, res);
                },
                error => callback("Error during buying spell charge: " + error.GenerateErrorReport(), null)
            );
        }

        /// <summary>
        /// Same pattern as UpdateSpellsPersistents, for defenders: the client list goes out and the
        /// server's list comes back to the caller.
        /// </summary>
        void IBackendClient.UpdateDefendersPersistents(List<DefenderPersistentModel> clientPersistents, Action<string, List<DefenderPersistentModel>> callback)
        {
            DateTime start = DateTime.Now;
            PlayFabClientAPI.ExecuteCloudScript(
                new ExecuteCloudScriptRequest()
                {
                    FunctionName = "UpdateDefendersPersistents",
                    FunctionParameter = clientPersistents,
                    GeneratePlayStreamEvent = true,
                    SpecificRevision = SPECIFIC_REVISION
                },
                result =>
                {
                    printServerLogs(result, callTime: start);
                    if (result.Error != null)
                    {
                        callback("Error during defenders updating: " + result.Error.Message, null);
                        return;
                    }
                    var str = JsonConvert.SerializeObject(result.FunctionResult);
                    var serverPersistents = JsonConvert.DeserializeObject<List<DefenderPersistentModel>>(str);
                    callback(null, serverPersistents);
                },
                error => callback("Error during defenders updating: " + error.GenerateErrorReport(), null)
            );
        }

        /// <summary>
        /// Identifies the defender by both Kind and Id in the parameter dictionary; the server's
        /// reply is read as BuyDefenderHealResult.
        /// </summary>
        void IBackendClient.BuyDefenderHeal(string kind, string id, Action<string, BuyDefenderHealResult> callback)
        {
            DateTime start = DateTime.Now;
            PlayFabClientAPI.ExecuteCloudScript(
                new ExecuteCloudScriptRequest()
                {
                    FunctionName = "BuyDefenderHeal",
                    FunctionParameter = new Dictionary<string, string>
                    {
                        { "Kind", kind },
                        { "Id", id }
                    },
                    GeneratePlayStreamEvent = true,
                    SpecificRevision = SPECIFIC_REVISION
                },
                result =>
                {
                    printServerLogs(result, callTime: start);
                    if (result.Error != null)
                    {
                        callback("Error during buying defender heal: " + result.Error.Message, null);
                        return;
                    }
                    var str = JsonConvert.SerializeObject(result.FunctionResult);
                    var res = JsonConvert.DeserializeObject<BuyDefenderHealResult>(str);
                    callback(null, res);
                },
                error => callback("Error during buying defender heal: " + error.GenerateErrorReport(), null)
            );
        }

        /// <summary>
        /// Sends the item kind and its catalog so the server can tell which collection to upgrade;
        /// the reply is read as UpgradeResult.
        /// </summary>
        void IBackendClient.Upgrade(string kind, string catalog, Action<string, UpgradeResult> callback)
        {
            DateTime start = DateTime.Now;
            PlayFabClientAPI.ExecuteCloudScript(
                new ExecuteCloudScriptRequest()
                {
                    FunctionName = "Upgrade",
                    FunctionParameter = new Dictionary<string, string>
                    {
                        { "Kind", kind },
                        { "Catalog", catalog }
                    },
                    GeneratePlayStreamEvent = true,
                    SpecificRevision = SPECIFIC_REVISION
                },
                result =>
                {
                    printServerLogs(result, callTime: start);
                    if (result.Error != null)
                    {
                        callback("Error during upgrade: " + result.Error.Message, null);
                        return;
                    }
                    var str = JsonConvert.SerializeObject(result.FunctionResult);
                    var res = JsonConvert.DeserializeObject<UpgradeResult>(str);
                    callback(null, res);
                },
                error => callback("Error during upgrade: " + error.GenerateErrorReport(), null)
            );
        }

        /// <summary>
        /// Copies the scalar properties from readonly data and turns health and max health into one
        /// InteractiveProperty. It then adds tower zones, looking up the tower model at index Level
        /// - 1, so a player at level 1 reads model 0.
        /// </summary>
        private PlayerModel initializePlayer(ReadonlyPlayerData playerData)
        {
            PlayerModel result = new PlayerModel();
            result.Properties.Name = playerData.Name;
            result.Properties.Expirience = playerData.Expirience;
            result.Properties.Level = playerData.Level;
            result.Properties.Health = new InteractiveProperty<int>(playerData.Health, playerData.MaxHealth);
            result.Properties.Gold = playerData.Gold;
            result.Properties.MaxGold = playerData.MaxGold;
            result.Properties.Scrolls = playerData.Scrolls;
            result.Properties.Food = playerData.Food;
            result.Properties.MaxDefenders = playerData.MaxDefenders;
            result.Properties.MaxSpells = playerData.MaxSpells;
            var towerModel = _balanceService.GetTowerLevelModel(playerData.Level - 1);
            // Zones are matched by enum name string and added in a fixed order: Bow, Rifle,
            // Ballista, Mortar. Any zone name the tower model lists outside these four is not
            // added.
            if (towerModel.Zones.Contains(EZoneType.Bow.ToString()))
            {
                addZone(result, EZoneType.Bow);
            }
            if (towerModel.Zones.Contains(EZoneType.Rifle.ToString()))
            {
                addZone(result, EZoneType.Rifle);
            }
            if (towerModel.Zones.Contains(EZoneType.Ballista.ToString()))
            {
                addZone(result, EZoneType.Ballista);
            }
            if (towerModel.Zones.Contains(EZoneType.Mortar.ToString()))
            {
                addZone(result, EZoneType.Mortar);
            }
            // Defenders start with Health -1, a placeholder that applyPersistents replaces. It
            // stays -1 when no persistent or balance entry is found for that defender.
            foreach (var defender in playerData.Defenders)
            {
                result.Defenders.Add(new DefenderPersistentModel()
                {
                    Kind = defender.Kind,
                    Id = defender.Id,
                    Health = -1
                });
            }
            // Weapons carry only their kind here; applyPersistents sets their upgrade level later.
            foreach (var weapon in playerData.Weapons)
            {
                result.Weapons.Add(new WeaponPersistentModel()
                {
                    Kind = weapon,
                });
            }
            // Spells start with Count -1, replaced by applyPersistents in the same way as defender
            // health.
            foreach (var spell in playerData.Spells)
            {
                result.Spells.Add(new SpellPersistentModel()
                {
                    Kind = spell,
                    Count = -1
                });
            }
            return result;
        }

        /// <summary>
        /// Lays the saved weapon, defender and spell choices over a freshly built model. An entry
        /// is applied only when its zone exists and the item is in the player's inventory; other
        /// entries are logged and skipped. Null assignments leave everything unassigned.
        /// </summary>
        void applyAssignments(PlayerModel playerModel, PlayerAssignments assignments)
        {
            if (assignments == null)
            {
                Debug.Log("Assignments not found on server");
                return;
            }
            // A weapon is assigned per zone type. A zone missing from TowerZones or a weapon
            // missing from inventory is logged as an error and ignored.
            foreach (var zoneType in assignments.Weapons.Keys)
            {
                var zone = playerModel.TowerZones.Where(f => f.ZoneType == zoneType).FirstOrDefault();
                if (zone != null)
                {
                    var weapon = assignments.Weapons[zoneType];
                    if (playerModel.Weapons.Where(w => w.Kind == weapon).Any())
                    {
                        zone.AssignedWeapon = weapon;
                    }
                    else
                    {
                        Debug.LogError(string.Format("Assigned weapon [{0}] missing in player's inventory", weapon));
                    }
                }
                else
                {
                    Debug.LogError(string.Format("Here is assigned weapon for unavailable floor [{0}]", zoneType));
                }
            }

            // This counter spans all zones, so MaxDefenders caps the total across the tower, not
            // each zone.
            int assignedDefenders = 0;

            // Zones are visited in the order the dictionary yields its keys, and cells from 0 to
            // MaxCells - 1, so earlier entries claim the limit first. Example: MaxDefenders 3,
            // with the first zone filling cells 0 and 1 and the next zone cells 0 and 2, drops the
            // defender for the second zone's cell 2. Zone types with no matching zone are skipped
            // without a log.
            foreach (var zoneType in assignments.Defenders.Keys)
            {
                var zone = playerModel.TowerZones.Where(f => f.ZoneType == zoneType).FirstOrDefault();
                if (zone != null)
                {
                    for (int i = 0; i < TowerZoneModel.MaxCells; i++)
                    {
                        string defender;
                        // Saved cell indexes outside 0 to MaxCells - 1 are never looked up, so
                        // they are dropped silently.
                        if (assignments.Defenders[zoneType].TryGetValue(i, out defender))
                        {
                            // Defenders are matched by Id, not by Kind, so two defenders of the
                            // same kind can occupy different cells.
                            var model = playerModel.Defenders.Where(d => d.Id == defender).FirstOrDefault();
                            if (model != null)
                            {
                                if (assignedDefenders < playerModel.Properties.MaxDefenders)
                                {
                                    // Writing by index relies on addZone having pre-filled
                                    // MaxCells entries in AssignedDefenders.
                                    zone.AssignedDefenders[i] = model.Id;
                                    assignedDefenders++;
                                }
                                else
                                {
                                    Debug.LogWarning(string.Format("Defender [{0}] is not assigned because it exceeds MaxDefenders limit", model.Kind));
                                }
                            }
                            else
                            {
                                Debug.LogError(string.Format("Assigned defender [{0}] missing in player's inventory", defender));
                            }
                        }
                    }
                }
            }

            // MaxSpells caps the total number of assigned spell slots, counted in the order of the
            // slot keys.
            int assignedSpells = 0;
            foreach (var slot in assignments.Spells.Keys)
            {
                var spellKind = assignments.Spells[slot];
                var hasSpell = playerModel.Spells.Where(s => s.Kind == spellKind).Any();
                if (hasSpell)
                {
                    if (assignedSpells < playerModel.Properties.MaxSpells)
                    {
                        playerModel.AssignedSpells[slot] = spellKind;
                        assignedSpells++;
                    }
                    else
                    {
                        Debug.LogWarning(string.Format("Spell [{0}] is not assigned because it exceeds MaxSpells limit", spellKind));
                    }
                }
                else
                {
                    Debug.LogError(string.Format("Assigned spell [{0}] missing in player's inventory", spellKind));
                }
              
            }
        }

        /// <summary>
        /// Fills each inventory item from its server persistent, using the balance entry at the
        /// persistent's upgrade level. Defenders are matched by both Id and Kind; weapons and
        /// spells by Kind only, taking the first match. An item with no persistent or no balance
        /// entry is logged and keeps its placeholder values.
        /// </summary>
        void applyPersistents(PlayerModel playerModel, Persistents persistents)
        {
            if (persistents == null)
            {
                Debug.LogError("Persistent not found on server");
                return;
            }
            foreach (var defender in playerModel.Defenders)
            {
                var defenderPersistent = persistents.Defenders.Where(d => d.Id == defender.Id && d.Kind == defender.Kind).FirstOrDefault();
                if (defenderPersistent == null)
                {
                    Debug.LogError(string.Format("Persistent for defender with id = {0} not found on server", defender.Id));
                    continue;
                }
                // The balance lookup uses the stored upgrade level as is, before a stored 0 is
                // shown as level 1 below.
                var balance = _balanceService.GetDefenderModel(defender.Kind, defenderPersistent.UpgradeLevel);
                if (balance == null)
                {
                    Debug.LogError(string.Format("Balance for defender with id = {0} not found on server", defender.Id));
                    continue;
                }
                // Health is clamped to the balance maximum. For example, a stored 120 with a max
                // of 100 gives 100, while a stored 80 stays 80.
                defender.Health = Mathf.Min(defenderPersistent.Health, balance.Health.MaxValue);
                defender.Statistics = defenderPersistent.Statistics;
                // A stored upgrade level of 0 is treated as level 1; any other value is kept.
                defender.UpgradeLevel = defenderPersistent.UpgradeLevel == 0 ? 1 : defenderPersistent.UpgradeLevel;
            }
            foreach (var weapon in playerModel.Weapons)
            {
                var weaponPersistent = persistents.Weapons.Where(w => w.Kind == weapon.Kind).FirstOrDefault();
                if (weaponPersistent == null)
                {
                    Debug.LogError(string.Format("Persistent for weapon with kind = {0} not found on server", weapon.Kind));
                    continue;
                }
                // The weapon balance entry is only checked for existence; none of its values are
                // copied into the weapon.
                var balance = _balanceService.GetWeaponModel(weapon.Kind, weaponPersistent.UpgradeLevel);
                if (balance == null)
                {
                    Debug.LogError(string.Format("Balance for weapon with kind = {0} not found on server", weapon.Kind));
                    continue;
                }
                weapon.UpgradeLevel = weaponPersistent.UpgradeLevel == 0 ? 1 : weaponPersistent.UpgradeLevel;
            }
            foreach (var spell in playerModel.Spells)
            {
                var spellPersistent = persistents.Spells.Where(s => s.Kind == spell.Kind).FirstOrDefault();
                if (spellPersistent == null)
                {
                    Debug.LogError(string.Format("Persistent for spell with kind = {0} not found on server", spell.Kind));
                    continue;
                }
                var balance = _balanceService.GetSpellModel(spell.Kind, spellPersistent.UpgradeLevel);
                if (balance == null)
                {
                    Debug.LogError(string.Format("Balance for spell with kind = {0} not found on server", spell.Kind));
                    continue;
                }
                // The charge count is clamped to the balance MaxCount in the same way as defender
                // health.
                spell.Count = Mathf.Min(spellPersistent.Count, balance.MaxCount);
                spell.UpgradeLevel = spellPersistent.UpgradeLevel == 0 ? 1 : spellPersistent.UpgradeLevel;
            }
        }

        /// <summary>
        /// Creates a level 1 zone whose AssignedDefenders list is pre-filled with MaxCells copies
        /// of Guid.Empty's string. The list must already have that length for applyAssignments to
        /// write cells by index.
        /// </summary>
        private void addZone(PlayerModel playerModel, EZoneType zoneType)
        {
            var model = new TowerZoneModel();
            model.Level = 1;
            model.ZoneType = zoneType;
            for (int i = 0; i < TowerZoneModel.MaxCells; i++)
                model.AssignedDefenders.Add(Guid.Empty.ToString());
            playerModel.TowerZones.Add(model);
        }

        /// <summary>
        /// Script errors arrive inside a successful call result, so they are logged here rather
        /// than in the SDK error callback. Callers then report the error instead of parsing the result.
        /// </summary>
        void printServerLogs(ExecuteCloudScriptResult result, DateTime? callTime = null)
        {
            if (result.Error != null)
            {
                Debug.LogError(string.Format("SERVER Error {0}: {1}\n{2}", result.Error.Error, result.Error.Message, result.Error.StackTrace));
            }
            // Timing is logged only when request logging was turned on in the constructor.
            if (_logServerScriptCalls)
            {
                // Without a call time, the client time is printed as "unknown".
                float? duration = null;
                if (callTime.HasValue)
                {
                    duration = (float)(DateTime.Now - callTime.Value).TotalSeconds;
                }
                // Memory is printed as bytes divided by 1024, so 2048 bytes shows as "2.0" KB.
                var log = string.Format("SERVER call {0} rev {5}    used {2}/15 API requests    memory {3} KB    cpu time {4} sec    server time {1} sec    client time {6} sec", result.FunctionName, result.ExecutionTimeSeconds.ToString("0.00"),
                       result.APIRequestsIssued, (result.MemoryConsumedBytes / 1024).ToString("0.0"), result.ProcessorTimeSeconds.ToString("0.00"), result.Revision, duration == null ? "unknown" : duration.Value.ToString("0.00"));
                Debug.Log(log);
            }
            // Every log statement the script produced is forwarded to the Unity log, with its Data
            // object appended after " | " when present.
            foreach (LogStatement logStatement in result.Logs)
            {
                var log = string.Format("SERVER [{0}]: {1}", logStatement.Level, logStatement.Message);
                if (logStatement.Data != null)
                {
                    log += " | " + logStatement.Data.ToString();
                }
                Debug.Log(log);
            }
        }

        /// <summary>
        /// Returns null until a login success callback has run.
        /// </summary>
        public string GetAccountID()
        {
            return _playfabID;
        }
    }

}
