/*
 * Sends one POST to a RestSharp client whose base URL, company id and security key are fixed at
 * construction, asking for the Matter table. It then unwraps the reply's MessageBody into a list
 * of PLMatter. A failed request, an absent body or null ResponseData all give an empty list, so
 * callers never get null.
 */
using RestSharp;
using System.Collections.Generic;
using System.Linq;
using zalreTec.PLObjects;
using Newtonsoft.Json;

namespace zalreTec.Data
{
    public class PerfectLaw
    {
        private RestClient restClientPL;
        private string CompanyId;
        private string SecurityKey;

        public PerfectLaw(string companyId, string securityKey, string baseURL)
        {
            CompanyId = companyId;
            SecurityKey = securityKey;
            restClientPL = new RestClient(baseURL);
        }

        private IRestResponse ExecuteRequestPL(RestRequest request)
        {
            return restClientPL.Execute(request);
        }

        /// <summary>
        /// Retrieves all matters in PL
        /// </summary>
        /// <returns>List of matters</returns>
        public List<PLMatter> GetMatters()
        {
            //Retrieve Matters from /exports/v1/process
            RestRequest request = new RestRequest("/exports/v1/process", Method.POST);
            // The anonymous type's property names become the JSON keys, so the CompanyId and
            // SecurityKey fields must keep those exact names.
            var messageHeader = new { MessageType = "GetData", RequestOrResponse = "REQ", MessageVersion = "1.0", CompanyId, System = "ADMN", SystemVersion = "PublicAPI", SecurityKey };
            var requestObject = new { RequestedTable = "Matter" };
            var body = new { MessageHeader = messageHeader, MessageBody = requestObject };
            request.AddJsonBody(body);

            //Execute request, store response
            IRestResponse response = ExecuteRequestPL(request);

            //Parse response into JSON
            if (response.IsSuccessful)
            {
                //grab response return data
                dynamic dynamicResponse = JsonConvert.DeserializeObject(response.Content);
                // The reply is first read dynamically so the body can be checked for null before
                // typed parsing.
                var responseData = dynamicResponse.MessageBody;

                //if responseData is null, return empty list of matters
                if (responseData == null)
                {
                    return new List<PLMatter>();
                }

                // The dynamic body is turned back into JSON text and parsed again into the typed
                // MessageBody.
                responseData = JsonConvert.DeserializeObject<MessageBody>(responseData.ToString());

                //return list of matters
                return responseData?.ResponseData ?? new List<PLMatter>();
                
            } else
            {
                // A failed request gives the same empty list as having no matters.
                return new List<PLMatter>();
            }
        }
    }
}
