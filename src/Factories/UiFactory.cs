/*
 * Places UI prefabs under a canvas, using the default canvas when the description names no parent,
 * and writes any Position to the RectTransform's local position whatever the position setting is.
 */
using Assets.Scripts.Services;
using UnityEngine;
using Zenject;

namespace Assets.Scripts.Factories
{
    public class UiFactory : ObjectFactory
    {
        public UiFactory(DiContainer container, Canvas defaultCanvas, CameraService cameraService)
            : base(container, cameraService)
        {
            _canvas = defaultCanvas;
        }

        private Canvas _canvas;

        protected override GameObject handlePrototype(Prototype prototype, FactoryDescription description)
        {
            if (description.Parent == null)
            {
                description.Parent = _canvas.gameObject;
            }

            var go = instantiateAtPosition(prototype, description, false);

            // Without a Position the prefab's local placement is kept; PositionSettings is never
            // read here, so no Position is required.
            if (description.Position != null)
            {
                go.GetComponent<RectTransform>().localPosition = description.Position.Value;
            }

            return go;
        }
    }
}
