/*
 * Lets a pooled object send itself back: Hide moves it under the object tagged PoolContainer, when
 * one exists, and asks its PoolFactory to deactivate it. Initialize must run before Hide, since
 * Hide uses the stored factory and kind.
 */
using UnityEngine;

namespace Assets.Scripts.Factories
{
    public class PoolObject : MonoBehaviour
    {
        public void Initialize(PoolFactory poolFactory, string kind)
        {
            _factory = poolFactory;
            _kind = kind;
        }

        public void Hide()
        {
            putInPoolContainer();
            _factory.Hide(gameObject, _kind);
        }

        private void putInPoolContainer()
        {
            var poolContainer = GameObject.FindGameObjectWithTag("PoolContainer");
            if (poolContainer != null)
            {
                // SetParent keeps the world position here, so the object stays where it was until
                // it is reused.
                transform.SetParent(poolContainer.transform);
            }
        }

        private PoolFactory _factory;

        private string _kind;
    }
}
