/*
 * Keeps the player's slot-to-spell assignments in the shared player model, and sends a
 * SpellAssignmentChangedEvent after each change so listeners can refresh.
 */
using System.Linq;
using System.Collections.Generic;
using Assets.Scripts.Services;
using Assets.Scripts.Services.Events;

namespace Assets.Scripts.Managers
{
    public class MagicManager
    {
        private EventService _eventService;
        private GameModelService _gameModelService;

        public MagicManager(EventService eventService, GameModelService gameModelService)
        {
            _eventService = eventService;
            _gameModelService = gameModelService;
        }

        /// <summary>
        /// Overwrites whatever spell the slot held. Nothing here checks whether the same spell
        /// already sits in another slot, so one spell can occupy several slots.
        /// </summary>
        public void AssignSpell(string spell, int cell)
        {
            _gameModelService.PlayerModel.AssignedSpells[cell] = spell;
            _eventService.SendMessage(new SpellAssignmentChangedEvent());
        }

        public void RemoveSpell(string spell)
        {
            // Only the first matching slot is cleared, so a spell held in two slots stays in the
            // other one. When no slot holds the spell, nothing is removed and no event is sent.
            var hasAnyWithName = _gameModelService.PlayerModel.AssignedSpells.Where(pair => pair.Value == spell).Any();
            if (hasAnyWithName)
            {
                var key = _gameModelService.PlayerModel.AssignedSpells.Where(pair => pair.Value == spell).Select(pair => pair.Key).FirstOrDefault();
                _gameModelService.PlayerModel.AssignedSpells.Remove(key);
                _eventService.SendMessage(new SpellAssignmentChangedEvent());
            }
        }
    }
}
