/*
 * Serializable data for a tower layout: rooms placed by zone type on an integer grid, decorations
 * and background parts placed by name at float positions, the tower's own position, and a list of
 * levels under GraphicUpdates. The classes hold only fields and no logic.
 */
using System;
using System.Collections.Generic;
using Assets.Scripts.Models.Enums;

namespace Assets.Scripts.Tower
{
    [Serializable]
    public class TowerBlankReader
    {
        public List<Room> Rooms;
        public List<Decoration> Decorations;
        public List<BackgroundParts> BackgroundParts;
        public float TowerPositionX;
        public float TowerPositionY;
    }

    [Serializable]
    public class Decoration
    {
        public string PrefabName;
        public float PositionX;
        public float PositionY;
    }

    [Serializable]
    public class Room
    {
        public EZoneType RoomName;
        /// <summary>
        /// Rooms use whole-number grid positions, unlike the float positions of decorations and
        /// background parts.
        /// </summary>
        public int RoomPositionX;
        public int RoomPositionY;
    }

    [Serializable]
    public class BackgroundParts
    {
        public string PartName;
        public float X;
        public float Y;
    }

    [Serializable]
    public class GraphicUpdates
    {
        public List<int> Levels;
    }
}
