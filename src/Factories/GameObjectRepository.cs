/*
 * Keeps at most one GameObject per model object and creates them through an injected factory.
 * Create destroys and replaces any object already held for the model. Remove and RemoveAll destroy
 * their objects and drop the entries, while Detach drops an entry without destroying the object.
 * Models are compared with the dictionary's default equality.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Object = UnityEngine.Object;

namespace Assets.Scripts.Factories {
    public class GameObjectRepository {
        private readonly Dictionary<object, GameObject> _repository = new Dictionary<object, GameObject>();

        private readonly IFactory _factory;
        public GameObjectRepository(IFactory factory) {
            _factory = factory;
        }

        public GameObject Create(object model, IFactoryDescriptionBuilder builder) {
            GameObject gameObject;
            if (_repository.TryGetValue(model, out gameObject)) {
                // The old object is destroyed before its replacement is built, and Unity carries
                // out the destruction at the end of the frame.
                Object.Destroy(gameObject);
            }

            gameObject            = _factory.Create(builder.Build());
            _repository[model] = gameObject;

            return gameObject;
        }

        public GameObject Get(object model) {
            GameObject gameObject;
            if (_repository.TryGetValue(model, out gameObject)) {
                return gameObject;
            }

            return null;
        }

        public List<GameObject> GetAll()
        {
            return _repository.Values.ToList();
        }

        public List<TGenericComponent> GetAllAs<TGenericComponent>() where TGenericComponent : class
        {
            var result = new List<TGenericComponent>();
            foreach (var gameObject in _repository.Values)
            {
                var genericComponent = gameObject.GetComponent<TGenericComponent>();
                if (genericComponent != null)
                {
                    result.Add(genericComponent);
                }
            }

            return result;
        }

        public void Detach(GameObject gameObject) {
            try {
                // A linear search by value. First throws when nothing matches, and the catch turns
                // that into a no-op. Only the first matching entry is removed, and the object
                // itself stays alive.
                var kvp = _repository.First(kvp2 => kvp2.Value == gameObject);

                _repository.Remove(kvp.Key);
            }
            catch (Exception) {
            }
        }

        public void Remove(object model) {
            GameObject gameObject;
            if (_repository.TryGetValue(model, out gameObject)) {
                Object.Destroy(gameObject);
                _repository.Remove(model);
            }
        }

        public void RemoveAll() {
            // Destroy does not change the dictionary, so it can be called while enumerating it.
            // Clear then drops every key.
            foreach (var kvp in _repository) {
                Object.Destroy(kvp.Value);
            }

            _repository.Clear();
        }

        public List<GameObject> GameObjects
        {
            get { return _repository.Values.ToList(); }
        }
    }
}
