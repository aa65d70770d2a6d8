using System.Collections.Generic;
using Newtonsoft.Json;
using zalreTec.Data;

namespace zalreTec.NDObjects
{
    public class Cabinet
    {
        public List<ProfileAttribute> Attributes { get; set; }
        public ProfileAttribute WorkspaceAttribute { get; set; }
        public ProfileAttribute WorkspaceAttributeParent { get; set; }

        [JsonIgnore]
        internal NetDocuments netDocs { get; set; }
    }

    public class ProfileAttribute
    {
        public int ID { get; set; }
        public string Name { get; set; }
        public int? Parent { get; set; }
    }

    public class ProfileValue
    {
        [JsonProperty("attrNum")]
        public int AttrNum { get; set; }

        [JsonProperty("key")]
        public string Key { get; set; }

        [JsonProperty("description")]
        public string Description { get; set; }

        [JsonProperty("type")]
        public string Type { get; set; }

        [JsonProperty("parent")]
        public string Parent { get; set; }

        [JsonProperty("access")]
        public AccessParent Access { get; set; }
    }

    public class AccessParent
    {
        public List<Access> Permissions { get; set; }
        public bool FilteredPermissions { get; set; }
        public bool ForcePermissions { get; set; }
    }

    public class Access
    {
        public string Principal { get; set; }
        public string Rights { get; set; }
    }

    public class CustomAttributeV1
    {
        public int ID { get; set; }
        public string Value { get; set; }
        public string Description { get; set; }
    }

    public class CustomAttribute
    {
    }

    public class StandardAttributes
    {
        public string EnvId { get; set; }
        public string Name { get; set; }
        public string Url { get; set; }

        [JsonProperty("modified")]
        public string Modified { get; set; }
    }

    public class Workspace
    {
        public string ID { get; set; }
        public StandardAttributes StandardAttributes { get; set; }
        public List<CustomAttributeV1> CustomAttributes { get; set; }
    }

    public class Folder
    {
        public string ID { get; set; }
        public StandardAttributes StandardAttributes { get; set; }
        public List<CustomAttributeV1> CustomAttributes { get; set; }
    }

    public class Document
    {
        public StandardAttributes StandardAttributes { get; set; }
        public List<CustomAttributeV1> CustomAttributes { get; set; }
    }

    public class ContainerInfo
    {
        public List<CustomAttributeV1> CustomAttributes { get; set; }
    }

    public class RepositoryUser
    {
        public string ID { get; set; }
        public string Name { get; set; }
    }

    public class RepositoryGroup
    {
        public string ID { get; set; }
        public string Name { get; set; }
    }

    public class GroupList
    {
    }
}
