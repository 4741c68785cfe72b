/*
 * Holds up to 200 created objects of one kind and hands back inactive ones for reuse. An object
 * counts as free exactly when it is inactive, so hiding an object means deactivating it.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace Assets.Scripts.Factories
{
    public class Pool
    {
        private List<GameObject> _pool = new List<GameObject>();

        public GameObject GetUnactiveObject()
        {
            // Unity's null check is also true for destroyed objects, so entries destroyed
            // elsewhere are dropped and reported as an error before the search.
            var emptyObjectRefs = _pool.Where(o => o == null).ToList();

            if (emptyObjectRefs.Count > 0)
            {
                _pool = _pool.Where(o => o != null).ToList();
                Debug.LogError("Don't exist GameObject for PoolObject");
            }

            return _pool.FirstOrDefault(f => !f.activeSelf);
        }

        /// <summary>
        /// The cap counts active and inactive objects alike.
        /// </summary>
        public bool CanAddObject()
        {
            return _pool.Count < _maxCount;
        }

        public void Add(GameObject obj)
        {
            _pool.Add(obj);
        }

        public void Hide(GameObject obj)
        {
            // Objects that aren't in this pool are ignored.
            var hideObject = _pool.FirstOrDefault(f => f == obj);

            if (hideObject != null)
                hideObject.SetActive(false);
        }

        public void Clear()
        {
            foreach (var obj in _pool)
            {
                Object.Destroy(obj);
            }

            _pool.Clear();
        }

        private int _maxCount = 200;
    }
}
