namespace Custom.GarraTo
{
    /// <summary>
    /// Handler of the port status events raised by ComSerial and ComEthernet.
    /// </summary>
    internal delegate void PortStatusEventHandler(object sender, PortStatusEventArgs e);
}
