/*
 * View contract for a defender's info panel in the tower menu, updating static content, health,
 * healing caption, skills, button states, avatar and heal cost.
 */
using System.Collections.Generic;
using Assets.Scripts.Models;

namespace Assets.Scripts.UI.TowerMenu
{
    public interface ITowerMenuDefenderInfoView
    {
        void UpdateStaticContent(TowerMenuDefenderInfoViewStaticContent content);
        void UpdateHealthBar(int value, int maxValue);
        void UpdateHealingCaption(int time, bool enabled);
        void UpdateSkills(List<SkillModel> skills);
        void EnableHealButtons(bool isEnabled);
        void EnableUpgradeButton(bool isEnabled);
        void UpdateAvatar(string kind);
        /// <summary>
        /// Takes the scroll cost and whether that amount is enough.
        /// </summary>
        void UpdateHealScrolls(int cost, bool enough);
    }
}
