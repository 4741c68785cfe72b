/*
 * Computes health regenerated since lastUpdate, using local time and regeneration in health per
 * minute, capped at maxHealth, plus the seconds still needed to reach full health.
 */
using System;
using UnityEngine;

namespace Assets.Scripts.Utility
{
    public class HealingData
    {
        public int Health;
        public int Time;
    }
    public static class HealingUtil
    {
        public static HealingData CalcHealingData(DateTime lastUpdate, int regeneration, int baseHealth, int maxHealth)
        {
            var dt = (float) (DateTime.Now - lastUpdate).TotalSeconds;

            float regen = dt*regeneration/60f;
            float newHealth = regen + baseHealth;
            if (newHealth > maxHealth)
                newHealth = maxHealth;

            float delta = maxHealth - newHealth;

            // For example, regeneration 6, base 50, max 100 and 300 seconds elapsed give 80 health
            // and 200 seconds remaining.
            int time = Mathf.RoundToInt(60*delta/regeneration);

            return new HealingData {Health = Mathf.RoundToInt(newHealth), Time = time};
        }

    }
}
