/*
 * On Start, crops a 20x30 pixel window from the Image's sprite into a new point-filtered texture,
 * centered horizontally and starting 8 pixels above the sprite's bottom, and shows it at double
 * size. Only the bottom row is altered: along it, each opaque pixel takes the colour of the first
 * opaque pixel met scanning left to right, while transparent pixels are kept as they are. The
 * source texture must be readable for GetPixels.
 */
using UnityEngine;
using System.IO;
using UnityEngine.Sprites;
using UnityEngine.UI;

namespace Assets.Scripts.Utility
{
    public class AvatarMaker : MonoBehaviour
    {
        #region Data

        private const int AVATAR_WIDTH = 20;
        private const int AVATAR_HEIGHT = 30;
        private const int AVATAR_BOTTOM = 8;

        #endregion

        #region Methods

        public void Start()
        {
            var image = GetComponent<Image>();

            var srcSprite = image.sprite;

            var size = srcSprite.rect.size;
            var pos = srcSprite.rect.position;

            var posX = (int)pos.x;
            var posY = (int)pos.y;

            var width = (int)size.x;

            // The x offset centers the crop, e.g. a 32-pixel-wide sprite starts (32-20)/2 = 6
            // pixels in; GetPixels returns rows bottom-up, left to right, matching the index w + h
            // * width used below.
            var srcPixels = srcSprite.texture.GetPixels(
                posX + (width - AVATAR_WIDTH) / 2, posY + AVATAR_BOTTOM,
                AVATAR_WIDTH, AVATAR_HEIGHT);

            var dstTexture = new Texture2D(AVATAR_WIDTH, AVATAR_HEIGHT);
            dstTexture.filterMode = FilterMode.Point;

            // The sprite refers to dstTexture, so the pixels written afterwards appear in it once
            // Apply runs.
            var dstSprite = Sprite.Create(dstTexture, new Rect(0, 0, AVATAR_WIDTH, AVATAR_HEIGHT), Vector2.zero);

            for (var h = 0; h < dstTexture.height; h++)
            {
                // Reset for every row but only read on row 0.
                var subColor = new Color(0, 0, 0, 0);

                for (var w = 0; w < dstTexture.width; w++)
                {
                    Color color;

                    if (h == 0)
                    {
                        var srcColor = srcPixels[w + h * dstTexture.width];

                        if (srcColor.a > 0)
                        {
                            if (subColor.a == 0)
                            {
                                subColor = srcColor;
                            }

                            color = subColor;
                        }
                        else
                        {
                            color = srcColor;
                        }
                    }
                    else
                    {
                        color = srcPixels[w + h * dstTexture.width];
                    }

                    dstTexture.SetPixel(w, h, color);
                }
            }

            // Uploads the SetPixel changes; without it the sprite shows the texture's initial
            // contents.
            dstTexture.Apply();

            image.sprite = dstSprite;
            image.rectTransform.sizeDelta = new Vector2(AVATAR_WIDTH * 2, AVATAR_HEIGHT * 2);
            image.enabled = true;
        }
        #endregion
    }
}
