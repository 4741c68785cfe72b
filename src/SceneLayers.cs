/*
 * Holds Unity layer indices for scripts; Characters is layer 8.
 */
namespace Assets.Scripts
{
    public static class SceneLayers
    {
        public const int Characters = 8;
    }
}
