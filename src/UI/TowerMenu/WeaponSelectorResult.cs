/*
 * Wraps one WeaponModel in a read-only field set by the constructor, as the result value of a
 * weapon selection.
 */
using Assets.Scripts.Managers;
using Assets.Scripts.Models;
using Assets.Scripts.Services;
using Assets.Scripts.Services.Events;
using Assets.Scripts.Utility;
using UnityEngine;

namespace Assets.Scripts.UI.TowerMenu
{
    public class WeaponSelectorResult
    {
        public readonly WeaponModel Weapon;

        public WeaponSelectorResult(WeaponModel weapon)
        {
            Weapon = weapon;
        }
    }
}
