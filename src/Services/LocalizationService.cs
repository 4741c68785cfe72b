/*
 * Loads the active language's string table from Resources under Localization/ and formats lookups
 * through it. LoadLocalization must succeed before any Localize call, since ActiveLocalization
 * starts null.
 */
using System;
using System.Collections.Generic;
using Assets.Scripts.Utility;
using UnityEngine;

namespace Assets.Scripts.Services
{

    public class LocalizationService
    {
        private readonly List<string> _supportedLanguages = new List<string> { "en", "ru" };

        public LocalizationService()
        {
        }

        public List<string> SupportedLanguages
        {
            get { return _supportedLanguages; }
        }

        public void LoadLocalization(string language)
        {
            try
            {
                LogUtil.Debug("Loading {0} localization", language);
                TextAsset localizationFile = Resources.Load<TextAsset>(string.Format("Localization/{0}", language));
                ActiveLocalization = new Localization(localizationFile);
            }
            catch (Exception e)
            {
                // Any failure, such as a missing asset, is only logged, and ActiveLocalization
                // keeps its previous value.
                Debug.Log(string.Format("Can't create localization with name {0}. Reason - {1}", language, e));
            }
        }

        public Localization ActiveLocalization { get; private set; }

        public string Localize(string key, params object[] values)
        {
            // The looked-up string serves as the format, so values fill its {0}, {1} placeholders.
            return string.Format(ActiveLocalization.GetString(key), values);
        }

        public string LocalizeName(string key)
        {
            // Name and description keys are the base key plus a suffix, so "sword" looks up
            // "sword-name".
            return ActiveLocalization.GetString(key + "-name");
        }

        public string LocalizeDescription(string key)
        {
            return ActiveLocalization.GetString(key + "-description");
        }
    }
}
