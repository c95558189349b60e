using AlrolixDeviceManagerLibrary;

namespace Device
{
    /// <summary>
    /// Callers get the property set through this interface rather than building
    /// PortableDeviceValues themselves.
    /// </summary>
    public interface IPortableDeviceValuesFactory
    {
        IPortableDeviceValues CreateObjectProperties(string name, ulong size);
    }

    /// <summary>
    /// Makes the property set that describes an object sent to the phone.
    /// </summary>
    public class PortableDeviceValuesFactory : IPortableDeviceValuesFactory
    {
        public IPortableDeviceValues CreateObjectProperties(string name, ulong size)
        {
            var values = new PortableDeviceValues();
            values.SetStringValue(PortableDeviceKeys.ObjectName, name);
            // The size is passed as an unsigned 64-bit value, so files over 4 GB are described
            // without truncation.
            values.SetUnsignedLargeIntegerValue(PortableDeviceKeys.ObjectSize, size);
            return values;
        }
    }
}
