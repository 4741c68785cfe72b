/*
 * Message carrying which kind of in-battle selection happened, and nothing else.
 */
namespace Assets.Scripts.Services.Events
{
    public class InBattleSelectEvent
    {
        public InBattleSelectEvent(ESelectKind selectKind)
        {
            SelectKind = selectKind;
        }

        public ESelectKind SelectKind { get; }
    }
}
