namespace com.Microsoft.Windows
{
    /// <summary>
    /// A USB device as Windows enumerates it under Enum\USB.
    /// </summary>
    public interface IUsbDevice
    {
        int ProductId { get; }
        // The device instance path, e.g. USB\VID_04B8&PID_0E28\SERIAL.
        string DeviceId { get; }
        bool HasSerialNumber { get; }
        string SerialNumber { get; }
    }
}
