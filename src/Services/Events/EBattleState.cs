/*
 * Battle states: Started, then the outcomes Won, Lose or Leave.
 */
namespace Assets.Scripts.Services.Events
{
    public enum EBattleState
    {
        Started,
        Won,
        Lose,
        Leave
    }
}
