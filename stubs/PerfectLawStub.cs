// Stand-in for the PerfectLaw export interface: answers the Matter table from the seed file to a
// request whose message header carries the seeded company id and security key.
using System.Net;
using Newtonsoft.Json.Linq;

namespace Stubs
{
    public class PerfectLawStub
    {
        private readonly Seed seed;

        public PerfectLawStub(Seed seed)
        {
            this.seed = seed;
        }

        public void Handle(HttpListenerContext context)
        {
            JObject message = JObject.Parse(StandIns.Body(context.Request));
            JToken header = message["MessageHeader"];

            if (context.Request.Url.AbsolutePath != "/exports/v1/process")
                StandIns.Reply(context, 404, new { error = "No such call" });
            else if ((string)header?["CompanyId"] != seed.PLCompanyId || (string)header?["SecurityKey"] != seed.PLSecurityKey)
                StandIns.Reply(context, 401, new { error = "Invalid company id or security key" });
            else if ((string)message["MessageBody"]?["RequestedTable"] != "Matter")
                StandIns.Reply(context, 400, new { error = "Only the Matter table is served" });
            else
                StandIns.Reply(context, 200, new
                {
                    MessageHeader = new { MessageType = "GetData", RequestOrResponse = "RSP" },
                    MessageBody = new { ResponseData = seed.Matters }
                });
        }
    }
}
