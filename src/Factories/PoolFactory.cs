/*
 * Wraps ObjectFactory with one Pool per kind string, so Create reuses an inactive object of the
 * requested kind before it builds a new one. Each new object gets a PoolObject component that
 * points back at this factory, which lets the object return itself through Hide. A battle state
 * change to anything other than Started destroys all pooled objects, so pools last for a single
 * battle.
 */
using Assets.Scripts.Services;
using Assets.Scripts.Services.Events;
using Assets.Scripts.Utility;
using System.Collections.Generic;
using UnityEngine;

namespace Assets.Scripts.Factories
{
    public class PoolFactory : IFactory
    {
        public PoolFactory(ObjectFactory factory,
            EventService eventService)
        {
            _factory = factory;
            _subscriptions = new SubscriptionHolder(eventService);
            _subscriptions.Subscribe<BattleStateChangeEvent>(
                handleBattleStateChangeEvent);
        }

        private ObjectFactory _factory;

        private FactoryDescription _description;

        private Dictionary<string, Pool> _pools = new Dictionary<string, Pool>();

        private SubscriptionHolder _subscriptions;

        public GameObject Create(FactoryDescription description)
        {
            // Pools are created on the first Create for a kind; Hide and Clear never create one.
            var pool = getPool(description.Kind, true);
            if (pool == null)
            {
                return null;
            }

            var obj = pool.GetUnactiveObject();
            // If no object is inactive and the pool already holds 200, or if the factory fails,
            // Create returns null rather than go past the cap.
            if (obj == null)
            {
                if (pool.CanAddObject())
                {
                    obj = create(description);
                    if (obj != null)
                    {
                        pool.Add(obj);
                        return obj;
                    }
                }
            }
            else
            {
                // The object is activated before InitOnReuse, so it is already active when its
                // model holders receive the new model.
                obj.SetActive(true);
                _factory.InitOnReuse(obj, description);
                return obj;
            }

            return null;
        }

        public void Hide(GameObject obj, string kind)
        {
            var pool = getPool(kind);
            if (pool != null)
            {
                pool.Hide(obj);
            }
        }

        public void Clear()
        {
            foreach (var pool in _pools.Values)
            {
                pool.Clear();
            }
            _pools.Clear();
        }

        private Pool getPool(string kind, bool create = false)
        {
            Pool pool = null;

            if (!_pools.TryGetValue(kind, out pool))
            {
                if (create)
                {
                    pool = new Pool();
                    _pools.Add(kind, pool);
                }
            }

            return pool;
        }

        private GameObject create(FactoryDescription description)
        {
            var obj = _factory.Create(description);
            if (obj == null)
                return null;

            // A PoolObject already on the prefab is reused rather than adding a second one.
            var poolObject = obj.GetComponent<PoolObject>();
            if (poolObject == null)
                poolObject = obj.AddComponent<PoolObject>();
            poolObject.Initialize(this, description.Kind);

            return obj;
        }

        /// <summary>
        /// Any state other than Started destroys every pooled object and drops all pools, so
        /// objects from one battle are never reused in the next.
        /// </summary>
        private bool handleBattleStateChangeEvent(BattleStateChangeEvent e)
        {
            if (e.State != EBattleState.Started)
            {
                Clear();
            }

            return true;
        }
    }
}
