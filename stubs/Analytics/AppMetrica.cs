// Stand-in for the Yandex AppMetrica Unity plugin (global namespace), written from the game's calls.
// Events are recorded in memory and logged with Debug.Log; nothing is sent. The game's own files already
// declare ConfigUpdateHandler and YandexAppMetricaRequestDeviceIDError, so they are not declared here.
using System.Collections.Generic;
using UnityEngine;

public interface IYandexAppMetrica
{
    void ReportEvent(string message);
    void ReportEvent(string message, IDictionary<string, object> parameters);
}

/// <summary>Named by the game's ConfigUpdateHandler; no member is used.</summary>
public struct YandexAppMetricaConfig
{
}

public static class AppMetrica
{
    private static readonly Recorder _recorder = new Recorder();

    public static IYandexAppMetrica Instance
    {
        get { return _recorder; }
    }

    /// <summary>Every event reported so far, in order; the parameters are a copy, or null.</summary>
    public static IReadOnlyList<(string Name, IDictionary<string, object> Parameters)> ReportedEvents
    {
        get { lock (_recorder.Events) return _recorder.Events.ToArray(); }
    }

    private class Recorder : IYandexAppMetrica
    {
        public readonly List<(string Name, IDictionary<string, object> Parameters)> Events = new List<(string, IDictionary<string, object>)>();

        public void ReportEvent(string message)
        {
            ReportEvent(message, null);
        }

        public void ReportEvent(string message, IDictionary<string, object> parameters)
        {
            var copy = parameters == null ? null : new Dictionary<string, object>(parameters);
            lock (Events)
                Events.Add((message, copy));
            var text = "AppMetrica stand-in (not sent): " + message;
            if (copy != null)
            {
                foreach (var pair in copy)
                {
                    text += " " + pair.Key + "=" + pair.Value;
                }
            }
            Debug.Log(text);
        }
    }
}
