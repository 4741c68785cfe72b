/*
 * Builds bullet GameObjects. A new one is instantiated at the described position, injected and
 * initialized with its weapon model and target. A reused one is initialized again from the new
 * description.
 */
using Assets.Scripts.AI.Armory;
using Assets.Scripts.Models;
using Assets.Scripts.Services;
using Assets.Scripts.Utility;
using UnityEngine;
using Zenject;

namespace Assets.Scripts.Factories {
    public class BulletFactory : ObjectFactory {
        public BulletFactory(DiContainer container, CameraService cameraService) : base(container, cameraService) {
        }

        protected override GameObject handlePrototype(Prototype prototype, FactoryDescription description) {
            // A bullet needs an explicit position. Without one, nothing is instantiated and null
            // is returned.
            if (!description.Position.HasValue) {
                LogUtil.Debug("Cant create bullet {0} because position is't set", prototype.Prefab.name);
                return null;
            }

            var pos    = description.Position.Value;
            var newObj = Object.Instantiate(prototype.Prefab, pos, Quaternion.identity);
            // Injection runs before Initialize. A Model that is not a WeaponModel reaches
            // Initialize as null because of the as cast.
            Container.InjectGameObject(newObj);

            var bullet = newObj.GetComponent<BulletBehaviour>();
            bullet.Initialize(description.Model as WeaponModel, description.Target);

            return newObj;
        }

        public override void InitOnReuse(GameObject obj, FactoryDescription description) {
            base.InitOnReuse(obj, description);
            var bullet = obj.GetComponent<BulletBehaviour>();
            bullet.Initialize(description.Model as WeaponModel, description.Target);
        }
    }
}
