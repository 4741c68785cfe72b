/*
 * Builds camera limits from up to five child RectTransforms, each treated as centred on its
 * position. A border pair of indices selects a span of them for the camera rectangle. Four points
 * along the children's vertical centres form a polyline that `GetHalfHeight` interpolates.
 */
using System.Collections.Generic;
using Assets.Scripts.Models.Enums;
using Assets.Scripts.Utility;
using UnityEngine;

namespace Assets.Scripts.Zones
{
    public class CameraZonesBehaviour : MonoBehaviour
    {
        /// <summary>
        /// Filled from children in order; the first child is index 0.
        /// </summary>
        private readonly RectTransform[] _rectangles = new RectTransform[5];
        private Vector2Int _border = Vector2Int.zero;
        private readonly List<Vector3> _railwayPoints = new List<Vector3>();

        public void Awake()
        {
            for (int i = 0; i < transform.childCount; i++)
            {
                _rectangles[i] = transform.GetChild(i).gameObject.GetComponent<RectTransform>();
            }
            // The border starts out spanning all five rectangles, 0 to 4.
            _border.Set(0, _rectangles.Length - 1);

            var ranges = new[] { 0, 1, 3, 4 };  // наборы индексов прямоугольников
            for (int i=0; i<ranges.Length; i++)
            {
                Rect r = getRect(ranges[i]);
                // The first point lies on the left edge of rectangle 0, and the others lie on the
                // right edges of rectangles 1, 3 and 4.
                _railwayPoints.Add(new Vector3(i == 0 ? r.xMin : r.xMax, r.yMax - r.height / 2));
            }
        }

        public void SetBorder(ECameraZoneType cameraZone)
        {
            switch (cameraZone)
            {
                // Town spans rectangles 1 to 4 and battle spans 0 to 1; other zone types keep the
                // current border.
                case ECameraZoneType.Town:
                    setBorder(1, 4);
                    break;
                case ECameraZoneType.Battle:
                    setBorder(0, 1);
                    break;
            }
        }

        public Rect GetRect()
        {
            return getRect(_border.x, _border.y);
        }

        public Vector3 GetTownCenter()
        {
            Rect r = getRect(1, 2);
            Vector2 center = r.center;
            return new Vector3(center.x, center.y);
        }

        public Vector3 GetBattleCenter(float proportions)
        {
            RectTransform battleZone = _rectangles[1];
            // This gives the centre of a view `height * proportions` wide whose right edge meets
            // the battle rectangle's right edge. For example, x 0, width 20, height 10 and
            // proportions 1.5 give 0 + 10 − 7.5 = 2.5.
            return new Vector3(battleZone.position.x + battleZone.rect.width / 2 - battleZone.rect.height * proportions / 2, battleZone.position.y);
        }

        /// <summary>
        /// Interpolates linearly between neighbouring points. For points (0,4) and (10,6), an x of
        /// 5 gives t = 0.5 and 5. An x outside every segment gets the first point's y.
        /// </summary>
        public float GetHalfHeight(float x)
        {
            for (int i = 0; i < _railwayPoints.Count - 1; i++)
            {
                float x0 = _railwayPoints[i].x;
                float x1 = _railwayPoints[i + 1].x;
                if (x >= x0 && x <= x1 && x1 > x0)
                {
                    float t = (x - x0) / (x1 - x0);
                    return Mathf.Lerp(_railwayPoints[i].y, _railwayPoints[i+1].y, t);
                }
            }
            return _railwayPoints[0].y;
        }

        private void setBorder(int left, int right)
        {
            _border.Set(left, right);
        }

        private Rect getRect(int i)
        {
            return getRect(i, i);
        }

        private Rect getRect(int left, int right)
        {
            RectTransform leftR = _rectangles[left];
            // Position minus half the size gives the corner, so position is taken as the centre.
            Rect leftRect = new Rect(leftR.position.x - leftR.rect.width / 2, leftR.position.y - leftR.rect.height / 2, leftR.rect.width, leftR.rect.height);
            float xMin = leftRect.xMin;

            RectTransform rightR = _rectangles[right];
            Rect rightRect = new Rect(rightR.position.x - rightR.rect.width / 2, rightR.position.y - rightR.rect.height / 2, rightR.rect.width, rightR.rect.height);
            float xMax = rightRect.xMax;

            // The height covers only the two end rectangles; the rectangles between them do not
            // affect it.
            float yMax = Mathf.Max(leftRect.yMax, rightRect.yMax);
            float yMin = Mathf.Min(leftRect.yMin, rightRect.yMin);

            return new Rect(xMin, yMin, xMax - xMin, yMax - yMin);
        }
    }
}
