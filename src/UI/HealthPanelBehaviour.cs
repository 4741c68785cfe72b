/*
 * Draws a horizontal health bar and, when healing is passed, a highlighted segment at the right
 * end of the fill that fades out over one second. SetHealth sizes the fill as the health fraction
 * of the healing panel's width, then places the mask and the green bar for the healed part. Each
 * call with healing restarts the fade coroutine, which hides the panel when it ends; a call
 * without healing hides the panel at once.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.UI;

namespace Assets.Scripts.UI
{
    public class HealthPanelBehaviour : MonoBehaviour
    {
        public RectTransform FillHealthBar;
        public GameObject HealingPanel;
        public RectTransform HealingMask;
        public RectTransform GreenBar;

        private void Start()
        {
            HealingPanel.SetActive(false);
        }

        public void SetHealth(float health, float maxHealth, float healing = 0)
        {
            health = Mathf.Clamp(health, 0, maxHealth);
            var width = HealingPanel.GetComponent<RectTransform>().rect.width;
            var healthWidth = width * health / maxHealth;
            var offsetMax = FillHealthBar.offsetMax;
            offsetMax.x = FillHealthBar.anchoredPosition.x + healthWidth;
            FillHealthBar.offsetMax = offsetMax;
            if (healing > 0)
            {
                HealingPanel.SetActive(true);
                // Example: width 200, health 30 of 100 gives healthWidth 60; healing 10 gives
                // healingWidth 20, so the mask starts at x 40 and ends at 60.
                var healingWidth = width * healing / maxHealth;
                var healingMaskX = healthWidth - healingWidth;
                var healingMaskAnchoredPosition = HealingMask.anchoredPosition;
                healingMaskAnchoredPosition.x = healingMaskX;
                HealingMask.anchoredPosition = healingMaskAnchoredPosition;
                offsetMax = HealingMask.offsetMax;
                offsetMax.x = HealingMask.anchoredPosition.x + healingWidth;
                HealingMask.offsetMax = offsetMax;
                var greenBarAnchoredPosition = GreenBar.anchoredPosition;
                greenBarAnchoredPosition.x = -healingMaskX;
                GreenBar.anchoredPosition = greenBarAnchoredPosition;
                // Stopping earlier coroutines makes a new heal restart the fade from full opacity,
                // so two fades never run on the same image.
                StopAllCoroutines();
                StartCoroutine(healingFadeOut());
            }
            else
            {
                HealingPanel.SetActive(false);
            }
        }

        private IEnumerator healingFadeOut()
        {
            var image = GreenBar.GetComponent<Image>();
            image.color = Color.white;
            var time = 1f;
            var timer = 0f;
            while (timer < time)
            {
                timer += Time.deltaTime;
                var t = Mathf.Min(timer / time, 1f);
                var color = image.color;
                color.a = 1f - t;
                image.color = color;
                yield return null;
            }

            HealingPanel.gameObject.SetActive(false);
        }
    }
}
