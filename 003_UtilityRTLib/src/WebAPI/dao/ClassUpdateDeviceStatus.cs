/*
 * Holds a device's serial number and three firmware class strings, each exposed through a get/set
 * pair, and all start as empty strings rather than null. Check4FirmwareFunction reads the serial
 * number and fw_class_law to build its server query. An instance whose setters were never called
 * therefore sends empty query parameters.
 */
namespace UtilityRTLib.WebAPI.dao
{
  public class ClassUpdateDeviceStatus
  {
    private string serial_number = "";
    private string fw_class_law = "";
    private string fw_class_bypass_law = "";
    private string fw_class_permission = "";

    public ClassUpdateDeviceStatus()
    {
    }

    public string getserial_number()
    {
      return this.serial_number;
    }

    public void setserial_number(string value)
    {
      this.serial_number = value;
    }

    public string getfw_class_law()
    {
      return this.fw_class_law;
    }

    public void setfw_class_law(string value)
    {
      this.fw_class_law = value;
    }

    public string getfw_class_bypass_law()
    {
      return this.fw_class_bypass_law;
    }

    public void setfw_class_bypass_law(string value)
    {
      this.fw_class_bypass_law = value;
    }

    public string getfw_class_permission()
    {
      return this.fw_class_permission;
    }

    public void setfw_class_permission(string value)
    {
      this.fw_class_permission = value;
    }
  }
}
