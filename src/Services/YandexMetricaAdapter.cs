/*
 * Queues analytics events and reports them to AppMetrica one at a time, paced by a GameTimer.
 * Events added before a LoadedPlayerModelEvent arrives with an empty Error only wait in the queue;
 * that event sets _playerLoaded and starts the timer. After that, AddEvent starts a timer whenever
 * none is running. Update sends one event each time the timer expires and then re-arms it, and it
 * drops the timer once the queue is empty.
 */
using System;
using System.Collections.Generic;
using Assets.Scripts.Services.Events;
using Assets.Scripts.Utility;
using UnityEngine;
using Zenject;

namespace Assets.Scripts.Services
{
    internal class YandexEvent
    {
        public string Title;
        public Dictionary<string, object> Dict;
    }

    public class YandexMetricaAdapter : MonoBehaviour
    {
        /// <summary>
        /// Seconds between two reports. For example, three queued events go out about 1.5 s, 3 s
        /// and 4.5 s after the timer starts.
        /// </summary>
        private const float SEND_INTERVAL = 1.5f;

        private TimeService _timeService;
        private SubscriptionHolder _subscriptons;
        private GameTimer _timer;
        private bool _playerLoaded;
        private Queue<YandexEvent> _events = new Queue<YandexEvent>();

        [Inject]
        public void Inject(TimeService timeService, EventService eventService)
        {
            _timeService = timeService;
            _subscriptons = new SubscriptionHolder(eventService);
            _subscriptons.Subscribe<LoadedPlayerModelEvent>(handleLoadedPlayerModel);
        }

        public void Update()
        {
            // Clearing the timer on an empty queue lets the next AddEvent start a fresh interval.
            if (_events.Count == 0)
            {
                _timer = null;
                return;
            }
            if (_timer != null && _timer.Update())
            {
                var e = _events.Dequeue();
                try
                {
                    // A null or empty dictionary is reported with the title-only overload.
                    if (e.Dict == null || e.Dict.Count == 0)
                    {
                        AppMetrica.Instance.ReportEvent(e.Title);
                    }
                    else
                    {
                        AppMetrica.Instance.ReportEvent(e.Title, e.Dict);
                    }
                }
                catch
                {
                    // A failed report is logged by its title and is not queued again. The next
                    // interval still starts.
                    Debug.LogError("Error during event sending: "+e.Title);
                }
                // Send one event per interval. App metrica network component can not operate properly with event bursts
                _timer = new GameTimer(_timeService, SEND_INTERVAL);
            }
        }

        public void AddEvent(string title)
        {
            _events.Enqueue(new YandexEvent()
            {
                Title = title,
                Dict = null,
            });
            // Until the player has loaded, the event only waits. handleLoadedPlayerModel starts
            // the timer later.
            if (_timer == null && _playerLoaded)
            {
                _timer = new GameTimer(_timeService, SEND_INTERVAL);
            }
        }

        public void AddEvent(string title, Dictionary<string, object> dict)
        {
            _events.Enqueue(new YandexEvent()
            {
                Title = title,
                Dict = dict,
            });
            if (_timer == null && _playerLoaded)
            {
                _timer = new GameTimer(_timeService, SEND_INTERVAL);
            }
        }

        private bool handleLoadedPlayerModel(LoadedPlayerModelEvent e)
        {
            // A non-empty Error leaves sending off, and queued events stay where they are.
            if (String.IsNullOrEmpty(e.Error))
            {
                _playerLoaded = true;
                _timer = new GameTimer(_timeService, SEND_INTERVAL);
            }
            return true;
        }
    }
}
