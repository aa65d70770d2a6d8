using System.Collections.Generic;

namespace zalreTec.PLObjects
{
    public class PLMatter
    {
        public string ClientNumber { get; set; }
        public string ClientName { get; set; }
        public string MatterNumber { get; set; }
        public string MatterName { get; set; }
    }

    public class MessageBody
    {
        public List<PLMatter> ResponseData { get; set; }
    }
}
