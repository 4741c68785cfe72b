using System;
using System.IO;
using Assets.Scripts.Factories;
using Assets.Scripts.Services;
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
            const string label = "{{\"name\": \"{0}\", \"components\": [{{\"type\": \"UnityEngine.UI.Text\", \"text\": \"{0}\"}}, {{\"type\": \"Assets.Scripts.UI.LocalizableTextBehaviour\"}}]}}";
            File.WriteAllText(Path.Combine(root, "Prefabs", "ui", "labels.json"),
                "{\"name\": \"Labels\", \"components\": [], \"children\": [" + string.Format(label, "play") + "]}");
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
            PlayerLoop.RunFrame();

            Assert.Equal("Играть", labels.transform.Find("play").GetComponent<Text>().text);
        }
    }
}
