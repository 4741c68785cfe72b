/*
 * Thin wrappers that format a message with string.Format and send it to Unity's log at debug,
 * warning or error level; literal braces in log must be doubled.
 */
using UnityEngine;

namespace Assets.Scripts.Utility
{
    public static class LogUtil
    {
        public static void Debug(string log, params object[] p)
        {
            UnityEngine.Debug.Log(string.Format(log, p));
        }

        public static void Warning(string log, params object[] p)
        {
            UnityEngine.Debug.LogWarning(string.Format(log, p));
        }

        public static void Error(string log, params object[] p)
        {
            UnityEngine.Debug.LogError(string.Format(log, p));
        }
    }
}
