/*
 * Contract for building a Unity GameObject from a FactoryDescription.
 */
using UnityEngine;

namespace Assets.Scripts.Factories
{
    public interface IFactory
    {
        GameObject Create(FactoryDescription description);
    }
}
