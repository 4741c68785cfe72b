/*
 * Every frame, sets the sprite of the Image on this GameObject from twelve inspector-assigned
 * sprites, chosen by a banner Level from 1 to 4 and by whether State equals BattleWaveState.Idle,
 * Active or Defeated. Level and State are public fields written from outside; in this document
 * BattlePanelBehaviour sets them when it builds one banner per wave and again as waves advance.
 * The banner keeps no state of its own and only mirrors the two fields.
 */
using UnityEngine;
using UnityEngine.UI;

namespace Assets.Scripts.UI
{
    public class BattleBannerBehaviour : MonoBehaviour
    {
        public Sprite BannerSpriteNormal1;
        public Sprite BannerSpriteDark1;
        public Sprite BannerSpriteLight1;
        public Sprite BannerSpriteNormal2;
        public Sprite BannerSpriteDark2;
        public Sprite BannerSpriteLight2;
        public Sprite BannerSpriteNormal3;
        public Sprite BannerSpriteDark3;
        public Sprite BannerSpriteLight3;
        public Sprite BannerSpriteNormal4;
        public Sprite BannerSpriteDark4;
        public Sprite BannerSpriteLight4;
        /// <summary>
        /// Level selects the sprite set. A Level outside 1 to 4 leaves the Image showing whatever
        /// sprite it had, and so does a State equal to none of the three BattleWaveState values.
        /// </summary>
        public int Level;
        public int State; // 0 - normal, 1 - light (current wave), 2 - dark (destroyed)

        /// <summary>
        /// This polls on every frame instead of reacting to changes, so a new Level or State shows
        /// on the next frame. The Image is looked up again on each assignment, so it must stay on
        /// this GameObject.
        /// </summary>
        private void Update()
        {
            if (Level == 1)
            {
                if (State == BattleWaveState.Idle)
                {
                    GetComponent<Image>().sprite = BannerSpriteNormal1;
                }
                else if (State == BattleWaveState.Active)
                {
                    GetComponent<Image>().sprite = BannerSpriteLight1;
                }
                else if (State == BattleWaveState.Defeated)
                {
                    GetComponent<Image>().sprite = BannerSpriteDark1;
                }
            }
            else if (Level == 2)
            {
                if (State == BattleWaveState.Idle)
                {
                    GetComponent<Image>().sprite = BannerSpriteNormal2;
                }
                else if (State == BattleWaveState.Active)
                {
                    GetComponent<Image>().sprite = BannerSpriteLight2;
                }
                else if (State == BattleWaveState.Defeated)
                {
                    GetComponent<Image>().sprite = BannerSpriteDark2;
                }
            }
            else if (Level == 3)
            {
                if (State == BattleWaveState.Idle)
                {
                    GetComponent<Image>().sprite = BannerSpriteNormal3;
                }
                else if (State == BattleWaveState.Active)
                {
                    GetComponent<Image>().sprite = BannerSpriteLight3;
                }
                else if (State == BattleWaveState.Defeated)
                {
                    GetComponent<Image>().sprite = BannerSpriteDark3;
                }
            }
            else if (Level == 4)
            {
                if (State == BattleWaveState.Idle)
                {
                    GetComponent<Image>().sprite = BannerSpriteNormal4;
                }
                else if (State == BattleWaveState.Active)
                {
                    GetComponent<Image>().sprite = BannerSpriteLight4;
                }
                else if (State == BattleWaveState.Defeated)
                {
                    GetComponent<Image>().sprite = BannerSpriteDark4;
                }
            }
        }
    }
}
