using Assets.Scripts.Models;

namespace Assets.Scripts.Services.Events
{
    public class SpellSearchTargetEvent
    {
        public SpellSearchTargetEvent(bool enableTarget, ESpellTargetType tower)
        {
            EnableTarget = enableTarget;
            Tower = tower;
        }

        public bool EnableTarget { get; }
        public ESpellTargetType Tower { get; }
    }
}
