/*
 * Unity tag strings; each must exist in the project's tag list to match any objects.
 */
namespace Assets.Scripts.Pathfinding
{
    public static class ObjectTags
    {
        /// <summary>
        /// Uses Unity's built-in GameController tag.
        /// </summary>
        public const string GAME_MANAGER = "GameController";
        public const string PATH_GROUND = "PathGround";
        public const string PATH_PORTAL = "PathPortal";
        public const string BATTLE_ZONE = "BattleZone";
        public const string DEFENCE_ZONE = "DefenceZone";
        public const string TOWER = "Tower";
    }
}
