/*
 * A shared instance loads the Prefabs/Dummy resource once, when the static field is initialized,
 * and spawns unrotated copies of it at a given position.
 */
using UnityEngine;

namespace Assets.Scripts.Factories
{
    public class DummyFactory
    {
        public static DummyFactory Instance = new DummyFactory();
        private readonly Object _dummy;

        protected DummyFactory()
        {
            _dummy = Resources.Load("Prefabs/Dummy");
        }

        public GameObject Create(Vector3 position)
        {
            return (GameObject)Object.Instantiate(_dummy, position, Quaternion.identity);
        }
    }
}
