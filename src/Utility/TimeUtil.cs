/*
 * Formats seconds as [h:]mm:ss, and minutes as a rounded number followed by a localized suffix.
 */
using UnityEngine;
using Assets.Scripts.Services;

namespace Assets.Scripts.Utility
{
    public static class TimeUtil
    {
        #region Methods

        public static string CooldownToString(float cooldown)
        {
            int c = Mathf.RoundToInt(cooldown);

            // Hours appear only from 3600 up and are not padded: 3725 gives 1:02:05, and 125 gives
            // 02:05.
            return (c >= 3600 ? c / 3600 + ":" : string.Empty) + ((c % 3600) / 60).ToString("D2") + ":" + (c % 60).ToString("D2");
        }

        public static string RechargeToString(float minutes, LocalizationService localizationService)
        {
            int m = Mathf.RoundToInt(minutes);

            return m + localizationService.Localize("spell-recharge-min"); 
        }
        #endregion
    }
}
