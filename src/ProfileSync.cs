/*
 * Runs a configured sync pass and wraps the REST calls it makes to a document-management service.
 * Execute reads the link configurations, or builds one default entry, then for each entry sets the
 * log level and the cabinet and repository ids, gets tokens when forced, and hands the entry to
 * LinkConfigurationProcessor together with the static tokens. After the loop it either flags the
 * console host to stop or sleeps for the configured interval while watching the stop flag. Every
 * wrapper builds a RestSharp request with FormRequest, PutRequest or PostRequest and sends it
 * through ExecuteRequestND, which adds the Basic or Bearer header from the static token. The
 * wrappers return the body or an object deserialized from it, and report the status description
 * and any exception text through ref parameters. Execute assigns restClientND only in its
 * refresh-token branch, and ExecuteRequestND needs it set.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Web;
using Newtonsoft.Json;
using Serilog;
using res = RestSharp;

using zalreTec.Data;
using zalreTec.NDObjects;
using zalreTec.LinkObjects;

namespace zalreTec
{
    /// <summary>
    /// Keeps the tokens in static fields, so values set by one forced Execute are reused by later
    /// unforced runs and by every instance.
    /// </summary>
    class ProfileSync
    {
        // NetDocs varliables that are available to all ProfileSync Methods
        protected static string access_token_nd = "";
        /// <summary>
        /// Set from each configuration's CabinetID at the start of its loop pass. SearchDocsND uses
        /// it as the search scope.
        /// </summary>
        internal string CABINET_ND = "";
        /// <summary>
        /// Set from each configuration's RepositoryID. The attribute, user and group URLs read it
        /// at call time, so they always use the configuration being processed.
        /// </summary>
        internal string REPOSITORY_ND = "";
        /// <summary>
        /// Base URL comes from Global.GetBaseURL. ExecuteRequestND sends every request through this
        /// client.
        /// </summary>
        protected res.RestClient restClientND;
        Dictionary<string, List<MatterType>> dictMatterTypeByOffice = new Dictionary<string, List<MatterType>>();
        List<RepositoryUser> users = new List<RepositoryUser>();
        List<RepositoryGroup> groups = new List<RepositoryGroup>();


        int docFetchCount = 0;
        /// <summary>
        /// Reset to zero at the start of every Execute call.
        /// </summary>
        int wsProcessed = 0;

        /// <summary>
        /// Assigned only on forced runs, with a millisecond-precision format such as 2024-01-31
        /// 14:05:09.123.
        /// </summary>
        string logTimestamp = "";
        /// <summary>
        /// Copied from the authenticated NetDocuments helper after a forced login, and passed with
        /// the access token to each LinkConfigurationProcessor.
        /// </summary>
        protected static string refresh_token_nd = "";
        protected string authorizationCode = "";

        const string LOG_FOLDER = "";

        /// <summary>
        /// One sync pass: processes every link configuration in order, then waits Interval seconds
        /// or flags the console to stop. With force true it authenticates again for each
        /// configuration. Without it, it reuses the static tokens from an earlier forced run. Any
        /// exception ends the whole pass; it is logged and the method returns without waiting.
        /// </summary>
        [STAThread]
        internal void Execute(bool force = false)
        {
            // The stop request is checked before anything else. Setting CanStop tells the host
            // that this pass has ended and the service may shut down.
            if (Global.StopService == true)
            {
                Serilog.Log.Information("Stopping service as requested.");
                Global.CanStop = true;
                return;
            }
            Serilog.Log.Information("App directory: " + Global.AppPath);

            // Both branches log the version. Only forced runs also record logTimestamp.
            if (force == true)
            {
                logTimestamp = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss.fff");
                Serilog.Log.Information("zalreTec Version " + Global.AppVersion);
            }
            else
                Serilog.Log.Information("zalreTec Version " + Global.AppVersion);


            LinkConfigurations linkConfigurations = LinkConfigurations.Read(Global.UserSettingsPath);
            // A missing or unreadable settings file yields null. The run then goes on with one
            // default configuration: empty ids, connection string and query, and
            // InitializeWorkspace true.
            if (linkConfigurations == null)
            {
                linkConfigurations = new LinkConfigurations();
                linkConfigurations.Configs = new List<LinkConfig>();
                linkConfigurations.Configs.Add(new LinkConfig
                {
                    ConnectionString = "",
                    RepositoryID = "",
                    CabinetID = "",
                    InitializeWorkspace = true,
                    Query = ""
                });
            }

            // Removing the handler before adding it keeps exactly one subscription when Execute
            // runs again and again. Removing a handler that is not attached does nothing.
            AppDomain.CurrentDomain.UnhandledException -= UnhandledExceptionTrapper;
            AppDomain.CurrentDomain.UnhandledException += UnhandledExceptionTrapper;

            // These two values are shared by every configuration in the loop and passed by ref. A
            // result code or authentication method left by one configuration is still there when
            // the next one starts.
            string authenticationMethod = "", resultCode= "";
            wsProcessed = 0;
            // Stays empty in this method and is passed unchanged to every ProcessLinkConfiguration
            // call.
            string matter_type_url = "";

            try
            {

                foreach (LinkConfig config in linkConfigurations.Configs)
                {

                    // INFO raises the shared switch to Information. VERBOSE lowers it to Debug and
                    // sets up a separate verbose file logger. Any other value leaves the switch as
                    // it is and only logs DEBUG. The end of each loop pass puts the switch back to
                    // Debug.
                    if (config.LogLevel == "INFO")
                    {
                        Global.levelSwitch.MinimumLevel = Serilog.Events.LogEventLevel.Information;
                        Serilog.Log.Information("Log level set to INFO");
                    }
                    else if (config.LogLevel == "VERBOSE")
                    {
                        Global.levelSwitch.MinimumLevel = Serilog.Events.LogEventLevel.Debug;
                        // The verbose logger is created once per process and kept in Global. Later
                        // VERBOSE configurations and later runs reuse it.
                        if (Global.VerboseLogger == null)
                        {
                            // Writes every event from Verbose up to a daily rolling file.
                            // 1073741824 bytes is the 1 GiB size limit per file, and a null
                            // retainedFileCountLimit keeps all old files.
                            Global.VerboseLogger = new Serilog.LoggerConfiguration()
                                .MinimumLevel.Verbose()
                                .WriteTo.File(Global.LogPath + "/zalreTecVerbose.log"
                                                        , Serilog.Events.LogEventLevel.Verbose
                                                        , "{Timestamp:yyyy-MM-dd HH:mm:ss.fff zzz} [{Level:u3}] {Message:lj}{NewLine}{Exception}"
                                                        , null, 1073741824
                                                        , rollingInterval: Serilog.RollingInterval.Day
                                                        , retainedFileCountLimit: null)
                                .CreateLogger();
                        }

                        Serilog.Log.Information("Log level set to VERBOSE");
                    }
                    else
                    {
                        Serilog.Log.Information("Log level set to DEBUG");
                    }

                    // Every wrapper called later in this pass builds its URLs from these two
                    // fields, so they must be set before ProcessLinkConfiguration runs.
                    CABINET_ND = config.CabinetID;
                    REPOSITORY_ND = config.RepositoryID;


                    // Tokens are fetched only on forced runs. Unforced runs keep whatever
                    // access_token_nd and refresh_token_nd hold, which are empty strings if no
                    // forced run has happened.
                    if (force == true)
                    {
                        NetDocuments netDocs = new NetDocuments();
                        // Client authentication asks for a token by repository id. Any other
                        // Authentication value goes through the stored refresh token.
                        if (config.Authentication == "Client")
                        {
                            netDocs.AccessToken = netDocs.getAuthenticationClientND(REPOSITORY_ND, ref resultCode, ref authenticationMethod);

                        }
                        else
                        {
                            netDocs.RefreshToken = Authentication.Token.RetrieveToken();
                            // This is the only place Execute creates the REST client, so it exists
                            // only after a refresh-token login.
                            restClientND = new res.RestClient(Global.GetBaseURL);
                            netDocs.AccessToken = netDocs.getAuthenticationNDByToken(ref resultCode, ref authenticationMethod);
                            // An Internal Server Error gets a single retry after two seconds. Any
                            // other failure goes straight to the check below.
                            if (resultCode == "Internal Server Error")
                            {
                                System.Threading.Thread.Sleep(2000);
                                netDocs.AccessToken = netDocs.getAuthenticationNDByToken(ref resultCode, ref authenticationMethod);
                            }

                            // A service running without a user cannot show a login window, so it
                            // throws. The outer catch logs the error and ends the pass, and the
                            // remaining configurations are skipped. An interactive run clears the
                            // access token and blocks on the login thread instead.
                            if (resultCode != "OK")
                            {
                                if (Environment.UserInteractive == false)
                                    throw new Exception("Invalid NetDocs refresh token. Run in interactive mode to resolve.");

                                Console.WriteLine("Invalid NetDocs refresh token. Launching login window");
                                netDocs.AccessToken = "";
                                netDocs.LoginThread();
                                Console.WriteLine("Login successful!");
                            }
                        }
                        // Copying the tokens into the static fields is what lets ExecuteRequestND
                        // send a Bearer header. While access_token_nd is empty, it falls back to
                        // Basic client credentials.
                        access_token_nd = netDocs.AccessToken;
                        refresh_token_nd = netDocs.RefreshToken;
                    }


                    // A new processor is built for each configuration with the current token pair.
                    // The ref arguments let the processor update the shared result code and
                    // authentication method.
                    LinkConfigurationProcessor processor = new LinkConfigurationProcessor(access_token_nd, refresh_token_nd);
                    processor.ProcessLinkConfiguration(config, ref authenticationMethod, ref resultCode, matter_type_url);

                    //set logging to normal level
                    Global.levelSwitch.MinimumLevel = Serilog.Events.LogEventLevel.Debug;

                }//end ini file loop

                // An Interval of zero means run once. ConsoleStop signals the console host to
                // finish.
                if (linkConfigurations.Interval == 0)
                {
                    Serilog.Log.Information("Finished running configurations.");
                    Global.ConsoleStop = true;
                }
                else
                {
                    Serilog.Log.Information(string.Format("Waiting {0} seconds before next run.", linkConfigurations.Interval));
                    // The wait is done in one-second steps so a stop request is seen within about
                    // a second. For example, an Interval of 300 gives 300 sleeps of one second,
                    // with a stop check before each.
                    for (int i = 0; i < linkConfigurations.Interval; i++)
                    {
                        if (Global.StopService == true)
                        {
                            Serilog.Log.Information("Stopping service as requested.");
                            Global.CanStop = true;
                            return;
                        }

                        System.Threading.Thread.Sleep(1000);
                    }
                }
                // Logged after the wait, just before Execute returns for the next run.
                Serilog.Log.Information("zalreTec Version " + Global.AppVersion);
            }
            catch (Exception ex)
            {
                // Only the message is logged, not the stack trace. One failing configuration stops
                // all the later ones in this pass.
                Serilog.Log.Error("Error message " + ex.Message);
            }


        } //end Execute()

        /// <summary>
        /// Uploads a byte array as a new document with a .url extension. It returns the raw
        /// response body, or null after an exception, with errMsg holding that exception's text.
        /// status receives the HTTP status description, not the numeric code.
        /// </summary>
        public string WriteUrlND(string destination, string name,
                                                    byte[] bytes, string partialProfiling,
                                                    ref string status, ref string errMsg,
                                                    List<CustomAttributeV1> customAttributes = null)
        {
            string returnResult = "";

            string controller = "v1/Document/upload";
            bool useXML = false;
            res.RestRequest request = FormRequest(res.Method.POST, controller, useXML);
            request.AddParameter("partialProfiling", partialProfiling);
            // When destination is null the parameter is left out entirely.
            if (destination != null)
                request.AddParameter("destination", destination);
            if (customAttributes != null)
            {
                // Null attribute fields are dropped, so only the values that are set go into the
                // profile form field.
                string jsonAttr = JsonConvert.SerializeObject(customAttributes, Formatting.None, new JsonSerializerSettings
                {
                    NullValueHandling = NullValueHandling.Ignore
                });
                
                request.AddParameter("profile", jsonAttr);

            }
            // The file name is built from name plus the extension. For example, name "Matter 1001"
            // uploads "Matter 1001.url" as text/plain.
            request.AddFileBytes("file", bytes, name + ".url", "text/plain");

            res.IRestResponse response;
            try
            {
                response = ExecuteRequestND(request);
                returnResult = response.Content;
                status = response.StatusDescription;
            }
            catch (Exception e)
            {
                errMsg = e.Message;
                Serilog.Log.Error("Exception details: " + e.Message);
                return null;
            }

            return returnResult;
        }

        /// <summary>
        /// Ensures a lookup-table value exists for profileId under attrNum and parent. If the
        /// lookup reports Not Found, it fills in the returned object and writes it with
        /// setProfileValueND, setting updateNeeded to 1. If the value exists and its description,
        /// type or ACL differs, it sets updateNeeded to 2 and throws instead of changing it. A
        /// matching value is returned with updateNeeded 0. It returns null only when the lookup
        /// request threw.
        /// </summary>
        public ProfileValue createProfileIfNeeded(int attrNum, string parent,
                                   string profileId, List<Access> acl, bool forcePermissions,
                                   string description, string matter_type, string BatchTimestamp,
                                   ref int updateNeeded, ref string status, ref string errMsg)
        {
            string aclJson = "";

            updateNeeded = 0;
            // Null inputs are turned into an empty string and an empty list, so the comparisons
            // and the Count check below work on real values.
            if (matter_type == null)
                matter_type = "";
            if (acl == null)
                acl = new List<Access>();
            
            ProfileValue profileValue = getProfileValueND(attrNum, parent, profileId, ref status, ref errMsg);
            // Null means the GET threw and errMsg holds the exception text. A Not Found answer
            // still arrives as an object, with status set to the description.
            if (profileValue == null)
                return null;

            List<Access> existingPermissions = profileValue.Access?.Permissions;
            if (existingPermissions == null)
                existingPermissions = new List<Access>();
            
            // Both ACLs are sorted by Principal before they are serialized, so entry order does
            // not matter. For example, entries for B then A serialize the same as A then B. Any
            // other field that differs still counts as a change.
            if (acl != null)
                aclJson = JsonConvert.SerializeObject(acl.OrderBy(o => o.Principal));
            string existingAcl = JsonConvert.SerializeObject(existingPermissions.OrderBy(o => o.Principal));
                                                      
            // This compares against the HTTP status description that getProfileValueND placed in
            // status.
            if (status == "Not Found") 
            {
                profileValue.Key = profileId;
                profileValue.Parent = parent;
                profileValue.Description = description;
                profileValue.Type = matter_type;
                // An empty acl leaves Access as it came back from the lookup. Only a non-empty
                // list is wrapped, with FilteredPermissions false and the caller's
                // forcePermissions flag.
                if (acl.Count > 0)
                {
                    profileValue.Access = new AccessParent
                    {
                        Permissions = acl,
                        FilteredPermissions = false,
                        ForcePermissions = forcePermissions
                    };
                }
                // updateNeeded is set before the PUT is sent. setProfileValueND then overwrites
                // status and errMsg with the result of the write.
                updateNeeded = 1;
                setProfileValueND(ref profileValue, ref status, ref errMsg);
            }
            else
            {
                if (profileValue.Description != description
                                    || profileValue.Type != matter_type
                                    || aclJson != existingAcl)
                {
                    // An existing value with different data is treated as an error. The existing
                    // profile is logged first, so the conflicting values can be seen.
                    updateNeeded = 2;
                    Serilog.Log.Information("Existing profile: " + profileId + ": " + JsonConvert.SerializeObject(profileValue));

                    throw new Exception("Workspace number already exists");
                }
            }

            return profileValue;
        }//end function


        /// <summary>
        /// Same lookup and create path as createProfileIfNeeded, but an existing value is returned
        /// as it is, with updateNeeded 0, even when its description, type or ACL differs. Nothing
        /// is ever thrown for a mismatch.
        /// </summary>
        public ProfileValue addProfileIfNeeded(int attrNum, string parent,
                           string profileId, List<Access> acl, bool forcePermissions,
                           string description, string matter_type, string BatchTimestamp,
                           ref int updateNeeded, ref string status, ref string errMsg)
        {
            string aclJson = "";

            updateNeeded = 0;
            if (matter_type == null)
                matter_type = "";
            if (acl == null)
                acl = new List<Access>();


            ProfileValue profileValue = getProfileValueND(attrNum, parent, profileId, ref status, ref errMsg);
            if (profileValue == null)
                return null;

            List<Access> existingPermissions = profileValue.Access?.Permissions;
            if (existingPermissions == null)
                existingPermissions = new List<Access>();

            if (acl != null)
                aclJson = JsonConvert.SerializeObject(acl.OrderBy(o => o.Principal));
            string existingAcl = JsonConvert.SerializeObject(existingPermissions.OrderBy(o => o.Principal));

            if (status == "Not Found")
            {
                profileValue.Key = profileId;
                profileValue.Parent = parent;
                profileValue.Description = description;
                profileValue.Type = matter_type;
                if (acl.Count > 0)
                {
                    profileValue.Access = new AccessParent
                    {
                        Permissions = acl,
                        FilteredPermissions = false,
                        ForcePermissions = forcePermissions
                    };
                }
                updateNeeded = 1;
                setProfileValueND(ref profileValue, ref status, ref errMsg);
            }


            return profileValue;
        }//end function



        #region Netdocuments Wrapper
        /// <summary>
        /// Updates a container's custom attributes through the v2 info endpoint. Only the
        /// CustomAttributes collection is serialized, nulls omitted, and sent as the
        /// customattributes parameter of a PUT with an empty body.
        /// </summary>
        public string UpdateContainerInfoND(ref ContainerInfo containerToUpdate, string envId,
                                   ref string status, ref string errMsg)
        {
            string returnResult = "";
            string controller = "/v2/container/" + envId + "/info";

            PropertyRenameAndIgnoreSerializerContractResolver contractResolver = new PropertyRenameAndIgnoreSerializerContractResolver();
            contractResolver.RenameProperty(typeof(ContainerInfo), "CustomAttributes", "customAttributes");

            string jsonAttr = JsonConvert.SerializeObject(containerToUpdate.CustomAttributes, Formatting.None, new JsonSerializerSettings
            {
                NullValueHandling = NullValueHandling.Ignore,
                ContractResolver = contractResolver
            });

            bool useXML = false;
            res.RestRequest request = PutRequest(controller, "", useXML);
            request.AddParameter("customattributes", jsonAttr);

            try
            {
                res.IRestResponse response = ExecuteRequestND(request);

                // Only a timeout, matched by its exact message text, is retried, and only once. A
                // new request is built with the same parameter, and the second response's body and
                // status are the ones returned.
                if (response.ErrorMessage == "The operation has timed out")
                {
                    request = PutRequest(controller, "", useXML);
                    request.AddParameter("customattributes", jsonAttr);
                    response = ExecuteRequestND(request);
                }
                returnResult = response.Content;
                status = response.StatusDescription;
            }
            catch (Exception e)
            {
                errMsg = e.Message;
                Serilog.Log.Error("Exception details: " + e.Message);
                return null;
            }

            return returnResult;

        }//end function UpdateContainerInfoND()

        /// <summary>
        /// Writes a full document profile. The Document is serialized with CustomAttributes renamed
        /// to customAttributes and with the modified field of StandardAttributes left out of the
        /// body. validate=changed is part of the path string.
        /// </summary>
        public string UpdateDocProfileND(ref Document docToUpdate, string envId,
                                    ref string status, ref string errMsg)
        {
            string returnResult = "";
            string controller = "/v1/Document/" + envId + "/info?validate=changed";

            PropertyRenameAndIgnoreSerializerContractResolver contractResolver = new PropertyRenameAndIgnoreSerializerContractResolver();
            contractResolver.RenameProperty(typeof(Document), "CustomAttributes", "customAttributes");
            contractResolver.IgnoreProperty(typeof(StandardAttributes), "modified");

            string jsonDocBody = JsonConvert.SerializeObject(docToUpdate, Formatting.None, new JsonSerializerSettings
            {
                NullValueHandling = NullValueHandling.Ignore,
                ContractResolver = contractResolver
            });

            bool useXML = false;
            res.RestRequest request = PutRequest(controller, jsonDocBody, useXML);
            try
            {
                res.IRestResponse response = ExecuteRequestND(request);

                // Same single timeout retry as UpdateContainerInfoND, resending the same JSON body
                // in a new request.
                if (response.ErrorMessage == "The operation has timed out")
                {
                    request = PutRequest(controller, jsonDocBody, useXML);
                    response = ExecuteRequestND(request);
                }
                returnResult = response.Content;
                status = response.StatusDescription;
            }
            catch (Exception e)
            {
                errMsg = e.Message;
                Serilog.Log.Error("Exception details: " + e.Message);
                return null;
            }

            return returnResult;

        }//end function UpdateDocProfileND()


        /// <summary>
        /// Writes a folder profile with the same rename and modified exclusion as
        /// UpdateDocProfileND. It adds validate=changed and partialProfiling=true as request
        /// parameters.
        /// </summary>
        public string UpdateFolderProfileND(ref Folder folderToUpdate, string envId,
                                          ref string status, ref string errMsg)
        {
            string returnResult = "";
            string controller = "/v1/Folder/" + envId + "/info";

            PropertyRenameAndIgnoreSerializerContractResolver contractResolver = new PropertyRenameAndIgnoreSerializerContractResolver();
            contractResolver.RenameProperty(typeof(Folder), "CustomAttributes", "customAttributes");
            contractResolver.IgnoreProperty(typeof(StandardAttributes), "modified");

            string jsonBody = JsonConvert.SerializeObject(folderToUpdate, Formatting.None, new JsonSerializerSettings
            {
                NullValueHandling = NullValueHandling.Ignore,
                ContractResolver = contractResolver
            });

            bool useXML = false;
            res.RestRequest request = PutRequest(controller, jsonBody, useXML);
            request.AddParameter("validate", "changed");
            request.AddParameter("partialProfiling", "true");
            try
            {
                res.IRestResponse response = ExecuteRequestND(request);

                // The retry request is built from scratch, so both extra parameters have to be
                // added again.
                if (response.ErrorMessage == "The operation has timed out")
                {
                    request = PutRequest(controller, jsonBody, useXML);
                    request.AddParameter("validate", "changed");
                    request.AddParameter("partialProfiling", "true");
                    response = ExecuteRequestND(request);
                }
                returnResult = response.Content;
                status = response.StatusDescription;
            }
            catch (Exception e)
            {
                errMsg = e.Message;
                Serilog.Log.Error("Exception details: " + e.Message);
                return null;
            }

            return returnResult;

        }//end function UpdateFolderProfileND()

        /// <summary>
        /// Asks the service to refresh a workspace by POSTing action=refresh. ignoreIUG and
        /// indexpriority are fixed in the query string. deleteFlag is sent only when the caller
        /// passes a non-empty value.
        /// </summary>
        public string RefreshWorkspaceND(string id, ref string status, ref string errMsg, string deleteFlag = "")
        {
            string returnResult = "";
            string controller = "/v1/Workspace/" + id + "?ignoreIUG=true&indexpriority=170";
            bool useXML = false;

            res.RestRequest request = FormRequest(res.Method.POST, controller, useXML);
            request.AddParameter("action", "refresh");

            if (deleteFlag != "")
                request.AddParameter("deleteFlag", deleteFlag);

            try
            {
                res.IRestResponse response = ExecuteRequestND(request);
                returnResult = response.Content;
                status = response.StatusDescription;
            }
            catch (Exception e)
            {
                errMsg = e.Message;
                Serilog.Log.Error("Exception details: " + e.Message);
                return null;
            }

            return returnResult;
        }


        /// <summary>
        /// Same request as RefreshWorkspaceND but with action=reset and no deleteFlag.
        /// </summary>
        public string ResetWorkspaceND(string id, ref string status, ref string errMsg)
        {
            string returnResult = "";
            string controller = "/v1/Workspace/" + id + "?ignoreIUG=true&indexpriority=170";
            bool useXML = false;

            res.RestRequest request = FormRequest(res.Method.POST, controller, useXML);
            request.AddParameter("action", "reset");

            try
            {
                res.IRestResponse response = ExecuteRequestND(request);
                returnResult = response.Content;
                status = response.StatusDescription;
            }
            catch (Exception e)
            {
                errMsg = e.Message;
                Serilog.Log.Error("Exception details: " + e.Message);
                return null;
            }

            return returnResult;
        }



        /// <summary>
        /// Last-resort handler for exceptions nothing else caught: logs the full exception text,
        /// waits for Enter when a user is present, then ends the process with exit code 1. Being
        /// static lets Execute detach and reattach the same delegate.
        /// </summary>
        private static void UnhandledExceptionTrapper(object sender, UnhandledExceptionEventArgs e)
        {
            Serilog.Log.Error(e.ExceptionObject.ToString());
            if (Environment.UserInteractive)
            {
                Console.WriteLine("Press Enter to continue");
                Console.ReadLine();
            }
            System.Environment.Exit(1);
        }

        /// <summary>
        /// Creates a folder named name inside parent and deserializes the response body into a
        /// Folder whatever the status. Callers check status. Exceptions go to the console, not to
        /// Serilog.
        /// </summary>
        public Folder createFolderND(string name, string parent,
                              ref string status, ref string errMsg)
        {
            string returnResult = "";
            string controller = "/v1/Folder/";
            bool useXML = false;

            res.RestRequest request = FormRequest(res.Method.POST, controller, useXML);
            request.AddParameter("name", name);
            request.AddParameter("parent", parent);


            try
            {
                res.IRestResponse response = ExecuteRequestND(request);
                returnResult = response.Content;
                status = response.StatusDescription;
            }
            catch (Exception e)
            {
                errMsg = e.Message;
                Console.WriteLine("Exception details: " + e.Message);
                return null;
            }

            Folder resultFolder = JsonConvert.DeserializeObject<Folder>(returnResult);
            return resultFolder;
        }

        /// <summary>
        /// Fetches a document's profile by id and deserializes it into a Document. It returns null
        /// after an exception.
        /// </summary>
        public Document getDocumentInfoND (string id, ref string status, ref string errMsg)
        {
            string returnResult = "";
            string controller = "";

            controller = "v1/Document/" + id + "/info";

            bool useXML = false;
            res.RestRequest request = FormRequest(res.Method.GET, controller, useXML);
            try
            {
                res.IRestResponse response = ExecuteRequestND(request);
                returnResult = response.Content;
                status = response.StatusDescription;
            }
            catch (Exception e)
            {
                errMsg = e.Message;
                Console.WriteLine("Exception details: " + e.Message);
                return null;
            }

            Document resultDoc = JsonConvert.DeserializeObject<Document>(returnResult);
            return resultDoc;
        }

        /// <summary>
        /// Replaces a folder's ACL with the given list, serialized with nulls omitted, in a PUT. It
        /// returns the raw response body.
        /// </summary>
        public string setFolderACLND(string id, List<Access> acl, ref string status, ref string errMsg)
        {
            string returnResult = "";
            string controller = "";

            controller = "v1/Folder/" + id + "/acl";

            string jsonAttr = JsonConvert.SerializeObject(acl, Formatting.None, new JsonSerializerSettings
            {
                NullValueHandling = NullValueHandling.Ignore
            });

            bool useXML = false;
            res.RestRequest request = PutRequest(controller, jsonAttr, useXML);

            try
            {
                res.IRestResponse response = ExecuteRequestND(request);
                returnResult = response.Content;
                status = response.StatusDescription;
            }
            catch (Exception e)
            {
                errMsg = e.Message;
                Console.WriteLine("Exception details: " + e.Message);
                return null;
            }

            return returnResult;
        }

        /// <summary>
        /// Returns the folder's ACL as the unparsed response text. Parsing is left to the caller.
        /// </summary>
        public string getFolderACLND(string id, ref string status, ref string errMsg)
        {
            string returnResult = "";
            string controller = "";

            controller = "v1/Folder/" + id + "/acl";

            bool useXML = false;
            res.RestRequest request = FormRequest(res.Method.GET, controller, useXML);

            try
            {
                res.IRestResponse response = ExecuteRequestND(request);
                returnResult = response.Content;
                status = response.StatusDescription;
            }
            catch (Exception e)
            {
                errMsg = e.Message;
                Console.WriteLine("Exception details: " + e.Message);
                return null;
            }

            return returnResult;
        }

        /// <summary>
        /// Fetches a folder's info and deserializes it into a Folder. The object is built from
        /// whatever body came back, even on an error status.
        /// </summary>
        public Folder getFolderInfoND(string id, ref string status, ref string errMsg)
        {
            string returnResult = "";
            string controller = "";

            controller = "v1/Folder/" + id + "/info";

            bool useXML = false;
            res.RestRequest request = FormRequest(res.Method.GET, controller, useXML);

            try
            {
                res.IRestResponse response = ExecuteRequestND(request);
                returnResult = response.Content;
                status = response.StatusDescription;
            }
            catch (Exception e)
            {
                errMsg = e.Message;
                Console.WriteLine("Exception details: " + e.Message);
                return null;
            }

            Folder folder = JsonConvert.DeserializeObject<Folder>(returnResult);
            return folder;
        }


        /// <summary>
        /// Same pattern as getFolderInfoND, but it uses the v2 container endpoint and returns
        /// ContainerInfo.
        /// </summary>
        public ContainerInfo getContainerInfoND(string id, ref string status, ref string errMsg)
        {
            string returnResult = "";
            string controller = "";

            controller = "v2/container/" + id + "/info";

            bool useXML = false;
            res.RestRequest request = FormRequest(res.Method.GET, controller, useXML);

            try
            {
                res.IRestResponse response = ExecuteRequestND(request);
                returnResult = response.Content;
                status = response.StatusDescription;
            }
            catch (Exception e)
            {
                errMsg = e.Message;
                Console.WriteLine("Exception details: " + e.Message);
                return null;
            }

            ContainerInfo info = JsonConvert.DeserializeObject<ContainerInfo>(returnResult);
            return info;
        }

        /// <summary>
        /// Writes a workspace profile. The id comes from StandardAttributes.EnvId when that object
        /// is present, and from doc.ID otherwise. CustomAttributes is renamed to customAttributes
        /// and null fields are omitted.
        /// </summary>
        public string updateWorkspaceProfile(ref Workspace doc, ref string status, ref string errMsg)
        {
            string returnResult = "";
            string controller = "";

            if (doc.StandardAttributes != null)
                controller = "/v1/Workspace/" + doc.StandardAttributes.EnvId + "/info?validate=changed";
            else //added 7/27/2021 because workspaces created from email don't have standard attributes
                controller = "/v1/Workspace/" + doc.ID + "/info?validate=changed";

            PropertyRenameAndIgnoreSerializerContractResolver contractResolver = new PropertyRenameAndIgnoreSerializerContractResolver();
            contractResolver.RenameProperty(typeof(Workspace), "CustomAttributes", "customAttributes");

            string jsonBody = JsonConvert.SerializeObject(doc, Formatting.None, new JsonSerializerSettings
            {
                NullValueHandling = NullValueHandling.Ignore,
                ContractResolver = contractResolver
            });

            bool useXML = false;
            res.RestRequest request = PutRequest(controller, jsonBody, useXML);
            request.AddParameter("validate", "changed");

            try
            {
                res.IRestResponse response = ExecuteRequestND(request);
                returnResult = response.Content;
                status = response.StatusDescription;
            }
            catch (Exception e)
            {
                errMsg = e.Message;
                Console.WriteLine("Exception details: " + e.Message);
                return null;
            }

            return returnResult;
        }

        /// <summary>
        /// Same request as updateWorkspaceProfile, but the workspace is passed by value.
        /// </summary>
        public string updateWorkspaceProfile2(Workspace doc, ref string status, ref string errMsg)
        {
            string returnResult = "";
            string controller = "";

            if (doc.StandardAttributes != null)
                controller = "/v1/Workspace/" + doc.StandardAttributes.EnvId + "/info?validate=changed";
            else //added 7/27/2021 because workspaces created from email don't have standard attributes
                controller = "/v1/Workspace/" + doc.ID + "/info?validate=changed";

            PropertyRenameAndIgnoreSerializerContractResolver contractResolver = new PropertyRenameAndIgnoreSerializerContractResolver();
            contractResolver.RenameProperty(typeof(Workspace), "CustomAttributes", "customAttributes");

            string jsonBody = JsonConvert.SerializeObject(doc, Formatting.None, new JsonSerializerSettings
            {
                NullValueHandling = NullValueHandling.Ignore,
                ContractResolver = contractResolver
            });

            bool useXML = false;
            res.RestRequest request = PutRequest(controller, jsonBody, useXML);
            request.AddParameter("validate", "changed");

            try
            {
                res.IRestResponse response = ExecuteRequestND(request);
                returnResult = response.Content;
                status = response.StatusDescription;
            }
            catch (Exception e)
            {
                errMsg = e.Message;
                Console.WriteLine("Exception details: " + e.Message);
                return null;
            }

            return returnResult;
        }

        /// <summary>
        /// Folder counterpart of updateWorkspaceProfile, using the same EnvId or ID choice for the
        /// URL.
        /// </summary>
        public string updateFolderProfile(ref Folder doc, ref string status, ref string errMsg)
        {
            string returnResult = "";
            string controller = "";

            if (doc.StandardAttributes != null)
                controller = "/v1/Folder/" + doc.StandardAttributes.EnvId + "/info?validate=changed";
            else //added 7/27/2021 because workspaces created from email don't have standard attributes
                controller = "/v1/Folder/" + doc.ID + "/info?validate=changed";

            PropertyRenameAndIgnoreSerializerContractResolver contractResolver = new PropertyRenameAndIgnoreSerializerContractResolver();
            contractResolver.RenameProperty(typeof(Folder), "CustomAttributes", "customAttributes");

            string jsonBody = JsonConvert.SerializeObject(doc, Formatting.None, new JsonSerializerSettings
            {
                NullValueHandling = NullValueHandling.Ignore,
                ContractResolver = contractResolver
            });

            bool useXML = false;
            res.RestRequest request = PutRequest(controller, jsonBody, useXML);
            request.AddParameter("validate", "changed");

            try
            {
                res.IRestResponse response = ExecuteRequestND(request);
                returnResult = response.Content;
                status = response.StatusDescription;
            }
            catch (Exception e)
            {
                errMsg = e.Message;
                Console.WriteLine("Exception details: " + e.Message);
                return null;
            }

            return returnResult;
        }

        /// <summary>
        /// Sets custom attributes on a saved search's profile through a v2 POST. It returns the raw
        /// response body.
        /// </summary>
        public string UpdateSearchProfile(string searchId, List<CustomAttribute> customAttributes,
                                  ref string status, ref string errMsg)
        {
            string returnString = "";
            string controller = "";
            controller = "/v2/profile/" + searchId + "/search";
            bool useXML = false;

            string jsonAttr = JsonConvert.SerializeObject(customAttributes, Formatting.None, new JsonSerializerSettings
            {
                NullValueHandling = NullValueHandling.Ignore
            });
            // The serialized list is wrapped by hand in an object. For example, a one-item list
            // becomes {"customAttributes":[{...}]}.
            string jsonBody = "{\"customAttributes\":" + jsonAttr + "}";

            res.RestRequest request = PostRequest(controller, jsonBody, useXML);
            request.AddParameter("validate", "changed");

            try
            {
                res.IRestResponse response = ExecuteRequestND(request);
                returnString = response.Content;
                status = response.StatusDescription;
            }
            catch (Exception e)
            {
                errMsg = e.Message;
                Console.WriteLine("Exception details: " + e.Message);
                return null;
            }

            return returnString;
        }

        /// <summary>
        /// GETs the document resource itself by envId and returns the response body as a string. No
        /// JSON parsing is done.
        /// </summary>
        public string GetTextContent(string envId, ref string status, ref string errMsg)
        {
            string returnResult = "";
            string controller = "v1/Document/" + envId;
            bool useXML = false;

            res.RestRequest request = FormRequest(res.Method.GET, controller, useXML);

            try
            {
                res.IRestResponse response = ExecuteRequestND(request);
                returnResult = response.Content;
                status = response.StatusDescription;
            }
            catch (Exception e)
            {
                errMsg = e.Message;
                Console.WriteLine("Exception details: " + e.Message);
                return null;
            }

            return returnResult;

        }//end function GetTextContent

        /// <summary>
        /// Same upload as WriteUrlND but with a .log extension and no custom attributes. For
        /// example, name "run" uploads "run.log".
        /// </summary>
        public string WriteLogND(string destination, string name,
                                 byte[] bytes, string partialProfiling,
                                 ref string status, ref string errMsg)
        {
            string returnResult = "";

            string controller = "v1/Document/upload";
            bool useXML = false;
            res.RestRequest request = FormRequest(res.Method.POST, controller, useXML);
            request.AddParameter("partialProfiling", partialProfiling);
            if (destination != null)
                request.AddParameter("destination",destination);
            request.AddFileBytes("file", bytes, name + ".log", "text/plain");

            try
            {
                res.IRestResponse response = ExecuteRequestND(request);
                returnResult = response.Content;
                status = response.StatusDescription;
            }
            catch (Exception e)
            {
                errMsg = e.Message;
                Console.WriteLine("Exception details: " + e.Message);
                return null;
            }

            return returnResult;
        }


        /// <summary>
        /// Uploads a lookup table from a local file as multipart field tableData to the current
        /// repository's attributes endpoint. attrNum and updateMode are passed through as given.
        /// </summary>
        public string UploadProfileTableND(string filePath, string attrNum, string updateMode, ref string status, ref string errMsg)
        {
            string returnResult = "";

            string controller = "v1/attributes/" + REPOSITORY_ND;
            bool useXML = false;
            
            res.RestRequest request = FormRequest(res.Method.POST, controller, useXML);
            request.AddParameter("attrNum", attrNum);
            request.AddParameter("updateMode", updateMode);
            request.AddParameter("emailAddress", "profile.admin@example.com");
            request.AddFile("tableData", filePath, "text/plain; charset=utf-8");

            try
            {
                res.IRestResponse response = ExecuteRequestND(request);
                returnResult = response.Content;
                status = response.StatusDescription;
            }
            catch (Exception e)
            {
                errMsg = e.Message;
                Console.WriteLine("Exception details: " + e.Message);
                return null;
            }

            return returnResult;
        }


        /// <summary>
        /// Looks up one lookup-table value and sets AttrNum on the result from the argument.
        /// setProfileValueND and updateProfileValueND build their URLs from that field. It returns
        /// null only after an exception.
        /// </summary>
        public ProfileValue getProfileValueND(int attrNum, string parent, string keyVal,
                                  ref string status, ref string errMsg)
        {
            string returnString = "";
            string controller = "";

            string precontroller = "";
            // A slash inside parent would split the path, so each one becomes %252F, a
            // double-encoded slash. For example, parent "A/B", attrNum 2 and key "100" give
            // /v1/attributes/{repo}/2/A%252FB/100. Without a parent, the segment is left out.
            if (parent != null && parent != "")
                precontroller = "/" + parent.Replace("/", "%252F");

            controller = "/v1/attributes/" + REPOSITORY_ND + "/" + attrNum.ToString() + precontroller + "/" + keyVal;
            bool useXML = false;
            res.RestRequest request = FormRequest(res.Method.GET, controller, useXML);

            try
            {
                res.IRestResponse response = ExecuteRequestND(request);
                returnString = response.Content;
                status = response.StatusDescription;
            }
            catch (Exception e)
            {
                errMsg = e.Message;
                Console.WriteLine("Exception details: " + e.Message);
                return null;
            }

            ProfileValue resultValue = JsonConvert.DeserializeObject<ProfileValue>(returnString);
            resultValue.AttrNum = attrNum;

            return resultValue;
        }


        /// <summary>
        /// PUTs the whole ProfileValue to the URL built from its own AttrNum, Parent and Key, so
        /// those must be filled in first. The default serializer settings keep null properties in
        /// the body.
        /// </summary>
        public string setProfileValueND(ref ProfileValue ProfileValue, ref string status, ref string errMsg)
        {
            string returnString = "";
            string controller = "";

            string precontroller = "";
            if (ProfileValue.Parent != null && ProfileValue.Parent != "")
                precontroller = "/" + ProfileValue.Parent.Replace("/", "%252F");

            controller = "/v1/attributes/" + REPOSITORY_ND + "/" + ProfileValue.AttrNum.ToString() + precontroller + "/" + ProfileValue.Key;

            string jsonBody = JsonConvert.SerializeObject(ProfileValue);


            bool useXML = false;
            res.RestRequest request = PutRequest(controller, jsonBody, useXML);


            try
            {
                res.IRestResponse response = ExecuteRequestND(request);
                returnString = response.Content;
                status = response.StatusDescription;
            }
            catch (Exception e)
            {
                errMsg = e.Message;
                Console.WriteLine("Exception details: " + e.Message);
                return null;
            }

            return returnString;
        }//end setProfileValue

        /// <summary>
        /// Like setProfileValueND, but null properties are dropped, and the access property is left
        /// out when there are no permissions. A value with no permissions therefore sends no ACL
        /// data at all.
        /// </summary>
        public string updateProfileValueND(ProfileValue ProfileValue, ref string status, ref string errMsg)
        {
            string returnString = "";
            string controller = "";

            string precontroller = "";
            if (ProfileValue.Parent != null && ProfileValue.Parent != "")
                precontroller = "/" + ProfileValue.Parent.Replace("/", "%252F");

            controller = "/v1/attributes/" + REPOSITORY_ND + "/" + ProfileValue.AttrNum.ToString() + precontroller + "/" + ProfileValue.Key;


            PropertyRenameAndIgnoreSerializerContractResolver contractResolver =
                                new PropertyRenameAndIgnoreSerializerContractResolver();
            
            if (ProfileValue.Access == null ||
                ProfileValue.Access.Permissions.Count() == 0)
            {
                contractResolver.IgnoreProperty(typeof(ProfileValue), "access");
            }



            string jsonBody = JsonConvert.SerializeObject(ProfileValue, Formatting.None,
                new JsonSerializerSettings
                {
                    NullValueHandling = NullValueHandling.Ignore,
                    ContractResolver = contractResolver

                });

            bool useXML = false;
            res.RestRequest request = PutRequest(controller, jsonBody, useXML);


            try
            {
                res.IRestResponse response = ExecuteRequestND(request);
                returnString = response.Content;
                status = response.StatusDescription;
            }
            catch (Exception e)
            {
                errMsg = e.Message;
                Console.WriteLine("Exception details: " + e.Message);
                return null;
            }

            return returnString;
        }//end updateProfileValue



        /// <summary>
        /// Runs a full-text search in the current cabinet and returns the raw result body.
        /// </summary>
        public string SearchDocsND(string needle, ref string status, ref string errMsg)
        {
            string returnResult = "";
            // The search text is URL-encoded, so spaces and symbols in the search text stay inside
            // the q parameter. Uri, not HttpUtility: under Mono, HttpUtility swaps in the web
            // configuration, and a service's AppDomain then loses its appSettings.
            string controller = "v1/Search/" + CABINET_ND + "?q=" + Uri.EscapeDataString(needle);
            bool useXML = false;
            res.RestRequest request = FormRequest(res.Method.GET, controller, useXML);


            try
            {
                res.IRestResponse response = ExecuteRequestND(request);
                returnResult = response.Content;
                status = response.StatusDescription;
            }
            catch (Exception e)
            {
                errMsg = e.Message;
                Console.WriteLine("Exception details: " + e.Message);
                return null;
            }

            return returnResult;
        }//end searchDocs ND



        /// <summary>
        /// Lists the users of the current repository and returns the raw JSON.
        /// </summary>
        public string GetUsersND(ref string status, ref string errMsg)
        {
            string returnResult = "";
            string controller = "v1/Repository/" + REPOSITORY_ND + "/users";
            bool useXML = false;
            res.RestRequest request = FormRequest(res.Method.GET, controller, useXML);


            try
            {
                res.IRestResponse response = ExecuteRequestND(request);
                returnResult = response.Content;
                status = response.StatusDescription;
            }
            catch (Exception e)
            {
                errMsg = e.Message;
                Console.WriteLine("Exception details: " + e.Message);
                return null;
            }

            return returnResult;
        }//end Get Users ND


        /// <summary>
        /// Applies action to item docId in folder folderId. inheritProfile and inheritACL are sent
        /// as false, so the item does not take on the folder's profile or ACL.
        /// </summary>
        public string FolderFileND(string folderId, string docId, string action, 
                                   ref string status, ref string errMsg)
        {
            string returnResult = "";
            string controller = "v1/Folder/" + folderId;
            bool useXML = false;
            res.RestRequest request = FormRequest(res.Method.POST, controller, useXML);


            request.AddParameter("action", action);
            request.AddParameter("item", docId);

            request.AddParameter("inheritProfile", "false");
            request.AddParameter("inheritACL", "false");

            try
            {
                res.IRestResponse response = ExecuteRequestND(request);
                returnResult = response.Content;
                status = response.StatusDescription;
            }
            catch (Exception e)
            {
                errMsg = e.Message;
                Console.WriteLine("Exception details: " + e.Message);
                return null;
            }

            return returnResult;
        }//end folder file ND



        /// <summary>
        /// Fetches one page of groups. The first page uses the repository URL with returninfo=all
        /// and adds the filter that leaves out unlisted groups. For later pages, next replaces the
        /// whole path and the filter is not added.
        /// </summary>
        public GroupList GetGroupsND(ref string status, ref string errMsg, int top = 10, string next = "")
        {
            string returnResult = "";
            string controller = "v1/Repository/" + REPOSITORY_ND + "/groups?returninfo=all";

            if (next != "")
                controller = next;

            bool useXML = false;
            res.RestRequest request = FormRequest(res.Method.GET, controller, useXML);

            if (next == "")
                request.AddParameter("$filter", "includeunlisted eq false");


            try
            {
                res.IRestResponse response = ExecuteRequestND(request);
                returnResult = response.Content;
                status = response.StatusDescription;
            }
            catch (Exception e)
            {
                errMsg = e.Message;
                Console.WriteLine("Exception details: " + e.Message);
                return null;
            }

            GroupList groupList = JsonConvert.DeserializeObject<GroupList>(returnResult);
            return groupList;
        }//end Get Groups ND


        #endregion




        /// <summary>
        /// Returns the first line of LastRunTime.txt. LogPath is joined without a separator, so it
        /// must end with one. A missing file throws FileNotFoundException, and an empty file makes
        /// First() throw InvalidOperationException.
        /// </summary>
        public string GetLastRunTime()
        {
            return File.ReadLines(Global.LogPath + "LastRunTime.txt").First();
        }

        /// <summary>
        /// Overwrites the whole file, so GetLastRunTime reads back the most recent value.
        /// </summary>
        public void SaveLastRunTime(string lastRun)
        {
            File.WriteAllText(Global.LogPath + "LastRunTime.txt", lastRun);
        }

        /// <summary>
        /// Lists the cabinets of the signed-in user. Unlike the other wrappers, an exception here
        /// is neither logged nor printed. Only errMsg records it.
        /// </summary>
        private List<Cabinet> GetCabinetList(ref string status, ref string errMsg)
        {
            string returnResult = "";
            string controller = "/v1/User/cabinets";

            bool useXML = false;
            res.RestRequest request = FormRequest(res.Method.GET, controller, useXML);

            try
            {
                res.IRestResponse response = ExecuteRequestND(request);
                returnResult = response.Content;
                status = response.StatusDescription;
            }
            catch (Exception e)
            {
                errMsg = e.Message;
                return null;
            }

            List<Cabinet> resultList = JsonConvert.DeserializeObject<List<Cabinet>>(returnResult);
            return resultList;
        }

        /// <summary>
        /// data is the resource path relative to the client's base URL. The Accept header asks for
        /// XML or JSON according to useXML.
        /// </summary>
        protected res.RestRequest FormRequest(res.Method method, string data, bool useXML)
        {
            res.RestRequest request = new res.RestRequest(data, method);
            if (useXML)
                request.AddHeader("Accept", "application/xml");
            else
                request.AddHeader("Accept", "application/json");

            return request;
        }

        /// <summary>
        /// Builds a PUT and sets the body with AddBody. The JSON request format is set only when
        /// useXML is false. Otherwise RestSharp's default format stays in effect.
        /// </summary>
        private res.RestRequest PutRequest(string url, dynamic data, bool useXML)
        {
            res.RestRequest request = new res.RestRequest(url, res.Method.PUT);
            if (useXML == false)
                request.RequestFormat = res.DataFormat.Json;

            request.AddBody(data);

            return request;
        }

        /// <summary>
        /// POST counterpart of PutRequest, with the same body handling.
        /// </summary>
        private res.RestRequest PostRequest(string url, dynamic data, bool useXML)
        {
            res.RestRequest request = new res.RestRequest(url, res.Method.POST);
            if (!useXML)
                request.RequestFormat = res.DataFormat.Json;

            request.AddBody(data);

            return request;
        }


        protected res.IRestResponse ExecuteRequestND(res.RestRequest request)
        {
            // TLS 1.2 is set process-wide before every call, not once at startup.
            System.Net.ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls12;

            // With no access token, the request is sent with Basic client credentials. For
            // example, client id "abc" and secret "xyz" give Basic followed by the Base64 of
            // "abc:xyz". Once a token is stored, every request carries Bearer with that token.
            if (access_token_nd == "")
            {
                request.AddHeader("Authorization", "Basic " + Utilities.Encryption.Base64Encode(Global.GetClientID + ":" + Global.GetClientSecret));
            }
            else
            {
                request.AddHeader("Authorization", "Bearer " + access_token_nd);
            }

            // Uses the shared client, which Execute must have created, and returns the response
            // without checking its status.
            return restClientND.Execute(request);
        }







    }
}
