/*
 * Contract for an impact that is built from an ImpactModel, ticked by Update, tested against
 * targets, and finished or deleted.
 */
using Assets.Scripts.Models;

namespace Assets.Scripts.AI.Armory
{
    public interface IImpact
    {
        ImpactModel GetModel();

        void Update();

        bool CheckTarget(object target);

        bool IsFinished();

        void UpdateImpact(ImpactModel model);

        void Delete();

        void Finish();
    }
}
