/*
 * Takes its prefab straight from the description's Prototype GameObject instead of loading one by
 * name. It sizes the prototype from the BoxCollider2D bounds when a collider exists, and otherwise
 * Size keeps its default.
 */
using Assets.Scripts.Services;
using UnityEngine;
using Zenject;

namespace Assets.Scripts.Factories
{
    public class ExternalPrefabFactory : ObjectFactory
    {
        public ExternalPrefabFactory(DiContainer container, CameraService cameraService)
            : base(container, cameraService)
        {
        }

        protected override Prototype handleGetPrototype(FactoryDescription description)
        {
            var prototype = new Prototype();
            prototype.Prefab = description.Prototype;

            var boxCollider = description.Prototype.GetComponent<BoxCollider2D>();

            if (boxCollider != null)
                prototype.Size = boxCollider.bounds.size;

            return prototype;
        }
    }
}
