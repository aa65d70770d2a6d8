/*
 * Holds the settings for one link and saves or loads them as indented JSON through
 * Newtonsoft.Json. Save writes the object as it reads through its getters, and Read builds a new
 * instance from a file, so the two round-trip the same property set. The one computed value is
 * SourceType, which falls back to a fixed default when unset.
 */
using System.IO;
using Newtonsoft.Json;

namespace zalreTec.LinkObjects
{
    public class LinkConfig
    {
        public string Name { get; set; }
        public string Authentication { get; set; }  //Valid values: User/Pass, API Key
        public string ConnectionString { get; set; }
        public string Query { get; set; }
        public bool InitializeWorkspace { get; set; }
        public bool CreateWorkspaceLink { get; set; }
        public string WorkspaceLinkFolder { get; set; }
        public string RepositoryID { get; set; }
        public string UpdateTable { get; set; }
        public string UpdateIDParameter { get; set; }
        public string UpdateResultParameter { get; set; }
        public bool InsertMissingLookupValues { get; set; }
        public bool UpdateWorkspaceProfiles { get; set; }
        public bool UpdateFolderProfiles { get; set; }
        public bool UpdateDocumentProfiles { get; set; }
        public string LogLevel { get; set; }
        public string CabinetID { get; set; }
        public string TypeMap { get; set; }
        public string PLCompanyId { get; set; }
        public string PLSecurityKey { get; set; }
        public string BaseURL { get; set; }
        /// <summary>
        /// Stores exactly what was assigned, including null or empty; the default is applied only
        /// when reading SourceType.
        /// </summary>
        private string _sourceType;
        public string SourceType {
            // Null or empty gives "SQL Server". Save serializes through this getter, so an unset
            // source type is written to the file as "SQL Server" rather than as null.
            get
            {
                if (!string.IsNullOrEmpty(_sourceType))
                    return _sourceType;
                else
                    return "SQL Server"; 
            } 
            set
            {
             _sourceType = value;
             } 
        }
        public int Retries { get; set; }
        public int RetryInterval { get; set; }
        public int RetryDuplicatesAfter { get; set; }
        public void Save(string filename)
        {
            // FileMode.Create creates the file or truncates an existing one, so any earlier
            // content is replaced. Disposing the writer flushes the text and closes the stream.
            using (StreamWriter file = new StreamWriter(File.Open(filename, FileMode.Create)))
            {
                string jsonString = JsonConvert.SerializeObject(this, Formatting.Indented);
                file.Write(jsonString);
            }
        }

        /// <summary>
        /// Properties missing from the JSON keep their defaults: null strings, false, 0, and
        /// SourceType reading as "SQL Server".
        /// </summary>
        public static LinkConfig Read(string filename)
        {
            JsonSerializer serializer = new JsonSerializer();
            using (StreamReader file = new StreamReader(filename))
            using (JsonReader reader = new JsonTextReader(file))
            {
                var record = serializer.Deserialize<LinkConfig>(reader);
                return record;
            }
        }
    }
}
