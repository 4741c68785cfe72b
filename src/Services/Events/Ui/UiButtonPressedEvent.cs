/*
 * Reports a pressed UI button by its tag and GameObject; Data is an optional payload that stays
 * null unless the sender passes one.
 */
using UnityEngine;

namespace Assets.Scripts.Services.Events.Ui
{
    public class UiButtonPressedEvent
    {
        public UiButtonPressedEvent(string tag, GameObject buttonGameObject, object data = null)
        {
            Tag = tag;
            ButtonGameObject = buttonGameObject;
            Data = data;
        }

        public string Tag { get; }
        public GameObject ButtonGameObject { get; }
        public object Data { get; }
    }
}
