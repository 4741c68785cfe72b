/*
 * Swaps the fill image's sprite on the Slider on this object, using the full sprite once value
 * reaches maxValue and the partial one otherwise, but only on frames where the value changed.
 */
using UnityEngine;
using UnityEngine.UI;

public class HealthBarBehaviour : MonoBehaviour
{
    public Image FillImage;
    public Sprite PartFillSprite;
    public Sprite FullFillSprite;

    private float _lastValue;

    private void Update()
    {
        var slider = GetComponent<Slider>();

        if (_lastValue != slider.value)
        {
            _lastValue = slider.value;

            if (slider.value < slider.maxValue)
            {
                FillImage.sprite = PartFillSprite;
            }
            else
            {
                FillImage.sprite = FullFillSprite;
            }
        }
    }
}
