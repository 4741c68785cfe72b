/*
 * Tests CameraService's move from the town view to a battle and back. Five 1000 by 720
 * RectTransform zones sit at x -2000, -1000, 0, 1000 and 2000, with a 1280 by 720 visible rect and
 * a camera at z -10. The battle start arrives as a BattleStateChangeEvent on the shared
 * EventService, and each Tick applies the camera's move.
 */
using Assets.Scripts.Services;
using Assets.Scripts.Services.Events;
using Assets.Scripts.Zones;
using UnityEngine;
using Xunit;

namespace Game.Tests
{
    public class CameraServiceTests
    {
        private readonly EventService _events = new EventService();
        private readonly Camera _camera;
        private readonly CameraService _service;

        /// <summary>Five zones 1000 wide and 720 high side by side; the town spans zones 1 to 4.</summary>
        public CameraServiceTests()
        {
            PlayerLoop.Reset();
            var zones = new GameObject("CameraZones");
            for (var i = 0; i < 5; i++)
            {
                var zone = new GameObject("Zone" + i).AddComponent<RectTransform>();
                zone.SetParent(zones.transform);
                zone.position = new Vector3(-2000 + 1000 * i, 0);
                zone.sizeDelta = new Vector2(1000, 720);
            }
            var visible = new GameObject("CameraVisibleRect").AddComponent<RectTransform>();
            visible.sizeDelta = new Vector2(1280, 720);
            _camera = new GameObject("Camera").AddComponent<Camera>();
            _camera.orthographicSize = 360;
            _camera.transform.position = new Vector3(0, 0, -10);
            _service = new CameraService(_camera, zones.AddComponent<CameraZonesBehaviour>(), visible, _events);
        }

        [Fact]
        public void ABattleStartFramesTheBattleAndGoToTownComesBack()
        {
            // One Tick before the event, so the battle start is the only change the next Tick
            // sees.
            _service.Tick();
            _service.PhaseMoving = true;
            _events.SendMessage(new BattleStateChangeEvent(EBattleState.Started));
            _service.Tick();

            // The battle framing moves only x, to -1140. y and the camera's z of -10 stay.
            Assert.Equal(new Vector3(-1140, 0, -10), _camera.transform.position);
            Assert.Equal(0, _service.SpawnMarkerShift);

            // GoToTown takes effect on the following Tick and returns x to -500.
            _service.GoToTown();
            _service.Tick();
            Assert.Equal(new Vector3(-500, 0, -10), _camera.transform.position);
        }
    }
}
