/*
 * Town object contract: start an action given a CityManager, or destroy.
 */
using Assets.Scripts.Managers;

namespace Assets.Scripts.Models
{
    public interface ITownObjects
    {
        void StartAction(CityManager cityManager);
        void Destroy();
    }
}
