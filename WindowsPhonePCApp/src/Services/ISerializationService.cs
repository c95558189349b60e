/*
 * Declares writing a value of any type to a file and reading it back.
 */
namespace WindowsPhonePCApp.Services
{
    public interface ISerializationService
    {
        void Serialize<T>(T value, string filePath);

        T Deserialize<T>(string filePath);
    }
}
