/*
 * Tutorial content: a list of stages with text, highlight, pause and trigger settings, plus
 * tutorial missions that use the same Mission type as normal play.
 */
using System;
using System.Collections.Generic;
using Assets.Scripts.Models.Enums;

namespace Assets.Scripts.Models {
    [Serializable]
    public class TutorialModel {
        public List<TutorialStageModel> Stages;
        public List<Mission> Missions;
    }

    public class TutorialStageModel {
        public string Text;
        public string TextAnchor;
        public string Backlight;
        public float BacklightDelay;
        public bool Pause;
        public bool FirstMission;
        public bool SecondMission;
        public bool SpellsPanel;
        public bool PauseButton;
        public bool DamageOnDefenders;
        public bool AttackEnemiesOnWay;
        public bool BacklightSubjectOverlayException;

        public ETutorialTrigger Trigger;
        public ETutorialClickType ClickType;
        public ETutorialCheckpointType Checkpoint;
        public ETutorialConditionType Condition;
        public string Subject;
        public string TabToOpen;

        public bool Skip;
        public bool Goto;

        /// <summary>
        /// An empty Subject matches any subject; otherwise only an exact match passes. E.g. Subject
        /// "" with "Tab" gives true, Subject "Tab" with "Shop" gives false, and a null Subject
        /// matches only a null argument.
        /// </summary>
        public bool CheckSubject(string subject) {
            return (Subject == string.Empty || (Subject != string.Empty && Subject == subject));
        }
    }
}
