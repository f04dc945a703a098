using System;

namespace BRARETEC.Data {
    /// <summary>
    /// What a DataBase needs to connect: the provider type, the connection string and the group
    /// that DataManager opens and closes together.
    /// </summary>
    [Serializable]
    public class DataBaseSettings {
        public DBType Type { get; set; }
        public string ConnectionString { get; set; }
        public string Group { get; set; }
    }
}
