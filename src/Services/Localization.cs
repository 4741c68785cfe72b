/*
 * Holds one language's strings, parsed from a text asset whose JSON is a flat object mapping keys
 * to strings. A missing key yields the key in brackets, so "play" becomes "[play]".
 */
using System.Collections.Generic;
using Newtonsoft.Json;
using UnityEngine.Assertions;
using UnityEngine;

namespace Assets.Scripts.Services
{
    public class Localization
    {
        private readonly Dictionary<string, string> _stringDictionary = new Dictionary<string, string>();

        public Localization(TextAsset localizationResource)
        {
            _stringDictionary = JsonConvert.DeserializeObject<Dictionary<string, string>>(localizationResource.text);
        }

        public string GetString(string key)
        {
            string value;
            if(_stringDictionary.TryGetValue(key, out value))
            {
                return value;
            }

            return string.Format("[{0}]", key);
        }
    }
}
