/*
 * CharacterData carries the weapon controller that states reach through Context.Data;
 * CharacterBehaviour replaces it whenever the weapon changes. CharacterContext adds the time
 * service that the dead and walk states use for their timers.
 */
using Assets.Scripts.AI.Armory;
using Assets.Scripts.Services;

namespace Assets.Scripts.AI.Character
{
    public class CharacterData
    {
        public WeaponController WeaponController { get; set; }

        public CharacterData()
        {

        }
    }

    public class CharacterContext : CharacterContextBase<CharacterData>
    {
        public TimeService TimeService { get; private set; }

         public CharacterContext(ICharacterView characterView, TimeService timeService) : base(characterView)
        {
             TimeService = timeService;
        }
    }
}
