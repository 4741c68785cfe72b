// Stand-in for the AppsFlyer Unity plugin (the static class AppsFlyer, global namespace), written from the
// game's calls. It records and logs what it is given with Debug.Log; nothing is sent.
using UnityEngine;

public static class AppsFlyer
{
    public static string AppsFlyerKey { get; private set; }
    public static string AppId { get; private set; }
    public static string CallbackObjectName { get; private set; }
    public static bool Initialized { get; private set; }

    public static void setAppsFlyerKey(string key)
    {
        AppsFlyerKey = key;
        Debug.Log("AppsFlyer stand-in: dev key " + key);
    }

    public static void setAppID(string appId)
    {
        AppId = appId;
        Debug.Log("AppsFlyer stand-in: app id " + appId);
    }

    public static void init(string devKey, string callbackObjectName)
    {
        AppsFlyerKey = devKey;
        CallbackObjectName = callbackObjectName;
        Initialized = true;
        Debug.Log("AppsFlyer stand-in: init with dev key " + devKey + ", callbacks to " + callbackObjectName + " (nothing is sent)");
    }
}
