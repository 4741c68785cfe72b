/*
 * Contract for producing a FactoryDescription, the input IFactory.Create takes.
 */
namespace Assets.Scripts.Factories
{
    public interface IFactoryDescriptionBuilder
    {
        FactoryDescription Build();
    }
}
