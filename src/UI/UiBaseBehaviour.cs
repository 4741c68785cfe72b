/*
 * Base UI behaviour that forwards Unity's Awake and OnDestroy messages to overridable hooks, so
 * subclasses extend handleAwake and handleDestroy instead of redefining the messages.
 */
using UnityEngine;

namespace Assets.Scripts.UI
{
    public class UiBaseBehaviour : MonoBehaviour
    {
        #region Data

        public bool Pause;

        #endregion

        #region Methods

        public void Awake()
        {
            handleAwake();
        }

        public void OnDestroy()
        {
            handleDestroy();
        }

        protected virtual void handleAwake()
        {
        }

        protected virtual void handleDestroy()
        {
        }

        #endregion
    }
}
