using Assets.Scripts.Managers;
using Assets.Scripts.Services;
using Assets.Scripts.Utility;

namespace Assets.Scripts.AI.Character
{
    /// <summary>
    /// Squad that attacks nothing: BattleZoneBehaviour gives it no target. While it stands idle in
    /// a sector it casts its model's impact every Impact.Cooldown seconds through the special
    /// skill, which ends back in Idle. A model without an impact never casts.
    /// </summary>
    public class SupportSquadController : SquadController
    {
        private readonly TimeService _timeService;
        private GameTimer _castTimer;
        private float _castTime;

        public SupportSquadController(SoundManager soundManager, TimeService timeService, ImpactManager impactManager, EventService eventService, TargetSearcherFactory targetSearcherFactory, CameraService cameraService) : base(soundManager, eventService, targetSearcherFactory, impactManager, cameraService)
        {
            _timeService = timeService;
        }

        public override void Init()
        {
            var model = GetModel();
            if (model == null || model.Impact == null)
            {
                return;
            }
            _castTime = model.Impact.Cooldown;
            _castTimer = new GameTimer(_timeService, _castTime);
        }

        /// <summary>
        /// The cast timer runs only while the squad is idle in a sector, so walking and the skill
        /// itself do not count toward the next cast.
        /// </summary>
        public override void Update()
        {
            if (_castTimer == null || _sector == null || _state != ESquadState.Idle)
            {
                return;
            }
            if (_castTimer.Update())
            {
                _castTimer = new GameTimer(_timeService, _castTime);
                specialSkill();
            }
        }
    }
}
