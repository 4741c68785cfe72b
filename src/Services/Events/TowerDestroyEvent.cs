/*
 * Carries no data; its arrival alone announces the tower's destruction.
 */
namespace Assets.Scripts.Services.Events
{
    public class TowerDestroyEvent
    {
    }
}
