/*
 * Time source with a settable Active flag and a read-only DeltaTime.
 */
namespace Assets.Scripts.Interfaces
{
    public interface ITimeService
    {
        bool Active { get; set; }
        float DeltaTime { get; }
    }
}
