/*
 * Wraps one SpellModel in a read-only field set by the constructor, as the result value of a spell
 * selection.
 */
using Assets.Scripts.Managers;
using Assets.Scripts.Models;
using Assets.Scripts.Services;
using Assets.Scripts.Services.Events;
using Assets.Scripts.Utility;
using UnityEngine;

namespace Assets.Scripts.UI.TowerMenu
{
    public class SpellSelectorResult
    {
        public readonly SpellModel Spell;

        public SpellSelectorResult(SpellModel spell)
        {
            Spell = spell;
        }
    }
}
