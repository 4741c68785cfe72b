/*
 * Runs the whole game through Host, giving each test a fresh persistentDataPath. With the test
 * backend, the loading screen goes away and the town shows its resources and tower. With the
 * server client, login stops at the server and the loading screen shows a Russian caption and the
 * account ID, then retries. A log callback counts the login attempts and collects the warnings. A
 * third case deletes a balance file from a copy of the resources and checks the warning the game
 * logs.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Example;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

namespace Game.Tests
{
    public class StartTests : IDisposable
    {
        public StartTests()
        {
            // A Guid-named folder under the temp path, so no test sees files that another wrote.
            Application.persistentDataPath = Path.Combine(Path.GetTempPath(), "start-" + Guid.NewGuid());
        }

        public void Dispose()
        {
            Application.persistentDataPath = null;
            // Cleared here as well, because the retry test points Resources.Root at a modified
            // copy.
            Resources.Root = null;
        }

        [Fact]
        public void TheTestBackendLogsInLoadsAndReachesTheTownWithItsResources()
        {
            using (var host = new Host(false, false, true))
            {
                host.Run("frames 150");

                Assert.Null(GameObject.Find("Canvas/LoadingScreen(Clone)"));
                Assert.Equal("150", GameObject.Find("Canvas/MainUi/ResourcesBar/Gold").GetComponent<Text>().text);
                Assert.Equal("30", GameObject.Find("Canvas/MainUi/ResourcesBar/Food").GetComponent<Text>().text);
                Assert.Equal("12", GameObject.Find("Canvas/MainUi/ResourcesBar/Scrolls").GetComponent<Text>().text);
                // The tower built from the backend's data is expected to have four floors.
                Assert.Equal(4, GameObject.Find("Tower").GetComponent<Assets.Scripts.Zones.TowerControllerBehaviour>().GetAllFloors().Count);
            }
        }
    
        [Fact]
        public void TheRealClientStopsAtTheServersBoundaryShowsTheErrorAndTheAccountIdAndRetries()
        {
            var logins = 0;
            var warnings = new List<string>();
            // Counts every logged line starting with "SERVER login" and keeps the text of every
            // warning, in order.
            Application.LogCallback count = (text, stack, type) =>
            {
                logins += text.StartsWith("SERVER login") ? 1 : 0;
                if (type == LogType.Warning)
                {
                    warnings.Add(text);
                }
            };
            // The handler is removed in the finally block, so a failed assertion does not leave it
            // counting logs in later tests.
            Application.logMessageReceived += count;
            try
            {
                using (var host = new Host(true, false, false))
                {
                    host.Run("frames 100");
                    var screen = GameObject.Find("Canvas/LoadingScreen(Clone)").transform;
                    Assert.Equal("Нет связи с сервером. Пробуем снова...", screen.Find("Caption").GetComponent<Text>().text);
                    Assert.StartsWith("Account ID: ", screen.Find("AccountID").GetComponent<Text>().text);
                    // After 100 frames there has been exactly one login attempt.
                    Assert.Equal(1, logins);

                    host.Run("frames 500");
                    // Within 500 more frames the retry has made a second attempt.
                    Assert.Equal(2, logins);
                }
                // a fresh player's reset stops at the boundary too: the loading splash says so and retries
                using (var host = new Host(true, false, true))
                {
                    host.Run("frames 100");
                    Assert.Equal("Нет связи с сервером. Пробуем снова...", GameObject.Find("Canvas/LoadingSplash/Caption").GetComponent<Text>().text);
                }
                // title data that lacks an upgrade key (its balance file is missing): the loading screen is told so and retries
                var resources = TownJobsTests.copyOfResources();
                File.Delete(Path.Combine(resources, "Balance", "DefenderUpgrades.json"));
                Resources.Root = resources;
                using (var host = new Host(true, false, false))
                {
                    host.Run("frames 100");
                    // Last() takes the most recent warning, which is the one this third host
                    // produced.
                    Assert.Equal("No connection!\nTitle data does not contain DefenderUpgrades\nRetrying in 10 seconds", warnings.Last());
                }
            }
            finally
            {
                Application.logMessageReceived -= count;
            }
        }
    }
}
