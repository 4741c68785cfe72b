/*
 * Runtime state of one tower zone: its type, level, stub flag, assigned defender strings and an
 * assigned weapon.
 */
using System.Collections.Generic;
using Assets.Scripts.Factories;
using Assets.Scripts.Models.Enums;
using UnityEngine;

namespace Assets.Scripts.Models {
    public class TowerZoneModel {
        /// <summary>
        /// Mutable static value shared by all zones.
        /// </summary>
        public static int MaxCells = 4;

        public EZoneType ZoneType;
        public int Level;
        public bool IsStub;
        public List<string> AssignedDefenders;
        public bool VisibleAssignment;

        private string _assignedWeapon;
        public string AssignedWeapon {
            get
            {
                return _assignedWeapon;
            }
            // Any assignment, null included, sets VisibleAssignment to true; nothing in this class
            // sets it back.
            set
            {
                _assignedWeapon = value;
                VisibleAssignment = true;
            }
        }

        public TowerZoneModel() {
            AssignedDefenders = new List<string>();
        }
    }
}
