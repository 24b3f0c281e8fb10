/*
 * Sysfs attribute strings of one printer, and its /dev/usb node, as filled in by
 * ComUSB.CountDevice.
 */
namespace Custom.GarraTo
{
	internal class USBDevice
	{
		public string PID { get; set; }
		public string VID { get; set; }
		public string ADDRESS_NUMBER { get; set; }
		public string SYMBOLIC_NAME { get; set; }
        public string SerialNumber { get; set; }
    }
}
