/*
 * Internal contract for receiving a model as an untyped object.
 */
namespace Assets.Scripts.Models
{
    internal interface IModelHolder
    {
        void SetModel(object model);
    }
}
