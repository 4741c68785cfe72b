/*
 * Assigns characters non-overlapping horizontal slots inside a sector, packing them from the right
 * edge leftward. Each slot runs from Begin on its right down to End, which is Begin minus the
 * character's width, and the list stays ordered right to left. Attach returns the slot's right x
 * at the sector's bottom y, or null when no gap fits. Detach frees a slot so a later Attach can
 * reuse that gap.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Assets.Scripts.AI;

namespace Assets.Scripts.Utility
{
    public class SectorAttachmentsCollection
    {
        private class OccupiedSpace
        {
            public ICharacterView CharacterView;

            public float Begin;

            public float End;

            public OccupiedSpace(ICharacterView characterView, float begin, float end)
            {
                CharacterView = characterView;
                Begin = begin;
                End = end;
            }
        }

        #region Data

        private Bounds _sectorBounds;

        private float _padding;

        private List<OccupiedSpace> _spaces = new List<OccupiedSpace>();

        #endregion

        #region Constructors

        public SectorAttachmentsCollection(Bounds sectorBounds, float padding = 0)
        {
            _sectorBounds = sectorBounds;
            _padding = padding;
        }

        #endregion

        #region Methods

        public Vector3? Attach(ICharacterView characterView)
        {
            var w = characterView.Bounds.size.x;
            OccupiedSpace space = null;

            if (!_spaces.Any())
            {
                // The first slot starts padding inside the right edge, e.g. max.x 10, padding 1
                // and width 2 give a slot from 9 to 7.
                space = new OccupiedSpace(characterView, _sectorBounds.max.x - _padding, _sectorBounds.max.x - w - _padding);

                _spaces.Add(space);

                return new Vector3(space.Begin, _sectorBounds.min.y);
            }

            // Each gap lies between a slot's End and the next slot's Begin, or the sector's
            // unpadded left edge after the last slot; the new slot goes into the first gap from
            // the right that is at least as wide as the character, keeping the list order.
            for (var i = 0; i < _spaces.Count; i++)
            {
                var gapEnd = 0f;

                if (i == _spaces.Count - 1)
                {
                    gapEnd = _sectorBounds.min.x;
                }
                else
                {
                    gapEnd = _spaces[i + 1].Begin;
                }

                if (Math.Abs(gapEnd - _spaces[i].End) >= w)
                {
                    space = new OccupiedSpace(characterView, _spaces[i].End, _spaces[i].End - w);

                    _spaces.Insert(i + 1, space);

                    break;
                }
            }

            if (space == null)
            {
                return null;
            }

            return new Vector3(space.Begin, _sectorBounds.min.y);
        }

        /// <summary>
        /// Removes every slot held by this view; the other slots keep their positions, leaving a
        /// gap.
        /// </summary>
        public void Detach(ICharacterView characterView)
        {
            _spaces.RemoveAll(s => s.CharacterView == characterView);
        }

        public void Clear()
        {
            _spaces.Clear();
        }

        #endregion
    }
}
