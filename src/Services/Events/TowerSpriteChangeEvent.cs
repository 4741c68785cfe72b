/*
 * Carries the index of the tower sprite to show next.
 */
namespace Assets.Scripts.Services.Events
{
    public class TowerSpriteChangeEvent
    {
        public TowerSpriteChangeEvent(int newSpriteIndex)
        {
            NewSpriteIndex = newSpriteIndex;
        }

        public int NewSpriteIndex { get; }
    }
}
