/*
 * Extension that deep-copies an object by serializing it with BinaryFormatter into a memory stream
 * and reading it back; every type in the graph must be serializable.
 */
using System.Runtime.Serialization.Formatters.Binary;
using System.IO;

namespace Assets.Scripts.Utility
{
    public static class CloneUtil
    {
        public static T DeepClone<T>(this T obj)
        {
            using (var stream = new MemoryStream())
            {
                var formatter = new BinaryFormatter();
                formatter.Serialize(stream, obj);
                stream.Position = 0;

                return (T)formatter.Deserialize(stream);
            }
        }
    }

}
