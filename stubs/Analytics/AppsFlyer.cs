// Stand-in for the AppsFlyer Unity plugin (the static class AppsFlyer, global namespace), written from the
// game's calls. It logs what it is given with Debug.Log; nothing is sent.
using UnityEngine;

public static class AppsFlyer
{
    public static void setAppsFlyerKey(string key)
    {
        Debug.Log("AppsFlyer stand-in: dev key " + key);
    }

    public static void setAppID(string appId)
    {
        Debug.Log("AppsFlyer stand-in: app id " + appId);
    }

    public static void init(string devKey, string callbackObjectName)
    {
        Debug.Log("AppsFlyer stand-in: init with dev key " + devKey + ", callbacks to " + callbackObjectName + " (nothing is sent)");
    }
}
