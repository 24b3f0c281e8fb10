/*
 * Represents one firmware target class record, as carried in the Value field of the server's
 * firmware-class answer. Json.NET fills the private fields because each is marked JsonProperty,
 * and callers use the matching get/set pairs. Timestamps and the note are kept as raw strings, so
 * their format is whatever the server sends.
 */
using Newtonsoft.Json;

namespace UtilityRTLib.WebAPI.dao
{
  public class RemoteControllableFirmwareTargetClass
  {
    [JsonProperty]
    private int Id;
    [JsonProperty]
    private int DeviceRegistryId;
    [JsonProperty]
    private string FiscalUUID;
    [JsonProperty]
    private string RetailerId;
    /// <summary>
    /// Kept verbatim as text; nothing here parses or checks it.
    /// </summary>
    [JsonProperty]
    private string UpgradeClassTimestamp;
    [JsonProperty]
    private int TargetClass;
    [JsonProperty]
    private string LastOperationTimestamp;
    [JsonProperty]
    private string LastOperationNote;

    /// <summary>
    /// Json.NET runs this constructor before applying the JSON, so any key missing from the reply
    /// keeps these defaults: zero for numbers and empty strings for text, never null.
    /// </summary>
    public RemoteControllableFirmwareTargetClass()
    {
      this.Id = 0;
      this.DeviceRegistryId = 0;
      this.FiscalUUID = "";
      this.RetailerId = "";
      this.UpgradeClassTimestamp = "";
      this.TargetClass = 0;
      this.LastOperationTimestamp = "";
      this.LastOperationNote = "";
    }

    public int getId()
    {
      return this.Id;
    }

    public void setId(int value)
    {
      this.Id = value;
    }

    public int getDeviceRegistryId()
    {
      return this.DeviceRegistryId;
    }

    public void setDeviceRegistryId(int value)
    {
      this.DeviceRegistryId = value;
    }

    public string getFiscalUUID()
    {
      return this.FiscalUUID;
    }

    public void setFiscalUUID(string value)
    {
      this.FiscalUUID = value;
    }

    public string getRetailerId()
    {
      return this.RetailerId;
    }

    public void setRetailerId(string value)
    {
      this.RetailerId = value;
    }

    public string getUpgradeClassTimestamp()
    {
      return this.UpgradeClassTimestamp;
    }

    public void setUpgradeClassTimestamp(string value)
    {
      this.UpgradeClassTimestamp = value;
    }

    public int getTargetClass()
    {
      return this.TargetClass;
    }

    public void setTargetClass(int value)
    {
      this.TargetClass = value;
    }

    public string getLastOperationTimestamp()
    {
      return this.LastOperationTimestamp;
    }

    public void setLastOperationTimestamp(string value)
    {
      this.LastOperationTimestamp = value;
    }

    public string getLastOperationNote()
    {
      return this.LastOperationNote;
    }

    public void setLastOperationNote(string value)
    {
      this.LastOperationNote = value;
    }
  }
}
