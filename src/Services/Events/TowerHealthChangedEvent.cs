/*
 * Reports tower health as current and maximum values; HealingValue defaults to zero, so
 * non-healing changes can omit it.
 */
namespace Assets.Scripts.Services.Events
{
    public class TowerHealthChangedEvent
    {
        public TowerHealthChangedEvent(int health, int maxHealth, int healingValue = 0)
        {
            Health = health;
            MaxHealth = maxHealth;
            HealingValue = healingValue;
        }

        public int Health { get; }
        public int MaxHealth { get; }
        public int HealingValue { get; }
    }
}
