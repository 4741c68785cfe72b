/*
 * Shortens damage numbers for display: below 1000 as is, below a million in thousands with one
 * decimal (1500 gives 1.5k), otherwise in millions with M.
 */
using UnityEngine;

namespace Assets.Scripts.Utility
{
    public static class DamageUtil
    {
        public static string DamageToString(this int damage)
        {
            if (damage < 1000)
            {
                return string.Format("{0}", damage);
            }

            if (damage < 1000000)
            {
                return string.Format("{0:N1}k", damage / 1000.0);
            }

            return string.Format("{0:N1}M", damage / 1000000.0);
        }
    }
}
