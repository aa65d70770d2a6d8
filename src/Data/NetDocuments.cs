using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using res = RestSharp;
using zalreTec.NDObjects;

namespace zalreTec.Data
{
    /// <summary>
    /// Sign-in, access strings and the cabinet and workspace calls, on top of the wrappers that
    /// ProfileSync holds. The tokens are ProfileSync's static fields, so every instance shares them.
    /// </summary>
    class NetDocuments : ProfileSync
    {
        public string AccessToken { get { return access_token_nd; } set { access_token_nd = value; } }
        public string RefreshToken { get { return refresh_token_nd; } set { refresh_token_nd = value; } }

        public NetDocuments()
        {
            restClientND = new res.RestClient(Global.GetBaseURL);
        }

        /// <summary>
        /// Exchanges RefreshToken for an access token; "" when refused. resultCode is the HTTP
        /// status description.
        /// </summary>
        public string getAuthenticationNDByToken(ref string resultCode, ref string authenticationMethod)
        {
            authenticationMethod = "refresh_token";
            res.RestRequest request = FormRequest(res.Method.POST, "v1/OAuth", false);
            request.AddParameter("grant_type", "refresh_token");
            request.AddParameter("refresh_token", RefreshToken);
            return ReadToken(ExecuteRequestND(request), ref resultCode);
        }

        /// <summary>
        /// Signs in with the client credentials for the given repository; "" when refused.
        /// </summary>
        public string getAuthenticationClientND(string repository, ref string resultCode, ref string authenticationMethod)
        {
            authenticationMethod = "client_credentials";
            res.RestRequest request = FormRequest(res.Method.POST, "v1/OAuth", false);
            request.AddHeader("Authorization", "Basic " + Utilities.Encryption.Base64Encode(Global.GetClientID + "|" + repository + ":" + Global.GetClientSecret));
            request.AddParameter("grant_type", "client_credentials");
            request.AddParameter("scope", Global.GetNetDocumentsRequestScope);
            return ReadToken(restClientND.Execute(request), ref resultCode);
        }

        /// <summary>
        /// Shows the login window on an STA thread, exchanges the code it hands back for both tokens
        /// and stores the refresh token.
        /// </summary>
        public void LoginThread()
        {
            Thread thread = new Thread(ShowLoginWindow);
            thread.SetApartmentState(ApartmentState.STA);
            thread.Start();
            thread.Join();

            string resultCode = "";
            res.RestRequest request = FormRequest(res.Method.POST, "v1/OAuth", false);
            request.AddParameter("grant_type", "authorization_code");
            request.AddParameter("code", authorizationCode);
            request.AddParameter("redirect_uri", Global.GetRedirectURI);
            AccessToken = ReadToken(ExecuteRequestND(request), ref resultCode);
            Authentication.Token.StoreToken(RefreshToken);
        }

        // LoginWindow is named only here: where WPF is absent, nothing else needs it to load.
        private void ShowLoginWindow()
        {
            LoginWindow lw = new LoginWindow();
            lw.OnAuthCodeChange += code => authorizationCode = code;
            lw.LoginBrowser.Navigate(Global.GetNetDocumentsBaseLoginURL
                + "?client_id=" + Uri.EscapeDataString(Global.GetClientID)
                + "&scope=" + Global.GetNetDocumentsRequestScope
                + "&response_type=" + Global.GetNetDocumentsResponseType
                + "&redirect_uri=" + Uri.EscapeDataString(Global.GetRedirectURI));
            lw.ShowDialog();
        }

        private string ReadToken(res.IRestResponse response, ref string resultCode)
        {
            resultCode = response.StatusDescription;
            if (!response.IsSuccessful)
                return "";

            JObject token = JObject.Parse(response.Content);
            if (token["refresh_token"] != null)
                RefreshToken = (string)token["refresh_token"];
            return (string)token["access_token"];
        }

        /// <summary>
        /// "principal|rights" entries separated by ";", a leading "!" skipped. A principal that
        /// names a given user or group becomes its ID; without lists it is kept as written.
        /// </summary>
        public List<Access> ConvertAccessStringToACL(string access, List<RepositoryUser> users, List<RepositoryGroup> groups)
        {
            List<Access> acl = new List<Access>();
            if (access.StartsWith("!"))
                access = access.Substring(1);

            foreach (string entry in access.Split(new[] { ';' }, StringSplitOptions.RemoveEmptyEntries))
            {
                string[] parts = entry.Split('|');
                string principal = parts[0].Trim();
                principal = users?.FirstOrDefault(u => u.Name == principal)?.ID
                    ?? groups?.FirstOrDefault(g => g.Name == principal)?.ID
                    ?? principal;
                acl.Add(new Access { Principal = principal, Rights = parts.Length > 1 ? parts[1].Trim() : "" });
            }
            return acl;
        }

        public Cabinet getCabinetInfoND(ref string status, ref string errMsg)
        {
            return Send<Cabinet>(FormRequest(res.Method.GET, "v1/Cabinet/" + CABINET_ND + "/info", false), ref status, ref errMsg);
        }

        public Workspace getWorkspaceND(string parent, string key, ref string status, ref string errMsg)
        {
            string precontroller = parent != null ? "/" + parent : "";
            return Send<Workspace>(FormRequest(res.Method.GET, "v1/Workspace/" + CABINET_ND + precontroller + "/" + key + "/info", false), ref status, ref errMsg);
        }

        public Workspace createWorkspaceND(List<CustomAttributeV1> profile, ref string status, ref string errMsg)
        {
            res.RestRequest request = FormRequest(res.Method.POST, "v1/Workspace", false);
            request.AddParameter("cabinet", CABINET_ND);
            request.AddParameter("profile", JsonConvert.SerializeObject(profile));
            return Send<Workspace>(request, ref status, ref errMsg);
        }

        private T Send<T>(res.RestRequest request, ref string status, ref string errMsg)
        {
            try
            {
                res.IRestResponse response = ExecuteRequestND(request);
                status = response.StatusDescription;
                return JsonConvert.DeserializeObject<T>(response.Content);
            }
            catch (Exception e)
            {
                errMsg = e.Message;
                Serilog.Log.Error("Exception details: " + e.Message);
                return default(T);
            }
        }
    }
}
