/*
 * Supplies the language code used for localization; the Language getter returns "ru" directly.
 */
using System.Collections.Generic;
using UnityEngine;

namespace Assets.Scripts.Services
{
    public class PreferensesService
    {
      private const string DEFAULT_LANGUAGE = "en";
      private const bool FOCUS_TEST = true;

      /// <summary>
      /// Maps Unity system languages to two-letter codes, with English using the default.
      /// </summary>
      private static readonly Dictionary<SystemLanguage, string> LANGUAGE_MAP = new Dictionary<SystemLanguage, string>
      {
        {SystemLanguage.English, DEFAULT_LANGUAGE },
        {SystemLanguage.Russian, "ru" },
      };

      public string Language
      {
        get
        {
          return "ru";
        }
      }
    }
}
