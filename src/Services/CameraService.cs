using Assets.Scripts.Models.Enums;
using Assets.Scripts.Services.Events;
using Assets.Scripts.Utility;
using Assets.Scripts.Zones;
using UnityEngine;
using Zenject;

namespace Assets.Scripts.Services
{
    /// <summary>
    /// Moves the main camera toward DesiredPosition each tick, kept inside the rect of the current
    /// camera zone (town or battle), with its height following the zones' curve. A battle start
    /// frames the battle; GoToTown frames the town. Every move is sent as a CameraMovedEvent.
    /// </summary>
    public class CameraService : ITickable
    {
        #region Data

        private const float MIN_ORTHOGRAPHIC_SIZE = 100f;
        private const float FOLLOW_SPEED = 10f;

        private readonly Camera _camera;
        private readonly CameraZonesBehaviour _zones;
        private readonly RectTransform _visibleRect;
        private readonly EventService _eventService;
        private readonly SubscriptionHolder _subscriptions;

        private bool _started;
        private bool _battle;

        #endregion

        #region Methods

        public CameraService(Camera camera, CameraZonesBehaviour zones, RectTransform visibleRect, EventService eventService)
        {
            _camera = camera;
            _zones = zones;
            _visibleRect = visibleRect;
            _eventService = eventService;
            EnablePtz = true;
            CurrentOrthographicSize = camera.orthographicSize;
            DesiredPosition = camera.transform.position;

            _subscriptions = new SubscriptionHolder(_eventService);
            _subscriptions.Subscribe<BattleStateChangeEvent>(handleBattleStateChange);
        }

        /// <summary>
        /// Pan and zoom by the player are allowed.
        /// </summary>
        public bool EnablePtz { get; set; }

        public Vector3 DesiredPosition { get; set; }

        /// <summary>
        /// While a drag is in progress the camera follows it at once.
        /// </summary>
        public bool PhaseMoving { get; set; }

        public float CurrentOrthographicSize { get; set; }

        public Vector3 CurrentPosition
        {
            get { return _camera.transform.position; }
        }

        /// <summary>
        /// The spawn marker is placed for the designed visible rect; on a wider screen the battle
        /// view reaches further left, so squads spawn (and leave) that much further left.
        /// </summary>
        public float SpawnMarkerShift
        {
            get
            {
                var designed = _visibleRect.rect.width / _visibleRect.rect.height;
                return -Mathf.Max(0f, (aspect - designed) * _zones.GetRect().height);
            }
        }

        public FilterMode FilterMode
        {
            get { return FilterMode.Point; }
        }

        public void GoToTown()
        {
            _zones.SetBorder(ECameraZoneType.Town);
            DesiredPosition = _zones.GetTownCenter();
        }

        public void Tick()
        {
            if (!_started)
            {
                _started = true;
                GoToTown();
                _camera.transform.position = clamp(DesiredPosition);
            }

            var rect = _zones.GetRect();
            CurrentOrthographicSize = Mathf.Clamp(CurrentOrthographicSize, MIN_ORTHOGRAPHIC_SIZE,
                Mathf.Max(MIN_ORTHOGRAPHIC_SIZE, Mathf.Min(rect.height / 2, rect.width / (2 * aspect))));
            _camera.orthographicSize = CurrentOrthographicSize;

            DesiredPosition = clamp(DesiredPosition);
            var current = _camera.transform.position;
            var next = PhaseMoving
                ? DesiredPosition
                : Vector3.Lerp(current, DesiredPosition, Mathf.Clamp01(FOLLOW_SPEED * Time.unscaledDeltaTime));
            if (next != current)
            {
                _camera.transform.position = next;
                _eventService.SendMessage(new CameraMovedEvent(next));
            }
        }

        private float aspect
        {
            get { return (float)Screen.width / Screen.height; }
        }

        /// <summary>
        /// Keeps the view inside the zone rect; the height follows the zones' curve at that x.
        /// </summary>
        private Vector3 clamp(Vector3 position)
        {
            var rect = _zones.GetRect();
            var halfHeight = CurrentOrthographicSize;
            var halfWidth = halfHeight * aspect;
            var x = rect.width > 2 * halfWidth ? Mathf.Clamp(position.x, rect.xMin + halfWidth, rect.xMax - halfWidth) : rect.center.x;
            var y = _battle ? position.y : _zones.GetHalfHeight(x);
            y = rect.height > 2 * halfHeight ? Mathf.Clamp(y, rect.yMin + halfHeight, rect.yMax - halfHeight) : rect.center.y;
            return new Vector3(x, y, _camera.transform.position.z);
        }

        private bool handleBattleStateChange(BattleStateChangeEvent e)
        {
            _battle = e.State == EBattleState.Started;
            if (_battle)
            {
                _zones.SetBorder(ECameraZoneType.Battle);
                CurrentOrthographicSize = _zones.GetRect().height / 2;
                DesiredPosition = _zones.GetBattleCenter(aspect);
            }
            return true;
        }

        #endregion
    }
}
