using System.IO;
using System.Xml.Serialization;

namespace WWTransac
{
    /// <summary>
    /// The replies travel as XML text, so any client that reads XML can use the service.
    /// </summary>
    public static class Serializing
    {
        public static string SerializeObject(object pObject)
        {
            var Writer = new StringWriter();
            new XmlSerializer(pObject.GetType()).Serialize(Writer, pObject);
            return Writer.ToString();
        }

        /// <summary>
        /// An empty reply (the service answers "" for an unknown id) gives the seed back unchanged.
        /// </summary>
        public static T LoadSerializedObject<T>(T pSeed, string pSerialized)
        {
            if (string.IsNullOrEmpty(pSerialized))
                return pSeed;
            return (T)new XmlSerializer(typeof(T)).Deserialize(new StringReader(pSerialized));
        }
    }
}
