/*
 * Turns spell target search on or off through EnableTarget, naming the target type the search
 * applies to.
 */
using Assets.Scripts.Models;

namespace Assets.Scripts.Services.Events
{
    public class SpellSearchTargetEvent
    {
        public SpellSearchTargetEvent(bool enableTarget, ESpellTargetType targetType)
        {
            EnableTarget = enableTarget;
            TargetType = targetType;
        }

        public bool EnableTarget { get; }
        public ESpellTargetType TargetType { get; }
    }
}
