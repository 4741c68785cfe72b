/*
 * When DisplayLog is on, records each Unity log message with its unscaled time and redraws the
 * whole list under a version line every frame; otherwise it clears the text and records nothing.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

namespace Assets.Scripts.UI
{
    public class LogCanvasBehaviour : MonoBehaviour
    {
        public bool DisplayLog;
        public Text LogText;

        private List<string> _messages = new List<string>();

        public void Start()
        {
            if (DisplayLog)
            {
                // Subscribing only in display mode keeps the list empty otherwise; removing the
                // handler in OnDestroy is harmless either way.
                Application.logMessageReceived += HandleLog;
            }
            else
            {
                LogText.text = string.Empty;
            }
        }

        public void OnDestroy()
        {
            Application.logMessageReceived -= HandleLog;
        }

        public void Update()
        {
            if (DisplayLog)
            {
                LogText.text = "Pixel Shelter v" + Application.version + "\n";
                foreach (var message in _messages)
                {
                    LogText.text += message + "\n";
                }
            }
        }

        private void HandleLog(string message, string stackTrace, LogType type)
        {
            // Example: a message at 3.5 s is stored as "3.50", then spaces, a tab and the message.
            _messages.Add(Time.unscaledTime.ToString("0.00") + "   \t" + message);
        }
    }
}
