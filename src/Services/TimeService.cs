/*
 * Pauses and resumes game time by switching Unity's timeScale between 0 and 1, and reports a frame
 * delta that is 0 while paused.
 */
using Assets.Scripts.Interfaces;
using UnityEngine;

namespace Assets.Scripts.Services
{
    public class TimeService : ITimeService
    {
        private bool _active = true;

        public bool Active
        {
            get
            {
                return _active;
            }
            set
            {
                Time.timeScale = value ? 1 : 0;
                _active = value;
            }
        }

        public float DeltaTime
        {
            get
            {
                // Returns 0 while inactive, whatever Unity reports.
                if (!Active)
                {
                    return 0;
                }
                return Time.deltaTime;
            }
        }
    }
}
