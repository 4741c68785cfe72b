/*
 * Picks mirrored side-border sprites for one row of the roster background.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Assertions;
using UnityEngine.UI;

namespace Assets.Scripts.UI.TowerMenu
{
    public class DefendersRosterBgCenterBehaviour : MonoBehaviour
    {
        public Image Left;
        public Image Right;
        
        public List<Sprite> SideBorderSprites;

        public void SetIndex(int index)
        {
            // Cycles through the list; with 3 sprites, index 4 gives left [1], right [1], and
            // index 0 gives left [0], right [2]. An empty list throws.
            int j = index % SideBorderSprites.Count;
            Left.sprite = SideBorderSprites[j];
            Right.sprite = SideBorderSprites[SideBorderSprites.Count - j - 1];
        }
    }
}
