/*
 * Holds one projector's addresses, names and state codes. Connection, LockStatus and Status start
 * at -1, and both change flags start false.
 */
namespace Projector_Data_Cloning_Application {
    public class ProjectorItem {
        public string IPAddress { get; set; }
        public string MacAddress { get; set; }
        public string ProjectorName { get; set; }
        public string ModelName { get; set; }
        public int Connection { get; set; } = -1;
        public bool ConnectionStateChange { get; set; }
        public int LockStatus { get; set; } = -1;
        public bool LockStateChange { get; set; }
        public int Status { get; set; } = -1;
    }
}
