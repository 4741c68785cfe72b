/*
 * Tests the object factory and the pool against JSON prefabs written to a fresh temporary folder,
 * which Resources.Root is then pointed at. The constructor writes a Russian localization file and
 * two prefabs. Labels has a child holding a Text and a LocalizableTextBehaviour, and House has a
 * position and a TownObjectsAnimation. Dispose clears the root and the player loop. One test
 * checks that a made object's behaviours get what the container binds. The other checks that a
 * pooled object comes back with the new model and the prefab's position.
 */
using System;
using System.IO;
using System.Reflection;
using Assets.Scripts.Factories;
using Assets.Scripts.Models;
using Assets.Scripts.Services;
using Assets.Scripts.Town;
using UnityEngine;
using UnityEngine.UI;
using Xunit;
using Zenject;

namespace Game.Tests
{
    public class ObjectFactoryTests : IDisposable
    {
        public ObjectFactoryTests()
        {
            PlayerLoop.Reset();
            var root = Path.Combine(Path.GetTempPath(), "factory-" + Guid.NewGuid());
            Directory.CreateDirectory(Path.Combine(root, "Prefabs", "ui"));
            Directory.CreateDirectory(Path.Combine(root, "Localization"));
            File.WriteAllText(Path.Combine(root, "Localization", "ru.json"), "{\"play\": \"Играть\"}");
            // The doubled braces are literal braces for string.Format, and {0} fills both the
            // child's name and its text, so "play" gives a child named play whose text starts as
            // the key itself.
            const string label = "{{\"name\": \"{0}\", \"components\": [{{\"type\": \"UnityEngine.UI.Text\", \"text\": \"{0}\"}}, {{\"type\": \"Assets.Scripts.UI.LocalizableTextBehaviour\"}}]}}";
            File.WriteAllText(Path.Combine(root, "Prefabs", "ui", "labels.json"),
                "{\"name\": \"Labels\", \"components\": [], \"children\": [" + string.Format(label, "play") + "]}");
            File.WriteAllText(Path.Combine(root, "Prefabs", "ui", "house.json"),
                "{\"name\": \"House\", \"position\": [5, 0, 0], \"components\": [{\"type\": \"Assets.Scripts.Town.TownObjectsAnimation\"}]}");
            // The root is set only once every file exists under it.
            Resources.Root = root;
        }

        public void Dispose()
        {
            Resources.Root = null;
            PlayerLoop.Reset();
        }

        [Fact]
        public void AMadeObjectsBehavioursAreInjected()
        {
            var localization = new LocalizationService();
            localization.LoadLocalization("ru");
            var container = new DiContainer();
            container.BindInstance(localization);
            var factory = new ObjectFactory(container, null);

            var labels = factory.Create(FactoryDescriptionBuilder.Object(EFactoryType.UI).Prefab("Labels")
                .PositionStyle(EPositionSettings.UsePrefabPosition).Build());
            // One frame runs before the check, so the translation is expected after the label's
            // behaviours have had a frame.
            PlayerLoop.RunFrame();

            // The child's text began as the key "play", so this value can only come from the
            // injected service's loaded localization.
            Assert.Equal("Играть", labels.transform.Find("play").GetComponent<Text>().text);
        }

        [Fact]
        public void APooledObjectReusedUnderAnotherParentTakesTheNewModelAndThePrefabsPlace()
        {
            var container = new DiContainer();
            container.BindInstance(new TimeService());
            var pool = new PoolFactory(new ObjectFactory(container, null), new EventService());
            var street = new GameObject("Street");
            var square = new GameObject("Square");
            square.transform.position = new Vector3(100, 50, 0);
            Func<GameObject, TownSimpleModel, GameObject> build = (parent, model) => pool.Create(FactoryDescriptionBuilder.Object(EFactoryType.UI)
                .Kind("house").Prefab("House").PositionStyle(EPositionSettings.UsePrefabPosition).Parent(parent).Model(model).Build());
            // Reads the behaviour's private model field by reflection, since the test has no other
            // view of it.
            Func<GameObject, object> modelOf = house => typeof(TownObjectsAnimation).GetField("_model", BindingFlags.NonPublic | BindingFlags.Instance)
                .GetValue(house.GetComponent<TownObjectsAnimation>());

            var house = build(street, new TownSimpleModel { Kind = "hut" });
            // Hiding under the kind "house" lets the next Create of that kind reuse this object.
            pool.Hide(house, "house");
            var inn = new TownSimpleModel { Kind = "inn" };

            // Same object back, now under the square and with the inn model.
            Assert.Same(house, build(square, inn));
            Assert.Same(inn, modelOf(house));
            // The local position is the prefab's (5, 0, 0), not a position kept from the street or
            // shifted by the square's (100, 50, 0).
            Assert.Equal(new Vector3(5, 0, 0), house.transform.localPosition);
        }
    }
}
