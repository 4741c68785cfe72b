/*
 * Message carrying a single hint kind and no other data.
 */
namespace Assets.Scripts.Services.Events
{
    public class DumbHintEvent
    {
        public DumbHintEvent(EHintKind kind)
        {
            Kind = kind;
        }

        public EHintKind Kind { get; }
    }
}
