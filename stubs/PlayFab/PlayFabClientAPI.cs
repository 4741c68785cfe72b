// Stand-in for the PlayFab client SDK (namespace PlayFab), written from the game's calls. Nothing goes
// over a network: every call answers on the next frame, as a network call would. Login gives a player id made from
// the device id and, when asked, title data read from the game's own Resources/Balance text assets;
// user data is kept in memory per player. The game server's cloud scripts and its receipt validation
// are not rebuilt, so ExecuteCloudScript and ValidateGooglePlayPurchase answer with an error.
using System;
using System.Collections.Generic;
using System.Security.Cryptography;
using System.Text;
using Newtonsoft.Json;
using PlayFab.ClientModels;
using UnityEngine;

namespace PlayFab
{
    public static class PlayFabClientAPI
    {
        /// <summary>The title-data keys PlayfabClient.LoadBalanceData reads; each comes from Resources/Balance/&lt;key&gt;.</summary>
        private static readonly string[] _balanceKeys =
        {
            "Enemy", "Weapon", "WeaponUpgrades", "Defender", "DefenderUpgrades", "Spell", "SpellUpgrades", "TowerUpgrade", "Coefficients"
        };
        private const string NoServer = "the game server is not available here (its cloud scripts are not rebuilt)";

        private class Player
        {
            public DateTime? LastLoginTime;
            public readonly Dictionary<string, string> UserData = new Dictionary<string, string>();
        }

        private static readonly object _sync = new object();
        private static readonly Dictionary<string, Player> _players = new Dictionary<string, Player>();
        private static string _loggedIn;

        public static void LoginWithAndroidDeviceID(LoginWithAndroidDeviceIDRequest request, Action<LoginResult> resultCallback, Action<PlayFabError> errorCallback)
        {
            if (string.IsNullOrEmpty(request.AndroidDeviceId))
            {
                PlayerLoop.Post(() => errorCallback(new PlayFabError("LoginWithAndroidDeviceID: no device id")));
                return;
            }
            var id = PlayerId(request.AndroidDeviceId);
            var result = new LoginResult { PlayFabId = id };
            Player player;
            lock (_sync)
            {
                if (!_players.TryGetValue(id, out player) && request.CreateAccount == true)
                {
                    _players[id] = player = new Player();
                }
                if (player != null)
                {
                    result.LastLoginTime = player.LastLoginTime;
                    player.LastLoginTime = DateTime.UtcNow;
                    _loggedIn = id;
                }
            }
            if (player == null)
            {
                PlayerLoop.Post(() => errorCallback(new PlayFabError("LoginWithAndroidDeviceID: no account for this device")));
                return;
            }
            if (request.InfoRequestParameters != null)
            {
                result.InfoResultPayload = new GetPlayerCombinedInfoResultPayload
                {
                    TitleData = request.InfoRequestParameters.GetTitleData ? TitleData() : null
                };
            }
            PlayerLoop.Post(() => resultCallback(result));
        }

        public static void UpdateUserData(UpdateUserDataRequest request, Action<UpdateUserDataResult> resultCallback, Action<PlayFabError> errorCallback)
        {
            bool saved = false;
            lock (_sync)
            {
                if (_loggedIn != null)
                {
                    if (request.Data != null)
                    {
                        foreach (var pair in request.Data)
                        {
                            _players[_loggedIn].UserData[pair.Key] = pair.Value;
                        }
                    }
                    saved = true;
                }
            }
            if (saved)
            {
                PlayerLoop.Post(() => resultCallback(new UpdateUserDataResult()));
            }
            else
            {
                PlayerLoop.Post(() => errorCallback(new PlayFabError("UpdateUserData: not logged in")));
            }
        }

        public static void ExecuteCloudScript(ExecuteCloudScriptRequest request, Action<ExecuteCloudScriptResult> resultCallback, Action<PlayFabError> errorCallback)
        {
            PlayerLoop.Post(() => errorCallback(new PlayFabError("ExecuteCloudScript " + request.FunctionName + ": " + NoServer)));
        }

        public static void ValidateGooglePlayPurchase(ValidateGooglePlayPurchaseRequest request, Action<ValidateGooglePlayPurchaseResult> resultCallback, Action<PlayFabError> errorCallback)
        {
            PlayerLoop.Post(() => errorCallback(new PlayFabError("ValidateGooglePlayPurchase: " + NoServer)));
        }

        /// <summary>A stable id for a device: 16 hex digits of the SHA-256 of its id.</summary>
        private static string PlayerId(string deviceId)
        {
            return Convert.ToHexString(SHA256.HashData(Encoding.UTF8.GetBytes(deviceId)), 0, 8);
        }

        /// <summary>The balance text assets that exist, by key, and ProjectVersion "0".</summary>
        private static Dictionary<string, string> TitleData()
        {
            var data = new Dictionary<string, string>();
            foreach (var key in _balanceKeys)
            {
                var asset = Resources.Load<TextAsset>("Balance/" + key);
                if (asset != null)
                {
                    data[key] = asset.text;
                }
            }
            data["ProjectVersion"] = "0";
            return data;
        }
    }

    public static class PlayFabSettings
    {
        public static string TitleId { get; set; }
    }

    public class PlayFabError
    {
        public PlayFabError(string errorMessage)
        {
            ErrorMessage = errorMessage;
        }

        public string ErrorMessage { get; private set; }

        public string GenerateErrorReport()
        {
            return ErrorMessage;
        }
    }

    public enum PluginContract
    {
        PlayFab_Serializer
    }

    public interface ISerializerPlugin
    {
        string SerializeObject(object obj);
    }

    /// <summary>Hands out the one plugin the game asks for: a serializer on Newtonsoft.Json.</summary>
    public static class PluginManager
    {
        private static readonly ISerializerPlugin _serializer = new NewtonsoftSerializer();

        public static T GetPlugin<T>(PluginContract contract) where T : class
        {
            var plugin = contract == PluginContract.PlayFab_Serializer ? _serializer as T : null;
            if (plugin == null)
            {
                throw new NotSupportedException("No " + typeof(T).Name + " plugin for " + contract);
            }
            return plugin;
        }

        private class NewtonsoftSerializer : ISerializerPlugin
        {
            public string SerializeObject(object obj)
            {
                return JsonConvert.SerializeObject(obj);
            }
        }
    }
}
