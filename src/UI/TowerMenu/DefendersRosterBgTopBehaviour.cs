/*
 * Flips the top border piece so it can serve as the bottom border.
 */
using UnityEngine;
using UnityEngine.Assertions;
using UnityEngine.UI;

namespace Assets.Scripts.UI.TowerMenu
{
    public class DefendersRosterBgTopBehaviour : MonoBehaviour
    {
        public Image Top;

        public void Rotate()
        {
            Top.transform.Rotate(new Vector3(0,0,1),180);
        }
    }
}
