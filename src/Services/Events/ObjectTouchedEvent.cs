/*
 * Reports a touched GameObject with the Casting and UiTouched flags; constructor arguments map in
 * order to Object, Casting and UiTouched.
 */
using UnityEngine;

namespace Assets.Scripts.Services.Events
{
    public class ObjectTouchedEvent
    {
        public ObjectTouchedEvent(GameObject obj, bool casting, bool uiTouched)
        {
            Object = obj;
            Casting = casting;
            UiTouched = uiTouched;
        }

        public GameObject Object { get; }
        public bool Casting { get; }
        public bool UiTouched { get; }
    }
}
