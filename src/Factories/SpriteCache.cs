/*
 * Loads sprites from Resources by name and keeps up to 50 of them, unloading the oldest load once
 * a 51st is added.
 */
using System.Collections.Generic;
using UnityEngine;

namespace Assets.Scripts.Factories
{
    public class SpriteCache
    {
        public Sprite GetSprite(string name)
        {
            Sprite sprite;
            if (_data.TryGetValue(name, out sprite))
            {
                return sprite;
            }

            sprite = Resources.Load<Sprite>(name);

            // The queue is in load order and cache hits don't move a name, so the 51st distinct
            // load evicts the first sprite loaded even if it was just requested. A failed load is
            // cached as null and also takes a slot.
            _queue.Enqueue(name);
            if (_queue.Count > MAX_COUNT)
            {
                var removable = _queue.Dequeue();
                Resources.UnloadAsset(_data[removable]);
                _data.Remove(removable);
            }

            _data[name] = sprite;

            return sprite;
        }

        private const int MAX_COUNT = 50;

        private Dictionary<string, Sprite> _data
            = new Dictionary<string, Sprite>();

        private Queue<string> _queue
            = new Queue<string>();
    }
}
