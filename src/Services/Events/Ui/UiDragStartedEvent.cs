/*
 * Reports the GameObject on which a UI drag has just started.
 */
using UnityEngine;

namespace Assets.Scripts.Services.Events.Ui
{
    public class UiDragStartedEvent
    {
        public UiDragStartedEvent(GameObject gameObject)
        {
            GameObject = gameObject;
        }

        public GameObject GameObject { get; }
    }
}
