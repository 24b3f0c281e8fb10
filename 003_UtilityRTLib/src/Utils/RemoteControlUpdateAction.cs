/*
 * Holds one remote-control action as auto-properties, each mirrored by a get/set method pair that
 * reads and writes the same property, so either form sees the same value.
 * PrintManagerRemoteActionService loads an action from the database and posts it whole as JSON;
 * the serializer writes public properties, so every property here, under its PascalCase name,
 * becomes part of that request body.
 */
namespace UtilityRTLib.Utils
{
    /// <summary>
    /// One remote-control action of the maker's server (a row of RemoteControlAction). Id is -1
    /// until the action is stored.
    /// </summary>
    public class RemoteControlUpdateAction
    {
        public int Id { get; set; } = -1;
        /// <summary>
        /// Type code; REMOTE_TYPE_FIRMWARE_UPDATE (1) is the only type defined in
        /// RemoteControlSettings.
        /// </summary>
        public int TypeId { get; set; }
        /// <summary>
        /// Compared with RemoteControlSettings' status codes; 4, 6, 3 and 8 are the outcomes
        /// PrintManagerRemoteActionService sends, and any other value keeps the action from being
        /// sent.
        /// </summary>
        public int StatusId { get; set; }
        public int DeployTypeId { get; set; }
        public int AutoBurn { get; set; }
        public int NewFwVersionId { get; set; }
        /// <summary>
        /// PrintManagerRemoteActionService does not change this property; it writes the sent flag 1
        /// to the database through updateRemoteControlActionItemToServer.
        /// </summary>
        public int SentToServer { get; set; }
        /// <summary>
        /// The timestamps are kept as plain text and are not parsed here.
        /// </summary>
        public string CreationTimestamp { get; set; } = "";
        public string ExecutionTimestamp { get; set; } = "";
        /// <summary>
        /// These strings start empty, so they are null only when a setter or a deserializer assigns
        /// null.
        /// </summary>
        public string Note { get; set; } = "";
        public string DownloadUrl { get; set; } = "";
        public string FileName { get; set; } = "";
        public string NewFwVersionDescription { get; set; } = "";
        public string AgentData1 { get; set; } = "";
        public string AgentData2 { get; set; } = "";
        public string AgentData3 { get; set; } = "";
        public string AgentData4 { get; set; } = "";
        public string TechActInfo { get; set; } = "";

        public int getId() { return Id; }
        public void setId(int value) { Id = value; }
        public int getTypeId() { return TypeId; }
        public void setTypeId(int value) { TypeId = value; }
        public int getStatusId() { return StatusId; }
        public void setStatusId(int value) { StatusId = value; }
        public int getDeployTypeId() { return DeployTypeId; }
        public void setDeployTypeId(int value) { DeployTypeId = value; }
        public int getAutoBurn() { return AutoBurn; }
        public void setAutoBurn(int value) { AutoBurn = value; }
        public int getNewFwVersionId() { return NewFwVersionId; }
        public void setNewFwVersionId(int value) { NewFwVersionId = value; }
        public int getSentToServer() { return SentToServer; }
        public void setSentToServer(int value) { SentToServer = value; }
        public string getCreationTimestamp() { return CreationTimestamp; }
        public void setCreationTimestamp(string value) { CreationTimestamp = value; }
        public string getExecutionTimestamp() { return ExecutionTimestamp; }
        public void setExecutionTimestamp(string value) { ExecutionTimestamp = value; }
        public string getNote() { return Note; }
        public void setNote(string value) { Note = value; }
        public string getDownloadUrl() { return DownloadUrl; }
        public void setDownloadUrl(string value) { DownloadUrl = value; }
        public string getFileName() { return FileName; }
        public void setFileName(string value) { FileName = value; }
        public string getNewFwVersionDescription() { return NewFwVersionDescription; }
        public void setNewFwVersionDescription(string value) { NewFwVersionDescription = value; }
        public string getAgentData1() { return AgentData1; }
        public void setAgentData1(string value) { AgentData1 = value; }
        public string getAgentData2() { return AgentData2; }
        public void setAgentData2(string value) { AgentData2 = value; }
        public string getAgentData3() { return AgentData3; }
        public void setAgentData3(string value) { AgentData3 = value; }
        public string getAgentData4() { return AgentData4; }
        public void setAgentData4(string value) { AgentData4 = value; }
        public string getTechActInfo() { return TechActInfo; }
        public void setTechActInfo(string value) { TechActInfo = value; }
    }
}
