/*
 * Displays one price entry. SetResource casts the EShopResource value to an index into sprites, so
 * the array's order must follow the enum, and shows the amount as text. SetNotEnoughResource
 * switches the text between its two colours.
 */
namespace Assets.Scripts.UI.Shop
{
    using UnityEngine;
    using UnityEngine.UI;

    using Utility;

    public class ShopResourceBehaviour : MonoBehaviour
    {
        public Image IconImage;
        public Text ValueText;

        [Space(10)]
        public Sprite[] sprites;

        [Space(10)]
        public Color DefaultColor;
        public Color NotEnoughColor;

        public void SetResource(EShopResource type, int value)
        {
            IconImage.sprite = sprites[(int)type];
            ValueText.text = value.ToString();
        }

        public void SetNotEnoughResource(bool value)
        {
            ValueText.color = value ? NotEnoughColor : DefaultColor;
        }
    }
}
