/*
 * A fluent builder collects how a factory object should be created and packs it into a
 * FactoryDescription. A builder starts from Object, Prototype or one of the FromModel shortcuts.
 * Chained calls then set the model, kind, target, parent and position, and Build resolves the
 * prefab source. Build prefers an explicit prototype, then a name given to Prefab, then a path
 * composed from the factory type, race, level, type and kind. Position helpers that subtract the
 * parent's position or shift an existing position depend on the order in which they are chained.
 */
using System;
using Assets.Scripts.AI;
using Assets.Scripts.Models;
using Enums = Assets.Scripts.Models.Enums;
using Assets.Scripts.Pathfinding;
using Assets.Scripts.UI;
using Assets.Scripts.Zones;
using UnityEngine;

namespace Assets.Scripts.Factories {
    /// <summary>
    /// Plain data handed to a factory. Build fills at most one of Prototype and PrefabName, and
    /// Position is null when no position was chosen.
    /// </summary>
    public class FactoryDescription {
        public string PrefabName;

        public EPositionSettings PositionSettings;
        public Vector3?          Position;
        public bool              UseDefaultPrefabPosition;
        public EDirection        Direction;
        public GameObject        Target;
        public GameObject        Parent;

        public GameObject Prototype;
        public object     Model;
        public string     Kind;
    }

    public class FactoryDescriptionBuilder : IFactoryDescriptionBuilder {
        private EFactoryType _factoryType;
        private string       _prefabName;

        private string _race;
        private string _type;
        private string _kind;
        private int    _level;

        private Vector3? _position;
        public EPositionSettings _positionSettings;
        private EDirection       _direction;
        private GameObject       _target;
        private object           _model;
        private GameObject       _parent;
        private GameObject       _prototype;

        private bool _useDefaultPrefabPosition;

        private FactoryDescriptionBuilder() {}

        /// <summary>
        /// Entry point for type-driven prefabs. The factory type picks the folder and, when no
        /// prefab name is given, the path pattern used in Build.
        /// </summary>
        public static FactoryDescriptionBuilder Object(EFactoryType factoryType) {
            return new FactoryDescriptionBuilder {_factoryType = factoryType};
        }

        public FactoryDescriptionBuilder Race(EEnemyRace race) {
            // Only Human maps to a name. Any other race stores null, which string.Format renders
            // as an empty path segment.
            _race = enemyRaceToString(race);
            return this;
        }

        public FactoryDescriptionBuilder Type(EEnemyType type) {
            _type = enemyTypeToString(type);
            return this;
        }

        public FactoryDescriptionBuilder Type(Enums.EZoneType type) {
            _type = zoneTypeToString(type);
            return this;
        }

        public FactoryDescriptionBuilder Kind(string kind) {
            _kind = kind;
            return this;
        }

        public FactoryDescriptionBuilder Level(int level) {
            _level = level;
            return this;
        }

        public FactoryDescriptionBuilder PositionStyle(EPositionSettings settings) {
            _positionSettings = settings;
            return this;
        }

        public FactoryDescriptionBuilder AtPosition(Vector3 position) {
            _position = position;
            return this;
        }

        public FactoryDescriptionBuilder AtPosition(GridCoordinates position) {
            return AtPosition(GridHelper.ToWorld(position));
        }

        public FactoryDescriptionBuilder AtZoneStart(ZoneBaseBehaviour zone) {
            var battleZone = zone as BattleZoneBehaviour;
            // Battle zones spawn from the bottom-left grid cell and any other zone from the
            // bottom-right, converted to world space. If Parent was called already, the parent's
            // position is subtracted to make the point local. Calling Parent afterwards leaves the
            // point in world space.
            _position = GridHelper.ToWorld(battleZone != null ? zone.GridBounds.BottomLeft : zone.GridBounds.BottomRight);
            if (_parent != null) _position -= _parent.transform.position;
            return this;
        }

        public FactoryDescriptionBuilder OnTopOf(GameObject obj, int padding = 0) {
            var boxCollider = obj.GetComponent<BoxCollider2D>();
            // Places the object at the left edge and top of the collider, raised by padding, with
            // z at 0. For example, bounds min.x 10, max.y 50 and padding 5 give (10, 55, 0). The
            // object must carry a BoxCollider2D, and the parent offset applies only if Parent was
            // called first.
            _position = new Vector3(boxCollider.bounds.min.x, boxCollider.bounds.max.y + padding);
            if (_parent != null) _position -= _parent.transform.position;
            return this;
        }

        public FactoryDescriptionBuilder Parent(GameObject parent) {
            _parent = parent;
            return this;
        }

        public FactoryDescriptionBuilder WeaponEffectPosition(string modelKind) {
            // Shifts an already set position for the listed mortar kinds; for example, mortar-1 at
            // (100, 200) becomes (88, 219). Other kinds leave the position unchanged. For a listed
            // kind, reading _position.Value throws InvalidOperationException if no position was
            // set before.
            switch (modelKind) {
                case "mortar-1":
                case "mortar-2":
                    _position = new Vector3(_position.Value.x - 12, _position.Value.y + 19);
                    break;
                case "mortar-3":
                    _position = new Vector3(_position.Value.x - 12, _position.Value.y + 29);
                    break;
                case "mortar-4":
                    _position = new Vector3(_position.Value.x - 14, _position.Value.y + 21);
                    break;
                case "mortar-5":
                    _position = new Vector3(_position.Value.x - 12, _position.Value.y + 21);
                    break;
                case "mortar-6":
                    _position = new Vector3(_position.Value.x - 20, _position.Value.y + 24);
                    break;
            }

            return this;
        }


        public FactoryDescriptionBuilder Attacker(ICharacterView interactor) {
            // A zero bullet marker is taken to mean no marker, so the position set earlier is
            // kept.
            if (interactor.GetBulletMarker() != Vector3.zero) {
                _position = interactor.GetBulletMarker();
            }

            return this;
        }

        public FactoryDescriptionBuilder Direction(EDirection direction) {
            _direction = direction;
            return this;
        }

        public FactoryDescriptionBuilder Target(GameObject target) {
            _target = target;
            return this;
        }

        public FactoryDescriptionBuilder Model(object model) {
            _model = model;
            return this;
        }

        public FactoryDescriptionBuilder Prefab(string prefabName) {
            // The name is lower-cased here, so the composed path always uses the lower-case form.
            _prefabName = prefabName.ToLower();
            return this;
        }

        /// <summary>
        /// Starts a builder that instantiates the given GameObject directly. The factory type stays
        /// at the enum's default value, which does not matter because Build checks the prototype
        /// first.
        /// </summary>
        public static FactoryDescriptionBuilder Prototype(GameObject prototype) {
            return new FactoryDescriptionBuilder { _prototype = prototype };
        }

        public FactoryDescriptionBuilder UseDefaultPrefabPosition() {
            // Sets both the position style and the flag, and Build copies each of them into the
            // description.
            _positionSettings        = EPositionSettings.UsePrefabPosition;
            _useDefaultPrefabPosition = true;

            return this;
        }

        /// <summary>
        /// Enemy prefabs are found by race, level, type and kind. For example, Human, level 2,
        /// Melee and kind "a" give Prefabs/enemies/Human/Level_2/Melee_a.
        /// </summary>
        public static FactoryDescriptionBuilder FromModel(EnemyModel model) {
            return Object(EFactoryType.Enemy)
                .Race(model.Race)
                .Type(model.Type)
                .Model(model)
                .Kind(model.Kind)
                .Level(model.Level);
        }

        public static FactoryDescriptionBuilder FromModel(DefenderModel model) {
            return Object(EFactoryType.Defender)
                .Model(model)
                .Kind(model.Kind);
        }

        public static FactoryDescriptionBuilder FromModel(TowerZoneModel model) {
            // The zone level becomes the kind, so a Bow zone at level 3 resolves to
            // Prefabs/tower/BowFloor_3.
            return Object(EFactoryType.TowerFloor)
                .Model(model)
                .Type(model.ZoneType)
                .Kind(model.Level.ToString());
        }

        public FactoryDescription Build() {
            var settings = new FactoryDescription();

            // The source is chosen in this order: an explicit prototype, then the name set by
            // Prefab placed under the type's folder, then a path derived from the factory type.
            // UI, FX and Town have no derived path, so without a prefab name PrefabName stays
            // null.
            if (_prototype != null) {
                settings.Prototype = _prototype;
            }
            else if (!string.IsNullOrEmpty(_prefabName)) {
                settings.PrefabName = string.Format("Prefabs/{0}/{1}", factoryTypeToString(), _prefabName);
            }
            else {
                switch (_factoryType) {
                    case EFactoryType.Enemy:
                        settings.PrefabName = string.Format("Prefabs/{0}/{1}/Level_{2}/{3}_{4}", factoryTypeToString(), _race, _level, _type, _kind);
                        break;
                    case EFactoryType.TowerFloor:
                        settings.PrefabName = string.Format("Prefabs/{0}/{1}_{2}", factoryTypeToString(), _type, _kind);
                        break;
                    case EFactoryType.Defender:
                        settings.PrefabName = string.Format("Prefabs/{0}/{1}", factoryTypeToString(), _kind);
                        break;
                    case EFactoryType.Bullet:
                        settings.PrefabName = string.Format("Prefabs/{0}/{1}", factoryTypeToString(), _kind);
                        break;
                    case EFactoryType.TowerBack:
                        // A fixed path that does not go through factoryTypeToString, which has no
                        // folder name for TowerBack.
                        settings.PrefabName = "Prefabs/Tower/TowerBackPart";
                        break;
                }
            }

            // These fields are copied whether or not a source was found. Position stays null
            // unless a position method ran.
            settings.Position                 = _position;
            settings.PositionSettings         = _positionSettings;
            settings.Direction                = _direction;
            settings.Target                   = _target;
            settings.Model                    = _model;
            settings.Parent                   = _parent;
            settings.Kind                     = _kind;
            settings.UseDefaultPrefabPosition = _useDefaultPrefabPosition;

            return settings;
        }

        /// <summary>
        /// Folder names used in the path. An unlisted type returns null, which formats as an empty
        /// segment.
        /// </summary>
        private string factoryTypeToString() {
            switch (_factoryType) {
                case EFactoryType.Enemy:
                    return "enemies";
                case EFactoryType.Defender:
                    return "defenders";
                case EFactoryType.Bullet:
                    return "bullets";
                case EFactoryType.TowerFloor:
                    return "tower";
                case EFactoryType.UI:
                    return "ui";
                case EFactoryType.FX:
                    return "fx";
                case EFactoryType.Town:
                    return "town";
                default:
                    return null;
            }
        }

        private string enemyRaceToString(EEnemyRace race) {
            switch (race) {
                case EEnemyRace.Human:
                    return "Human";
                default:
                    return null;
            }
        }

        private string enemyTypeToString(EEnemyType type) {
            switch (type) {
                case EEnemyType.Melee:
                    return "Melee";
                case EEnemyType.Ranged:
                    return "Ranged";
                case EEnemyType.Support:
                    return "Support";
                case EEnemyType.Chargable:
                    return "Chargable";
                default:
                    return null;
            }
        }

        /// <summary>
        /// Base names of the floor prefabs for each weapon zone. Other zone types give null.
        /// </summary>
        private string zoneTypeToString(Enums.EZoneType type) {
            switch (type) {
                case Enums.EZoneType.Bow:
                    return "BowFloor";
                case Enums.EZoneType.Ballista:
                    return "BallistaFloor";
                case Enums.EZoneType.Mortar:
                    return "MortarFloor";
                case Enums.EZoneType.Rifle:
                    return "RifleFloor";
                default:
                    return null;
            }
        }
    }
}
