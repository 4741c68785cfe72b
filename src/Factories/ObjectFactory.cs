/*
 * Builds GameObjects from prefabs loaded out of Resources, and caches each loaded prefab by name
 * so later requests skip the load. Create runs three steps in order: it looks up or loads the
 * prototype, instantiates and places it according to the description's position setting, then
 * hands the description's model to model-holder components and sets sprite texture filtering from
 * the camera service. A subclass can override the lookup and placement steps. InitOnReuse repeats
 * the placement in its own way and then runs the final step for an object taken back from a pool.
 */
using Assets.Scripts.Models;
using Assets.Scripts.Services;
using Assets.Scripts.Utility;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Zenject;

namespace Assets.Scripts.Factories
{
    public class ObjectFactory : IFactory
    {
        public ObjectFactory(DiContainer container, CameraService cameraService)
        {
            Container = container;
            CameraService = cameraService;
        }

        protected DiContainer Container { get; private set; }

        protected CameraService CameraService { get; private set; }

        /// <summary>
        /// Prototypes are keyed by prefab name. Only successful loads are stored, so a missing
        /// prefab is looked up in Resources again on every request.
        /// </summary>
        protected readonly Dictionary<string, Prototype> ObjectMap = new Dictionary<string, Prototype>();

        /// <summary>
        /// Returns null when the prefab can't be found or placement refuses the description, and in
        /// that case no model is assigned.
        /// </summary>
        public GameObject Create(FactoryDescription description)
        {
            var prototype = handleGetPrototype(description);
            if (prototype == null)
                return null;

            var go = handlePrototype(prototype, description);
            if (go != null)
            {
                handleCreated(go, description);
            }

            return go;
        }

        /// <summary>
        /// Resets a pooled object for a new use: it keeps its local values under the new parent, as
        /// a new one does, and its model holders get the new model. Rotation is always reset to
        /// zero, but scale and other component state are left as they were.
        /// </summary>
        public virtual void InitOnReuse(GameObject obj, FactoryDescription description)
        {
            if (description.Parent != null)
            {
                obj.transform.SetParent(description.Parent.transform, false);
            }

            // OverridePosition is written as a local position; every other setting here writes the
            // world position, so the prefab-axis settings that handlePrototype applies aren't
            // applied again on reuse.
            if (description.Position != null)
            {
                if (description.PositionSettings == EPositionSettings.OverridePosition)
                    obj.transform.localPosition = description.Position.Value;
                else
                    obj.transform.position = description.Position.Value;
            }

            obj.transform.localEulerAngles = Vector3.zero;
            handleCreated(obj, description);
        }

        protected virtual Prototype handleGetPrototype(FactoryDescription description)
        {
            Prototype prototype;
            if (!ObjectMap.TryGetValue(description.PrefabName, out prototype))
            {
                prototype = loadPrototype(description.PrefabName);

                if (prototype == null)
                {
                    LogUtil.Debug("Can't find prefab {0}", description.PrefabName);
                    return null;
                }

                ObjectMap[description.PrefabName] = prototype;
            }

            return prototype;
        }

        /// <summary>
        /// Every setting except UsePrefabPosition needs a Position, or nothing is created.
        /// UsePrefabX and UsePrefabY mix one axis of the prefab's own position with one axis from
        /// the description and force z to 0. For a prefab at x 3 and a Position of (5, 7),
        /// UsePrefabX gives a local position of (3, 7, 0).
        /// </summary>
        protected virtual GameObject handlePrototype(Prototype prototype, FactoryDescription description)
        {
            if (description.PositionSettings != EPositionSettings.UsePrefabPosition && description.Position == null)
            {
                LogUtil.Debug("Can't create object {0}. Position is not set", description.PrefabName);
                return null;
            }

            switch (description.PositionSettings)
            {
                case EPositionSettings.UsePrefabPosition:
                    return instantiateAtPosition(prototype, description, false);

                case EPositionSettings.UsePrefabX:
                    {
                        var go = instantiateAtPosition(prototype, description, false);
                        go.transform.localPosition = new Vector3(
                            prototype.Prefab.transform.position.x,
                            description.Position.Value.y,
                            0);

                        return go;
                    }

                case EPositionSettings.UsePrefabY:
                    {
                        var go = instantiateAtPosition(prototype, description, false);
                        go.transform.localPosition = new Vector3(
                            description.Position.Value.x,
                            prototype.Prefab.transform.position.y,
                            0);

                        return go;
                    }

                // Unlike the axis cases, this sets the full world position after parenting, so the
                // parent's transform doesn't offset it.
                case EPositionSettings.OverrideWorldPosition:
                    {
                        var go = instantiateAtPosition(prototype, description, false);
                        go.transform.position = description.Position.Value;
                        return go;
                    }

                // OverridePosition and any other setting land here, taking Position as the local
                // position under the parent.
                default:
                    return instantiateAtPosition(prototype, description, true);
            }
        }

        /// <summary>
        /// Instantiating with worldPositionStays false keeps the prefab's local position, rotation
        /// and scale relative to the new parent. Injection runs before any position is set, so
        /// injected members are already filled in when the caller adjusts the transform.
        /// </summary>
        protected GameObject instantiateAtPosition(Prototype prototype, FactoryDescription description, bool setPosition)
        {
            GameObject go = null;

            if (description.Parent != null)
            {
                go = GameObject.Instantiate(prototype.Prefab,
                    description.Parent.transform,
                    false);
            }
            else
            {
                go = GameObject.Instantiate(prototype.Prefab);
            }

            Container.InjectGameObject(go);

            if (setPosition && description.Position != null)
            {
                go.transform.localPosition = description.Position.Value;
            }

            return go;
        }

        protected Prototype loadPrototype(string prefab)
        {
            var prototype = new Prototype();

            prototype.Prefab = Resources.Load<GameObject>(prefab);
            if (prototype.Prefab == null)
                return null;

            // Size stays at Vector3.zero when the prefab has no BoxCollider2D.
            var boxCollider = prototype.Prefab.GetComponent<BoxCollider2D>();
            if (boxCollider != null)
                prototype.Size = prototype.Prefab.GetComponent<BoxCollider2D>().bounds.size;

            return prototype;
        }

        private void handleCreated(GameObject obj, FactoryDescription description)
        {
            // Only components on the root object get the model; model holders on child objects are
            // not visited.
            var behaviours = obj.GetComponents<MonoBehaviour>();
            for (int i = 0; i < behaviours.Length; i++)
            {
                var modelHolder = behaviours[i] as IModelHolder;
                if (modelHolder != null)
                {
                    modelHolder.SetModel(description.Model);
                }
            }

            // With no argument, GetComponentsInChildren includes the root and visits only active
            // objects. The filter mode is set on the sprite's texture asset, so it changes every
            // sprite that shares that texture.
            var sprites = obj.GetComponentsInChildren<Transform>()
                        .Select(c => c.gameObject.GetComponent<SpriteRenderer>())
                        .Where(s => s != null && s.sprite != null)
                        .ToList();

            foreach (var item in sprites)
            {
                item.sprite.texture.filterMode = CameraService.FilterMode;
            }
        }

        protected class Prototype
        {
            public GameObject Prefab;
            public Vector3 Size;
        }
    }
}
