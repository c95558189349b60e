/*
 * Writes and reads objects as XML, building an XmlSerializer for T on each call. Serialize goes
 * through File.Create, so an existing file is overwritten.
 */
using System.IO;
using System.Xml.Serialization;

namespace WindowsPhonePCApp.Services
{
    /// <summary>
    /// Keeps objects in XML files.
    /// </summary>
    public class SerializationService : ISerializationService
    {
        public void Serialize<T>(T value, string filePath)
        {
            using (var stream = File.Create(filePath))
            {
                new XmlSerializer(typeof(T)).Serialize(stream, value);
            }
        }

        public T Deserialize<T>(string filePath)
        {
            using (var stream = File.OpenRead(filePath))
            {
                // A missing file throws FileNotFoundException, and XML that doesn't match T throws
                // InvalidOperationException.
                return (T)new XmlSerializer(typeof(T)).Deserialize(stream);
            }
        }
    }
}
