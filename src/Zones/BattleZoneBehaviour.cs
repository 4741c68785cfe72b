/*
 * Runs an enemy wave against the tower. It spawns each squad's enemies beside a spawn marker,
 * walks the squads one at a time into their starting sectors, and then keeps reassigning squads to
 * sectors as they die or move. Squad state lives in _squads, keyed by controller. Update drives
 * each squad every frame while the time service is active, and the handlers subscribed in Awake
 * re-plan or prune the dictionary. A change of sector or a finished target picks a new tower floor
 * to attack, a destroyed squad frees its sector for the planner or ends the wave, and on a lost or
 * left battle every squad walks away.
 */
using System.Collections.Generic;
using System.Linq;
using Assets.Scripts.AI;
using Assets.Scripts.AI.Character;
using Assets.Scripts.Factories;
using Assets.Scripts.Managers;
using Assets.Scripts.Models;
using Assets.Scripts.Models.Enums;
using Assets.Scripts.Pathfinding;
using Assets.Scripts.Services;
using Assets.Scripts.Services.Events;
using Assets.Scripts.Utility;
using UnityEngine;
using Zenject;

namespace Assets.Scripts.Zones
{
    public class BattleZoneBehaviour : ZoneBaseBehaviour
    {
        /// <summary>
        /// Sector objects in lane order; initSectors gives each one its list index, and that index
        /// is used later to look sectors up again in Sectors.
        /// </summary>
        public List<GameObject> Sectors;
        public GameObject SpawnMarker;
        public TowerControllerBehaviour Tower;

        /// <summary>
        /// Live squads of the current wave with their context. StartWave empties it, as does a lost
        /// or left battle, and removing the last squad after its destroyed event ends the wave.
        /// </summary>
        private Dictionary<SquadController, SquadContext> _squads = new Dictionary<SquadController, SquadContext>();
        /// <summary>
        /// Squads sent away when the battle is lost or left; their later destroyed event is
        /// recognised here and skips the wave logic.
        /// </summary>
        private List<SquadController> _squadsToDestroy = new List<SquadController>();
        /// <summary>
        /// Squads of the current wave that have not yet stopped; when it empties, the EnemiesCame
        /// tutorial trigger is sent.
        /// </summary>
        private List<SquadController> _waitingStopSquads = new List<SquadController>();
        /// <summary>
        /// Each squad's first sector index, which is its position in wave.Squads. Empty squad
        /// models still take up a position, so a wave of [3 enemies, none, 2 enemies] starts its
        /// squads in sectors 0 and 2.
        /// </summary>
        private Dictionary<SquadController, int> _initialPositions = new Dictionary<SquadController, int>();
        private SubscriptionHolder _subscriptions;

        private ObjectFactory _enemyFactory;
        private EnemyWave _currentWave;
        private EventService _eventService;
        private TimeService _timeService;
        private TargetSearcherFactory _targetSearcherFactory;
        private ImpactManager _impactManager;
        private CameraService _cameraService;
        private SoundManager _soundManager;

        [Inject]
        public void Inject(SoundManager soundManager,
            ObjectFactory objectFactory,
            EventService eventService,
            TargetSearcherFactory targetSearcherFactory,
            TimeService timeService,
            ImpactManager impactManager,
            CameraService cameraService)
        {
            _soundManager = soundManager;
            _enemyFactory = objectFactory;
            _eventService = eventService;
            _targetSearcherFactory = targetSearcherFactory;
            _timeService = timeService;
            _impactManager = impactManager;
            _cameraService = cameraService;
        }

        public override void Awake()
        {
            base.Awake();

            // The subscriptions use _eventService, so Inject must have run before Awake; OnDestroy
            // disposes the holder.
            _subscriptions = new SubscriptionHolder(_eventService);
            _subscriptions.Subscribe<SquadDestroyedEvent>(handleSquadDestroyed);
            _subscriptions.Subscribe<SquadChangedSectorEvent>(handleSquadChangedSector);
            _subscriptions.Subscribe<SquadFinishedTargetEvent>(handleSquadFinishedTarget);
            _subscriptions.Subscribe<SquadStoppedEvent>(handleSquadStopped);
            _subscriptions.Subscribe<BattleStateChangeEvent>(handleBattleStateChangeEvent);

            // Sector indexes must be set before any planning, since plans store Index and later
            // index Sectors with it.
            initSectors();
        }

        public void OnDestroy()
        {
            _subscriptions.Dispose();
        }

        public void StartWave(EnemyWave wave)
        {
            _currentWave = wave;
            // Entries from earlier waves are dropped, so only this wave's squads wait to stop.
            _initialPositions.Clear();
            _waitingStopSquads.Clear();
            _squads.Clear();
            clearSectors();

            // Counts every squad model, including empty ones that spawn nothing.
            int defaultPosition = 0;
            foreach (SquadModel squadModel in wave.Squads)
            {
                if (squadModel.Enemies.Count > 0)
                {
                    SquadContext context = new SquadContext();
                    context.State = ESquadState.Idle;

                    SquadController squad = createSquadControllerAndInstantiateEnemies(squadModel);
                    _squads[squad] = context;
                    _initialPositions[squad] = defaultPosition;
                    context.StatusBehaviour = createSquadStatusBehaviour(squad);
                    _waitingStopSquads.Add(squad);
                }

                defaultPosition++;
            }

            StartCoroutine("moveSquadToSectorsOneByOne");
        }

        public List<BattleZoneSectorBehaviour> GetSectorsWithSquad()
        {
            return _squads.Keys.ToList().Select(s => s.GetSector()).ToList();
        }

        public int GetSectorIndexWithSquad()
        {
            List<SquadController> preferSquads = _squads.Keys.ToList()
                .Where(s => s.GetModel().Type != EEnemyType.Melee).ToList();
            if (!preferSquads.Any())
            {
                preferSquads = _squads.Keys.ToList();
            }

            if (preferSquads.Any())
            {
                BattleZoneSectorBehaviour sector = preferSquads[UnityEngine.Random.Range(0, preferSquads.Count)].GetSector();
                if (sector != null)
                {
                    return sector.Index;
                }
            }

            return -1;
        }

        public void HideAllSectors()
        {
            foreach (GameObject s in Sectors)
            {
                s.GetComponent<BattleZoneSectorBehaviour>().Hide();
            }
        }

        private void clearSectors()
        {
            foreach (GameObject s in Sectors)
            {
                s.GetComponent<BattleZoneSectorBehaviour>().Clear();
            }
        }

        private System.Collections.IEnumerator moveSquadToSectorsOneByOne()
        {
            // A snapshot of the keys, so _squads may change while the coroutine waits between
            // squads.
            var squads = _squads.Keys.ToArray();
            for (int i = 0; i < squads.Length; i++)
            {
                // Squads no longer in _squads (dead before their turn, or the wave wiped,
                // abandoned or replaced) are not sent in.
                if (_squads.ContainsKey(squads[i]))
                {
                    moveSquad(squads[i], Sectors[_initialPositions[squads[i]]], true);
                    // The wait grows with squad size: a squad of 3 enemies holds the next one back
                    // for 0.5 * 3 + 0.5 = 2 seconds.
                    yield return new WaitForSeconds(0.5f * squads[i].GetAll().Count + 0.5f);
                }
            }
        }

        private SquadController createSquadControllerAndInstantiateEnemies(SquadModel squadModel)
        {
            SquadController squad;
            // StartWave only calls this for models with at least one enemy. The first enemy's type
            // picks the controller class for the whole squad.
            var firstEnemy = squadModel.Enemies.FirstOrDefault();
            switch (firstEnemy.Type)
            {
                case EEnemyType.Support:
                    squad = new SupportSquadController(_soundManager, _timeService, _impactManager, _eventService, _targetSearcherFactory, _cameraService);
                    break;
                case EEnemyType.Chargable:
                    squad = new RechargableSquadController(_soundManager, _timeService, _impactManager, _eventService, _targetSearcherFactory, _cameraService);
                    break;
                default:
                    squad = new SquadController(_soundManager, _eventService, _targetSearcherFactory, _impactManager, _cameraService);
                    break;
            }

            // Enemies spawn at the marker's x plus a camera-dependent shift, on the grid row at
            // the bottom of the grid bounds.
            float newX = SpawnMarker.transform.position.x + _cameraService.SpawnMarkerShift;
            int stepY = GridDimensions.Y_SIZE * GridBounds.BottomLeft.Y;
            Vector3 startPosition = new Vector3(newX, stepY, 0);
            foreach (EnemyModel enemyModel in squadModel.Enemies)
            {
                var enemyFactoryBuilder = FactoryDescriptionBuilder.FromModel(enemyModel)
                    .Parent(gameObject)
                    .PositionStyle(EPositionSettings.OverrideWorldPosition)
                    .AtPosition(startPosition);
                var enemy = _enemyFactory.Create(enemyFactoryBuilder.Build());

                squad.Add(enemy);

                // make enemies not overlapping each-other
                enemy.GetComponent<BoxCollider2D>().size += new Vector2(Random.Range(-4f, 4f), 0);
                // About 30% of enemies move one unit forward in z, 30% one unit back, and 40%
                // stay, which varies their depth order.
                float chance = Random.Range(0f, 100);
                if (chance < 30)
                {
                    enemy.transform.position += Vector3.forward;
                }
                else if (chance < 60)
                {
                    enemy.transform.position += Vector3.back;
                }

                // Uses the collider width after its random change, so the next enemy is placed to
                // the left of this one by that width.
                startPosition.x -= enemy.GetComponent<BoxCollider2D>().size.x;
            }

            // Runs once, after the whole squad has been added.
            squad.Init();

            return squad;
        }

        private SquadStatusBehaviour createSquadStatusBehaviour(SquadController squad)
        {
            var squadStatusBehaviourFactoryBuilder = FactoryDescriptionBuilder.Object(EFactoryType.UI)
                .Parent(gameObject)
                .Prefab("Squad/SquadStatusBehaviour")
                .AtPosition(Vector3.zero);

            // The same factory that spawns enemies also builds this UI object.
            var squadStatusBehaviourObj = _enemyFactory.Create(squadStatusBehaviourFactoryBuilder.Build());
            var squadStatusBehaviour = squadStatusBehaviourObj.GetComponent<SquadStatusBehaviour>();

            squadStatusBehaviour.SetSquad(squad);

            return squadStatusBehaviour;
        }

        private void moveSquadsCloserToTowerIfPossible()
        {
            for (int i = 0; i < Sectors.Count - 1; i++)
            {
                var sector = Sectors[i].GetComponent<BattleZoneSectorBehaviour>();
                if (sector.Squad != null)
                {
                    continue;
                }

                for (int j = i + 1; j < Sectors.Count; j++)
                {
                    var nextSector = Sectors[j].GetComponent<BattleZoneSectorBehaviour>();
                    if (nextSector.Squad != null && nextSector.Squad.Type == EEnemyType.Melee)
                    {
                        moveSquad(nextSector.Squad, sector.gameObject);
                        break;
                    }
                }
            }
        }

        private bool handleSquadDestroyed(SquadDestroyedEvent squadDestroyedEvent)
        {
            BattleZoneSectorBehaviour sector = squadDestroyedEvent.Sector;

            // The squad is disposed whichever branch follows.
            squadDestroyedEvent.Squad.Dispose();

            // Remove returns true only for squads sent away by handleBattleStateChangeEvent.
            if (_squadsToDestroy.Remove(squadDestroyedEvent.Squad))
            {
                // skip destroy squad logic, because the battle is already over for this squad
                return true;
            }

            _squads.Remove(squadDestroyedEvent.Squad);
            // With the last live squad gone the wave ends, and no re-plan is needed.
            if (!_squads.Any())
            {
                _eventService.SendMessage(new WaveDestroyedEvent(_currentWave));
                return true;
            }

            // The dead squad's sector is handed to the planner as the free one.
            moveSquadToBestSectorForAttack(sector);

            return true;
        }

        private bool handleSquadChangedSector(SquadChangedSectorEvent squadChangedSector)
        {
            var slaves = squadChangedSector.Squad.GetSlaves();
            // Every slave of the moved squad faces right before the new target is chosen.
            slaves.ForEach(s => { s.SetDirection(EDirection.Right); });

            chooseNewTarget(squadChangedSector.Squad);
            // With no free sector, the freed-sector phase is skipped; only gap filling, support
            // placement and static refinement run.
            moveSquadToBestSectorForAttack(null);

            return true;
        }

        private bool handleSquadFinishedTarget(SquadFinishedTargetEvent squadFinishedTargetEvent)
        {
            chooseNewTarget(squadFinishedTargetEvent.Squad);
            return true;
        }

        private bool handleSquadStopped(SquadStoppedEvent squadStoppedEvent)
        {
            checkStartBattle(squadStoppedEvent.Squad);
            return true;
        }


        private bool handleBattleStateChangeEvent(BattleStateChangeEvent battleStateChangeEvent)
        {
            if (battleStateChangeEvent.State == EBattleState.Lose ||
                battleStateChangeEvent.State == EBattleState.Leave)
            {
                // After walking away, all keys move to _squadsToDestroy and _squads is cleared.
                // Update, the entry coroutine and the planner then no longer see these squads.
                foreach (KeyValuePair<SquadController, SquadContext> squad in _squads)
                {
                    squad.Key.WalkAwayAndDie();
                }

                _squadsToDestroy.AddRange(_squads.Keys);
                _squads.Clear();
            }

            return true;
        }

        private void checkStartBattle(SquadController stoppedSquad)
        {
            // Only waiting squads count, and each one only once, so a repeated stop is ignored and
            // the trigger fires when the last waiting squad stops.
            if (_waitingStopSquads.Contains(stoppedSquad))
            {
                _waitingStopSquads.Remove(stoppedSquad);

                if (_waitingStopSquads.Count <= 0)
                {
                    _eventService.SendMessage(new TutorialTriggerEvent(ETutorialTrigger.EnemiesCame));
                }
            }
        }

        private void chooseNewTarget(SquadController squad)
        {
            EnemyModel model = squad.GetModel();
            if (model == null)
            {
                return;
            }

            // Support squads never get a target here. Chargable and all other types pick a random
            // tower floor that has characters, and with no such floor the squad is stopped.
            switch (model.Type)
            {
                case EEnemyType.Support:
                    return;
                case EEnemyType.Chargable:
                    // attack towers
                    List<GameObject> floorsWithCharactersInTheTower = Tower.GetFloorsWithCharacters();
                    if (floorsWithCharactersInTheTower.Any())
                    {
                        squad.Attack(floorsWithCharactersInTheTower[Random.Range(0, floorsWithCharactersInTheTower.Count)]);
                        return;
                    }

                    break;
                default:
                    // attack towers
                    floorsWithCharactersInTheTower = Tower.GetFloorsWithCharacters();
                    if (floorsWithCharactersInTheTower.Any())
                    {
                        squad.Attack(floorsWithCharactersInTheTower[Random.Range(0, floorsWithCharactersInTheTower.Count)]);
                        return;
                    }

                    break;
            }

            // nothing to attak, go home!
            squad.Stop();
            LogUtil.Debug("Nothing to attack for squad");
        }

        private void moveSquad(SquadController squad, GameObject sector, bool firstMove = false)
        {
            // Squads not ready to move stay put, except on their first move into the lanes. The
            // indexer throws if the squad is no longer in _squads.
            if (squad.ReadyToMove() || firstMove)
            {
                _squads[squad].State = ESquadState.Move;
                squad.Move(sector);
            }
        }

        private void initSectors()
        {
            for (int i = 0; i < Sectors.Count; i++)
            {
                // Index equals list position, which the planner relies on when it reads
                // Sectors[plan.sector].
                Sectors[i].GetComponent<BattleZoneSectorBehaviour>().Index = i;
            }
        }

        private void moveSquadToBestSectorForAttack(BattleZoneSectorBehaviour freeSector)
        {
            // Squads are sorted by priority, then by sector index; after the Reverse below, the
            // lowest priority squads in the farthest lanes are handled first.
            List<SquadController> squads = _squads.Keys.Where(p => p.GetSector() != null).OrderByDescending(p => p.GetModel().Priority).ThenBy(p => p.GetSector().Index).ToList();
            if (squads.Count <= 0)
            {
                return;
            }

            squads.Reverse(); // start with less priority squads because next more priority refuce them, but they have less priority and will go away
            // MovePlace is a class, so plans found with FirstOrDefault are changed in place.
            List<MovePlace> plans = new List<MovePlace>();
            foreach (SquadController key in squads)
            {
                BattleZoneSectorBehaviour sector = key.GetSector();
                plans.Add(new MovePlace()
                {
                    squad = key,
                    sector = sector.Index 
                });
            }

            // move squad to left free sector
            if (freeSector != null)
            {
                // prefree is the sector now open. Each time a squad takes it, that squad's old
                // sector becomes the open one, so vacancies ripple backward.
                int prefree = freeSector.Index;
                // Caps the passes at one more than the squad count, since each pass that succeeds
                // removes a squad.
                int iterations = squads.Count + 1;
                while (iterations-- > 0 && squads.Count > 0)
                {
                    // Walks from the list end, which after the Reverse holds the highest priority
                    // squads with the lowest sector index.
                    for (int i = squads.Count - 1; i >= 0; i--)
                    {
                        EnemyModel squadModel = squads[i].GetModel();
                        var plan = plans.FirstOrDefault(m => m.squad == squads[i]);
                        int preSector = plan.sector;

                        if (preSector < 0 || preSector >= squadModel.AttackSectors.Length)
                        {
                            continue;
                        }

                        // A squad that can already attack from its sector stays put and leaves the
                        // scan.
                        if (squadModel.AttackSectors[preSector])
                        {
                            squads.RemoveAt(i);
                        }
                        else if ((squadModel.Type == EEnemyType.Melee && preSector > prefree) || squadModel.AttackSectors[prefree])
                        {
                            // A melee squad behind the open sector, or any squad that can attack
                            // from it, takes it and the scan restarts. For example, with sector 1
                            // free, a melee squad at 3 that cannot attack there plans sector 1,
                            // and sector 3 is then offered to the rest.
                            plan.sector = prefree;
                            squads.RemoveAt(i);
                            prefree = preSector;
                            break;
                        }
                    }
                }
            }

            // Fills gaps in sectors 0 to 4: an empty sector takes the melee plan with the smallest
            // sector above it. For example, plans at 0, 2 (melee) and 3 move the melee squad to 1.
            for (int i = 0; i < 5; i++)
            {
                if (!plans.Select(p => p.sector).Where(p => p == i).ToList().Any())
                {
                    MovePlace plan = plans
                        .Where(p => p.squad.GetModel().Type == EEnemyType.Melee && p.sector > i).OrderBy(p => p.sector).FirstOrDefault();
                    if (plan != null)
                    {
                        plan.sector = i;
                    }
                }
            }

            // Only support squads whose impact is cast around them get this placement.
            List<SupportSquadController> supports = _squads.Keys.Where(s => s is SupportSquadController)
                .Select(s => s as SupportSquadController)
                .Where(s => s.GetModel().Impact != null && s.GetModel().Impact.CastType == ECastType.Around).ToList();
            // Every non-support plan counts here, whatever its type.
            var melees = plans.Where(s => !(s.squad is SupportSquadController)).ToList();
            foreach (SupportSquadController support in supports)
            {
                int radius = support.GetModel().Impact.Radius;
                var supportPlace = plans.FirstOrDefault(m => m.squad == support);
                if (supportPlace == null)
                {
                    continue;
                }

                // if some squads can attack it near, skip atvantage
                if (melees.Where(s => Mathf.Abs(s.sector - supportPlace.sector) <= radius).ToList().Count > 0)
                {
                    continue;
                }

                // find any free sector near others
                for (int i = 5; i >= 0; i--)
                {
                    // Scans from sector 5 downward and takes the highest free sector within radius
                    // of a non-support plan. For example, with radius 1, a non-support squad at 2
                    // and the support at 4: sector 5 is too far, 4 is taken by the support itself,
                    // so the support plans sector 3.
                    if (plans.Where(p => p.sector == i).ToList().Count > 0)
                    {
                        continue;
                    }

                    if (melees.Where(s => Mathf.Abs(s.sector - i) <= radius).ToList().Count > 0)
                    {
                        supportPlace.sector = i;

                        break;
                    }
                }
            }

            // refine static squads to move in a row
            var staticPlans =
                plans.Where(m => !m.squad.GetModel().AttackSectors[m.sector])
                    .ToList();
            // Plans that cannot attack from their planned sector move to the nearest lower sector
            // that is unoccupied and allows an attack. Each move is seen by later checks, since
            // plans is read live.
            foreach (MovePlace plan in staticPlans)
            {
                for (int i = plan.sector - 1; i >= 0; i--)
                {
                    var attackSectors = plan.squad.GetModel().AttackSectors;
                    if (!plans.Select(p => p.sector).Where(p => p == i).Any() && attackSectors[i])
                    {
                        plan.sector = i;
                        break;
                    }
                }
            }

            foreach (MovePlace plan in plans)
            {
                BattleZoneSectorBehaviour sector = plan.squad.GetSector();
                if (sector == null)
                {
                    continue;
                }

                // Only changed plans cause a move. moveSquad still ignores squads not ready to
                // move, so a plan can go unapplied until the next re-plan.
                if (sector.Index != plan.sector)
                {
                    moveSquad(plan.squad, Sectors[plan.sector]);
                }
            }
        }

        private void Update()
        {
            // Squads are not updated while the time service is inactive.
            if (!_timeService.Active) return;

            updateSquads();
        }

        private void updateSquads()
        {
            // The snapshot lets _squads change during a squad's Update without breaking the loop.
            foreach (SquadController squadKey in _squads.Keys.ToList())
            {
                squadKey.Update();
            }
        }

        /// <summary>
        /// One squad's planned sector index, used only during moveSquadToBestSectorForAttack.
        /// </summary>
        private class MovePlace
        {
            public SquadController squad;
            public int sector;
        }
    }
}
