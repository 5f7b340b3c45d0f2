/*
 * Moves data between the app's local database, reached through App.Database.getDatabase(), and a
 * sync web service whose endpoints all share one host. Each download method sends a GET to one
 * endpoint, reads the whole body as JSON and upserts every row with InsertOrReplaceAsync; most
 * return the number of rows they stored, and getJobCards empties its table first. Uploads work
 * through an isDirty flag on local rows: GetSendItems gathers the dirty rows, Sync2 posts them
 * with the last stored SyncVersion and writes the server's reply back with the flags cleared, and
 * PostPhotos does the same for photos in batches of three. SyncAll runs the photo upload, then
 * Sync2, then the reference downloads, in that order. Every request uses HttpWebRequest with a
 * blocking GetResponse inside an async method, and each method closes its reader, stream and
 * response in a finally block. Error handling differs from method to method: some rethrow, some
 * return false or 0, and some discard the exception.
 */
using Ellatia.MoldingModule.App.Models;
using Microsoft.AspNetCore.SignalR.Client;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Threading.Tasks;
using System.Web;
using Xamarin.Essentials;

namespace Ellatia.MoldingModule.App.Services
{
    /// <summary>
    /// Has no instance fields. Every method works only through the static URLs below and the shared
    /// App.Database, so any instance behaves the same as App.DC, which SyncAll calls.
    /// </summary>
    public class DataConnection
    {
        /// <summary>
        /// Read once, when the class is first used: the MOLDING_SYNC_HOST environment variable if
        /// it is set, otherwise the built-in default. Static initializers run in textual order, so
        /// host is assigned before the URL fields below are built from it.
        /// </summary>
        public static string host = Environment.GetEnvironmentVariable("MOLDING_SYNC_HOST") ?? "https://sync.example";

        /// <summary>
        /// Each URL is fixed at type initialization by plain string concatenation. Assigning host
        /// afterwards does not change any of them. A host that ends in "/" gives a doubled slash
        /// before "sync".
        /// </summary>
        public static string JobCardsUrl = host + "/sync/getjobcards";
        public static string JobCardLineItemsUrl = host + "/sync/getjobcardlineitems";
        /// <summary>
        /// The paths are sent exactly as written, with the casing each one has here.
        /// </summary>
        public static string JobCardLineItemMaterialsUrl = host + "/sync/GetJobCardLineItemMaterials";
        public static string JobCardLaborsUrl = host + "/sync/getjobcardlabors";
        public static string ProductionLaborsUrl = host + "/sync/getproductionlabors";
        public static string PipeUrl = host + "/sync/GetManifestJoints";
        /// <summary>
        /// The incremental pull endpoint. GetSync adds the last known version to it as a ver query
        /// parameter.
        /// </summary>
        public static string SyncUrl = host + "/sync/GetSync";
        /// <summary>
        /// Login, SaveShifts, SaveAndSync and SavePhotos are the endpoints these methods POST a
        /// JSON body to. The others are read with GET.
        /// </summary>
        public static string LoginUrl = host + "/sync/Login";
        public static string StatusOfPipeUrl = host + "/sync/GetStatusOfPipes";
        public static string StatusOfRepairUrl = host + "/sync/GetStatusOfRepairs";
        public static string ShiftUrl = host + "/sync/GetShifts";
        public static string SaveShiftsUrl = host + "/sync/SaveShifts";
        /// <summary>
        /// Sync2 posts the dirty local rows here and gets back a SyncItems reply in the same
        /// request.
        /// </summary>
        public static string SaveAndSyncUrl = host + "/sync/GetSyncAfterPost";
        public static string InboundTallyUrl = host + "/sync/GetInboundLineItems";
        public static string UploadPhotosUrl = host + "/sync/SavePhotos";
        public static string SystemVariablesUrl = host + "/sync/GetSystemVariables";
        public static string GetProdcutionCardUrl = host + "/sync/GetProdCard";
        public static string GetRPTCardUrl = host + "/sync/GetRPTCard";
        /// <summary>
        /// EndShift, EndQC and DeleteMold add "/" and an id to their URL when they are called,
        /// rather than a query string.
        /// </summary>
        public static string EndShiftUrl = host + "/sync/EndShift";
        public static string EndQCUrl = host + "/sync/EndQC";
        public static string DeleteMoldUrl = host + "/sync/DeleteMold";

        /// <summary>
        /// Replaces the whole local Jobcard table with the server's list and returns the number of
        /// cards written. Returns 0 only when DoIHaveInternet answers false. Download errors reach
        /// the caller.
        /// </summary>
        public async Task<int> getJobCards()
        {
            int count = 0;
            if (DoIHaveInternet())
            {
                string result = "";
                DateTime now = DateTime.Now;
                var remotedb = new Uri(JobCardsUrl);

                //build our http request to the api
                HttpWebRequest req = null;
                HttpWebResponse wres = null;
                Stream rStream = null;
                StreamReader rReader = null;
                try
                {
                    // WebRequest.Create chooses the handler from the URL scheme. The cast to
                    // HttpWebRequest holds for http and https addresses.
                    req = (HttpWebRequest)WebRequest.Create(remotedb);
                    req.Method = "GET";

                    //send request to the api
                    wres = (HttpWebResponse)req.GetResponse();
                    // GetResponse blocks until the reply arrives. It throws WebException for error
                    // status codes as well as for network failures, so an error reply never
                    // reaches the JSON parsing below.
                    rStream = wres.GetResponseStream();
                    rReader = new StreamReader(rStream);

                    //retrieve the result from the api
                    result = rReader.ReadToEnd();
                }
                catch (Exception e)
                {
                    // Rethrows the original exception with its stack trace. The finally block runs
                    // first and closes whatever was opened before the failure.
                    throw;
                }
                finally
                {
                    //close the streams
                    if (rReader != null)
                    {
                        // Resources are closed innermost first: the reader, then the response
                        // stream, then the response. Each is closed only if it was created before
                        // any failure.
                        rReader.Close();
                    }
                    if (rStream != null)
                    {
                        rStream.Close();
                    }
                    if (wres != null)
                    {
                        wres.Close();
                    }
                }

                // Runs only after a successful download, because a failed request has already
                // thrown. If the JSON parse or an insert fails after this delete, the table is
                // left empty or only partly refilled.
                await App.Database.getDatabase().DeleteAllAsync<Jobcard>();

                //deserialize what was retrieved from the api
                List<Jobcard> cards = JsonConvert.DeserializeObject<List<Jobcard>>(result);

                // Cards are upserted one at a time and counted as they go, so 12 cards from the
                // server return 12. Two cards with the same key leave one row but are both
                // counted. A JSON body of null leaves cards null, and this loop then throws.
                foreach (var card in cards)
                {
                    count++;
                    await App.Database.getDatabase().InsertOrReplaceAsync(card);
                }
            }

            return count;
        }

        /// <summary>
        /// Same download pattern as getJobCards, but the table is not cleared first. Rows the
        /// server no longer sends stay in the local JobcardLineItem table. Returns the number of
        /// items upserted.
        /// </summary>
        public async Task<int> getJobCardLineItems()
        {
            int count = 0;
            if (DoIHaveInternet())
            {
                string result = "";
                DateTime now = DateTime.Now;
                var remotedb = new Uri(JobCardLineItemsUrl);

                //build our http request to the api
                HttpWebRequest req = null;
                HttpWebResponse wres = null;
                Stream rStream = null;
                StreamReader rReader = null;
                // The request is fully read before any database work starts, so a network failure
                // leaves the local table untouched.
                try
                {
                    req = (HttpWebRequest)WebRequest.Create(remotedb);
                    req.Method = "GET";

                    //send request to the api
                    wres = (HttpWebResponse)req.GetResponse();
                    rStream = wres.GetResponseStream();
                    rReader = new StreamReader(rStream);

                    //retrieve the result from the api
                    result = rReader.ReadToEnd();
                }
                catch (Exception e)
                {
                    throw;
                }
                finally
                {
                    //close the streams
                    if (rReader != null)
                    {
                        rReader.Close();
                    }
                    if (rStream != null)
                    {
                        rStream.Close();
                    }
                    if (wres != null)
                    {
                        wres.Close();
                    }
                }

                //deserialize what was retrieved from the api
                List<JobcardLineItem> items = JsonConvert.DeserializeObject<List<JobcardLineItem>>(result);

                // An item whose key already exists locally is overwritten with the server copy.
                // The count includes both new and replaced rows.
                foreach (var item in items)
                {
                    count++;
                    await App.Database.getDatabase().InsertOrReplaceAsync(item);
                }
            }

            return count;
        }

        /// <summary>
        /// Downloads the material rows for job card line items and upserts them into the local
        /// JobCardLineItemMaterial table. Returns how many were processed. Request and parse
        /// failures reach the caller.
        /// </summary>
        public async Task<int> getJobCardLineItemMaterials()
        {
            int count = 0;
            if (DoIHaveInternet())
            {
                string result = "";
                DateTime now = DateTime.Now;
                var remotedb = new Uri(JobCardLineItemMaterialsUrl);

                //build our http request to the api
                HttpWebRequest req = null;
                HttpWebResponse wres = null;
                Stream rStream = null;
                StreamReader rReader = null;
                try
                {
                    req = (HttpWebRequest)WebRequest.Create(remotedb);
                    req.Method = "GET";

                    //send request to the api
                    wres = (HttpWebResponse)req.GetResponse();
                    rStream = wres.GetResponseStream();
                    rReader = new StreamReader(rStream);

                    //retrieve the result from the api
                    result = rReader.ReadToEnd();
                }
                catch (Exception e)
                {
                    // As in the other download methods, the exception leaves the method before any
                    // row is written.
                    throw;
                }
                finally
                {
                    //close the streams
                    if (rReader != null)
                    {
                        rReader.Close();
                    }
                    if (rStream != null)
                    {
                        rStream.Close();
                    }
                    if (wres != null)
                    {
                        wres.Close();
                    }
                }

                //deserialize what was retrieved from the api
                List<JobCardLineItemMaterial> items = JsonConvert.DeserializeObject<List<JobCardLineItemMaterial>>(result);

                // Each row is written with its own awaited call. A failure partway through leaves
                // the earlier rows stored and the later ones missing.
                foreach (var item in items)
                {
                    count++;
                    await App.Database.getDatabase().InsertOrReplaceAsync(item);
                }
            }

            return count;
        }

        /// <summary>
        /// Downloads job card labor rows into JobCardLabor by upsert and returns the count. Nothing
        /// is deleted, so the local table only grows or changes.
        /// </summary>
        public async Task<int> getJobCardLabors()
        {
            int count = 0;
            if (DoIHaveInternet())
            {
                string result = "";
                DateTime now = DateTime.Now;
                var remotedb = new Uri(JobCardLaborsUrl);

                //build our http request to the api
                HttpWebRequest req = null;
                HttpWebResponse wres = null;
                Stream rStream = null;
                StreamReader rReader = null;
                try
                {
                    req = (HttpWebRequest)WebRequest.Create(remotedb);
                    req.Method = "GET";

                    //send request to the api
                    wres = (HttpWebResponse)req.GetResponse();
                    rStream = wres.GetResponseStream();
                    rReader = new StreamReader(rStream);

                    //retrieve the result from the api
                    result = rReader.ReadToEnd();
                }
                catch (Exception e)
                {
                    throw;
                }
                finally
                {
                    //close the streams
                    if (rReader != null)
                    {
                        rReader.Close();
                    }
                    if (rStream != null)
                    {
                        rStream.Close();
                    }
                    if (wres != null)
                    {
                        wres.Close();
                    }
                }

                //deserialize what was retrieved from the api
                List<JobCardLabor> items = JsonConvert.DeserializeObject<List<JobCardLabor>>(result);

                foreach (var item in items)
                {
                    count++;
                    await App.Database.getDatabase().InsertOrReplaceAsync(item);
                }
            }

            return count;
        }

        /// <summary>
        /// Fills the local ProductionSummaryLaborUsage table from the server and returns the count.
        /// Sync2 also uploads this table through GetSendItems. Unlike GetShift and Sync2, this
        /// method does not touch isDirty.
        /// </summary>
        public async Task<int> getProductionLabors()
        {
            int count = 0;
            if (DoIHaveInternet())
            {
                string result = "";
                DateTime now = DateTime.Now;
                var remotedb = new Uri(ProductionLaborsUrl);

                //build our http request to the api
                HttpWebRequest req = null;
                HttpWebResponse wres = null;
                Stream rStream = null;
                StreamReader rReader = null;
                try
                {
                    req = (HttpWebRequest)WebRequest.Create(remotedb);
                    req.Method = "GET";

                    //send request to the api
                    wres = (HttpWebResponse)req.GetResponse();
                    rStream = wres.GetResponseStream();
                    rReader = new StreamReader(rStream);

                    //retrieve the result from the api
                    result = rReader.ReadToEnd();
                }
                catch (Exception e)
                {
                    throw;
                }
                finally
                {
                    //close the streams
                    if (rReader != null)
                    {
                        rReader.Close();
                    }
                    if (rStream != null)
                    {
                        rStream.Close();
                    }
                    if (wres != null)
                    {
                        wres.Close();
                    }
                }

                //deserialize what was retrieved from the api
                List<ProductionSummaryLaborUsage> items = JsonConvert.DeserializeObject<List<ProductionSummaryLaborUsage>>(result);

                // A downloaded row replaces a local row with the same key, including one whose
                // edits have not yet been sent.
                foreach (var item in items)
                {
                    count++;
                    await App.Database.getDatabase().InsertOrReplaceAsync(item);
                }
            }

            return count;
        }

        /// <summary>
        /// Downloads the system variable rows and upserts them into SystemVariable. Returns how
        /// many were processed, or 0 when there is no connection.
        /// </summary>
        public async Task<int> getSystemVariables()
        {
            int count = 0;
            if (DoIHaveInternet())
            {
                string result = "";
                DateTime now = DateTime.Now;
                var remotedb = new Uri(SystemVariablesUrl);

                //build our http request to the api
                HttpWebRequest req = null;
                HttpWebResponse wres = null;
                Stream rStream = null;
                StreamReader rReader = null;
                try
                {
                    req = (HttpWebRequest)WebRequest.Create(remotedb);
                    req.Method = "GET";

                    //send request to the api
                    wres = (HttpWebResponse)req.GetResponse();
                    rStream = wres.GetResponseStream();
                    rReader = new StreamReader(rStream);

                    //retrieve the result from the api
                    result = rReader.ReadToEnd();
                }
                catch (Exception e)
                {
                    throw;
                }
                finally
                {
                    //close the streams
                    if (rReader != null)
                    {
                        rReader.Close();
                    }
                    if (rStream != null)
                    {
                        rStream.Close();
                    }
                    if (wres != null)
                    {
                        wres.Close();
                    }
                }

                //deserialize what was retrieved from the api
                List<SystemVariable> items = JsonConvert.DeserializeObject<List<SystemVariable>>(result);

                foreach (var item in items)
                {
                    count++;
                    await App.Database.getDatabase().InsertOrReplaceAsync(item);
                }
            }

            return count;
        }

        /// <summary>
        /// Fetches manifest joints into the local Pipe table by upsert. Unlike the counting
        /// download methods, it has no DoIHaveInternet check and returns no count. Errors reach the
        /// caller.
        /// </summary>
        public async Task GetPipe()
        {
            string result = "";
            DateTime now = DateTime.Now;
            var remotedb = new Uri(PipeUrl);

            //build our http request to the api
            HttpWebRequest req = null;
            HttpWebResponse wres = null;
            Stream rStream = null;
            StreamReader rReader = null;
            try
            {
                req = (HttpWebRequest)WebRequest.Create(remotedb);
                req.Method = "GET";

                //send request to the api
                wres = (HttpWebResponse)req.GetResponse();
                rStream = wres.GetResponseStream();
                rReader = new StreamReader(rStream);

                //retrieve the result from the api
                result = rReader.ReadToEnd();
            }
            catch (Exception e)
            {
                throw;
            }
            finally
            {
                //close the streams
                if (rReader != null)
                {
                    rReader.Close();
                }
                if (rStream != null)
                {
                    rStream.Close();
                }
                if (wres != null)
                {
                    wres.Close();
                }
            }

            //deserialize what was retrieved from the api
            List<Pipe> PipeList = JsonConvert.DeserializeObject<List<Pipe>>(result);

            // Each pipe replaces any local row with the same key. Nothing is counted or deleted.
            foreach (var pipe in PipeList)
            {
                await App.Database.getDatabase().InsertOrReplaceAsync(pipe);
            }
        }

        /// <summary>
        /// Incremental pull: sends the newest stored SyncVersion as ?ver= and stores the SyncItems
        /// reply. Unlike Sync2, it uploads nothing and lets request failures reach the caller.
        /// </summary>
        public async Task GetSync()
        {
            string result = "";
            DateTime now = DateTime.Now;

            HttpWebRequest req = null;
            HttpWebResponse wres = null;
            Stream rStream = null;
            StreamReader rReader = null;

            // The latest version is chosen by DateEntered, not by VersionNumber. The row written
            // most recently wins even when its number is lower.
            SyncVersion ver = await App.Database.getDatabase().Table<SyncVersion>().OrderByDescending(x => x.DateEntered).FirstOrDefaultAsync();

            // Stays 0 when no SyncVersion row exists yet, for example before the first successful
            // sync.
            long v = 0;
            if (ver != null)
                v = ver.VersionNumber;

            // ParseQueryString keeps any query already on SyncUrl and sets ver. ToString encodes
            // the result, so a stored version 17 gives ".../sync/GetSync?ver=17".
            var builder = new UriBuilder(SyncUrl);
            var query = HttpUtility.ParseQueryString(builder.Query);
            query["ver"] = v.ToString();
            builder.Query = query.ToString();
            var remotedb = builder.Uri;

            try
            {
                req = (HttpWebRequest)WebRequest.Create(remotedb);
                req.Method = "GET";

                //send request to the api
                wres = (HttpWebResponse)req.GetResponse();
                rStream = wres.GetResponseStream();
                rReader = new StreamReader(rStream);

                //retrieve the result from the api
                result = rReader.ReadToEnd();
            }
            catch (Exception e)
            {
                throw;
            }
            finally
            {
                //close the streams
                if (rReader != null)
                {
                    rReader.Close();
                }
                if (rStream != null)
                {
                    rStream.Close();
                }
                if (wres != null)
                {
                    wres.Close();
                }
            }

            // The reply is a single object that holds the new version number and several entity
            // lists.
            SyncItems sync = JsonConvert.DeserializeObject<SyncItems>(result);

            // The new version is saved before any entity. If a later insert throws, the next
            // GetSync or Sync2 still sends this newer number.
            var newVersion = new SyncVersion
            {
                VersionNumber = sync.SyncVersion,
                DateEntered = DateTime.Now
            };

            await App.Database.getDatabase().InsertOrReplaceAsync(newVersion);

            // Server copies are upserted. MoldTally and Shift rows get isDirty = false first, so
            // the next upload does not send them back. Pipes and Users are stored as received. A
            // missing list in the reply makes its foreach throw.
            foreach (var x in sync.Pipes) await App.Database.getDatabase().InsertOrReplaceAsync(x);
            foreach (var x in sync.MoldTally) { x.isDirty = false; await App.Database.getDatabase().InsertOrReplaceAsync(x); }
            foreach (var x in sync.Shifts) { x.isDirty = false; await App.Database.getDatabase().InsertOrReplaceAsync(x); }
            foreach (var x in sync.Users) await App.Database.getDatabase().InsertOrReplaceAsync(x);
        }

        /// <summary>
        /// Downloads the pipe status lookup rows into StatusOfPipe by upsert and returns the count.
        /// Failures reach the caller, and then SyncAll stops with them.
        /// </summary>
        public async Task<int> GetStatusOfPipe()
        {
            int count = 0;
            if (DoIHaveInternet())
            {
                string result = "";
                DateTime now = DateTime.Now;
                var remotedb = new Uri(StatusOfPipeUrl);

                //build our http request to the api
                HttpWebRequest req = null;
                HttpWebResponse wres = null;
                Stream rStream = null;
                StreamReader rReader = null;
                try
                {
                    req = (HttpWebRequest)WebRequest.Create(remotedb);
                    req.Method = "GET";

                    //send request to the api
                    wres = (HttpWebResponse)req.GetResponse();
                    rStream = wres.GetResponseStream();
                    rReader = new StreamReader(rStream);

                    //retrieve the result from the api
                    result = rReader.ReadToEnd();
                }
                catch (Exception e)
                {
                    throw;
                }
                finally
                {
                    //close the streams
                    if (rReader != null)
                    {
                        rReader.Close();
                    }
                    if (rStream != null)
                    {
                        rStream.Close();
                    }
                    if (wres != null)
                    {
                        wres.Close();
                    }
                }

                //deserialize what was retrieved from the api
                List<StatusOfPipe> statusOfPipe = JsonConvert.DeserializeObject<List<StatusOfPipe>>(result);

                // A duplicate key in the reply leaves one row but adds to the count twice.
                foreach (var status in statusOfPipe)
                {
                    count++;
                    await App.Database.getDatabase().InsertOrReplaceAsync(status);
                }
            }
            return count;
        }

        /// <summary>
        /// Posts the PIN and turns every outcome into an OperationStatus instead of throwing.
        /// Status true means the login was accepted. Any failure sets Status to false and fills in
        /// Message.
        /// </summary>
        public async Task<OperationStatus> SubmitLogin(string pin)
        {
            // Starts as a success; only the checks below can clear it.
            OperationStatus status = new OperationStatus(true);

            DateTime now = DateTime.Now;
            var url = new Uri(LoginUrl);

            //build our http request to the api
            HttpWebResponse wres = null;
            Stream rStream = null;
            StreamReader rReader = null;
            // The anonymous object serializes to one property named pin, so pin "1234" gives
            // {"pin":"1234"}.
            string body = Newtonsoft.Json.JsonConvert.SerializeObject(new { pin });
            if (DoIHaveInternet())
            {
                try
                {
                    //build our http request to the api
                    HttpWebRequest req = (HttpWebRequest)WebRequest.Create(url);
                    req.Method = "POST";
                    // 30000 ms, that is 30 seconds, applies to the whole request, to the wait for
                    // a 100-Continue reply and to each stream read or write.
                    req.Timeout = 30000;
                    req.ContinueTimeout = 30000;
                    req.ReadWriteTimeout = 30000;


                    req.ContentType = "application/json";
                    // ContentLength must equal the number of bytes written below. Both counts use
                    // UTF-8, so a PIN with multi-byte characters is still measured correctly.
                    req.ContentLength = Encoding.UTF8.GetByteCount(body);
                    // A fresh CookieContainer lets this request record the response's cookies. It
                    // is a local object and is dropped when the method returns.
                    req.CookieContainer = new CookieContainer();

                    // Writing and then closing the request stream sends the body. GetResponse has
                    // to come after the close.
                    Stream writeStream = req.GetRequestStream();
                    UTF8Encoding encoding = new UTF8Encoding();
                    byte[] bytes = encoding.GetBytes(body);
                    writeStream.Write(bytes, 0, bytes.Length);
                    writeStream.Close();

                    //send request to the api
                    wres = (HttpWebResponse)req.GetResponse();
                    rStream = wres.GetResponseStream();
                    rReader = new StreamReader(rStream);
                    string json = rReader.ReadToEnd();

                     // The reply is a JSON string, not an object. An empty string means success
                     // and keeps Status true. Any other text, or a JSON null, marks the login as
                     // failed with a fixed message.
                     var user = JsonConvert.DeserializeObject<string>(json);

                    if (user != "")
                    {
                        status.Status = false;
                        status.Message = "Incorrect credentials";
                    }
                }
                catch (System.Exception e)
                {
                    // Network errors, error status codes and malformed JSON all end up here. The
                    // exception's own message is handed to the caller.
                    status.Status = false;
                    status.Message = e.Message;
                }
                finally
                {
                    //close the streams
                    if (rReader != null)
                    {
                        rReader.Close();
                    }
                    if (rStream != null)
                    {
                        rStream.Close();
                    }
                    if (wres != null)
                    {
                        wres.Close();
                    }
                }
            }
            else
            {
                // Reached only when DoIHaveInternet answers false. No request is made.
                status.Status = false;
                status.Message = "The app cannot contact the court system to complete login.";
            }

            // The method awaits nothing, so it runs to completion on the calling thread and
            // returns an already finished task.
            return status;
        }

        /// <summary>
        /// Downloads the repair status lookup rows into StatusOfRepair by upsert and returns the
        /// count. SyncAll calls it just before GetStatusOfPipe.
        /// </summary>
        public async Task<int> GetStatusOfRepair()
        {
            int count = 0;
            if (DoIHaveInternet())
            {
                string result = "";
                DateTime now = DateTime.Now;
                var remotedb = new Uri(StatusOfRepairUrl);

                //build our http request to the api
                HttpWebRequest req = null;
                HttpWebResponse wres = null;
                Stream rStream = null;
                StreamReader rReader = null;
                try
                {
                    req = (HttpWebRequest)WebRequest.Create(remotedb);
                    req.Method = "GET";

                    //send request to the api
                    wres = (HttpWebResponse)req.GetResponse();
                    rStream = wres.GetResponseStream();
                    rReader = new StreamReader(rStream);

                    //retrieve the result from the api
                    result = rReader.ReadToEnd();
                }
                catch (Exception e)
                {
                    throw;
                }
                finally
                {
                    //close the streams
                    if (rReader != null)
                    {
                        rReader.Close();
                    }
                    if (rStream != null)
                    {
                        rStream.Close();
                    }
                    if (wres != null)
                    {
                        wres.Close();
                    }
                }

                //deserialize what was retrieved from the api
                List<StatusOfRepair> statusOfRepair = JsonConvert.DeserializeObject<List<StatusOfRepair>>(result);

                // Rows are matched by primary key. Entries the server drops are not removed
                // locally.
                foreach (var status in statusOfRepair)
                {
                    count++;
                    await App.Database.getDatabase().InsertOrReplaceAsync(status);
                }
            }
            return count;
        }

        /// <summary>
        /// Stores the inbound line items as MoldTally rows, the same table that Sync2 uploads and
        /// refreshes. Unlike Sync2 and GetSync, this method does not reset isDirty. Returns the
        /// number of rows processed.
        /// </summary>
        public async Task<int> GetInboundTally()
        {
            int count = 0;
            if (DoIHaveInternet())
            {
                string result = "";
                DateTime now = DateTime.Now;
                var remotedb = new Uri(InboundTallyUrl);

                //build our http request to the api
                HttpWebRequest req = null;
                HttpWebResponse wres = null;
                Stream rStream = null;
                StreamReader rReader = null;
                try
                {
                    req = (HttpWebRequest)WebRequest.Create(remotedb);
                    req.Method = "GET";

                    //send request to the api
                    wres = (HttpWebResponse)req.GetResponse();
                    rStream = wres.GetResponseStream();
                    rReader = new StreamReader(rStream);

                    //retrieve the result from the api
                    result = rReader.ReadToEnd();
                }
                catch (Exception e)
                {
                    throw;
                }
                finally
                {
                    //close the streams
                    if (rReader != null)
                    {
                        rReader.Close();
                    }
                    if (rStream != null)
                    {
                        rStream.Close();
                    }
                    if (wres != null)
                    {
                        wres.Close();
                    }
                }

                //deserialize what was retrieved from the api
                List<MoldTally> tallies = JsonConvert.DeserializeObject<List<MoldTally>>(result);

                // A tally with the same key as a local one replaces it, whatever state the local
                // row was in.
                foreach (var tally in tallies)
                {
                    count++;
                    await App.Database.getDatabase().InsertOrReplaceAsync(tally);
                }
            }
            return count;
        }

        /// <summary>
        /// Downloads all shifts and marks each one clean before the upsert. A server copy therefore
        /// replaces any local row with the same key, including one with unsent edits. Errors reach
        /// the caller.
        /// </summary>
        public async Task GetShift()
        {
            if (DoIHaveInternet())
            {
                string result = "";
                DateTime now = DateTime.Now;
                var remotedb = new Uri(ShiftUrl);

                //build our http request to the api
                HttpWebRequest req = null;
                HttpWebResponse wres = null;
                Stream rStream = null;
                StreamReader rReader = null;
                try
                {
                    req = (HttpWebRequest)WebRequest.Create(remotedb);
                    req.Method = "GET";

                    //send request to the api
                    wres = (HttpWebResponse)req.GetResponse();
                    rStream = wres.GetResponseStream();
                    rReader = new StreamReader(rStream);

                    //retrieve the result from the api
                    result = rReader.ReadToEnd();
                }
                catch (Exception e)
                {
                    throw;
                }
                finally
                {
                    //close the streams
                    if (rReader != null)
                    {
                        rReader.Close();
                    }
                    if (rStream != null)
                    {
                        rStream.Close();
                    }
                    if (wres != null)
                    {
                        wres.Close();
                    }
                }

                //deserialize what was retrieved from the api
                List<Shift> shifts = JsonConvert.DeserializeObject<List<Shift>>(result);

                foreach (var shift in shifts)
                {
                    // Clearing the flag keeps GetSendItems and SaveShifts from sending this server
                    // copy back on the next upload.
                    shift.isDirty = false;
                    await App.Database.getDatabase().InsertOrReplaceAsync(shift);
                }
            }
        }

        /// <summary>
        /// Posts every dirty Shift as a JSON array and ignores the reply. Failures are discarded.
        /// No row's isDirty flag is changed here, so the same shifts are still dirty for the next
        /// upload.
        /// </summary>
        public async Task SaveShifts()
        {
            if (DoIHaveInternet())
            {
                DateTime now = DateTime.Now;
                var remotedb = new Uri(SaveShiftsUrl);

                //build our http request to the api
                HttpWebRequest req = null;
                HttpWebResponse wres = null;
                Stream rStream = null;
                StreamReader rReader = null;

                // The query runs at call time. With no dirty shifts, the request is still sent,
                // with the body [].
                var updatedShifts = await App.Database.getDatabase().Table<Shift>().Where(en => en.isDirty == true).ToListAsync();

                string body = Newtonsoft.Json.JsonConvert.SerializeObject(updatedShifts);


                try
                {
                    //build our http request to the api
                    req = (HttpWebRequest)WebRequest.Create(remotedb);
                    req.Method = "POST";

                    req.ContentType = "application/json";
                    // The byte count and the bytes written both use UTF-8, so the two stay equal
                    // for any shift text.
                    req.ContentLength = Encoding.UTF8.GetByteCount(body);

                    Stream writeStream = req.GetRequestStream();
                    UTF8Encoding encoding = new UTF8Encoding();
                    byte[] bytes = encoding.GetBytes(body);
                    writeStream.Write(bytes, 0, bytes.Length);
                    writeStream.Close();

                    //send request to the api
                    wres = (HttpWebResponse)req.GetResponse();
                    rStream = wres.GetResponseStream();
                    rReader = new StreamReader(rStream);

                    //retrieve the result from the api
                    rReader.ReadToEnd();
                }
                catch (Exception e)
                {
                     
                }
                finally
                {
                    //close the streams
                    if (rReader != null)
                    {
                        rReader.Close();
                    }
                    if (rStream != null)
                    {
                        rStream.Close();
                    }
                    if (wres != null)
                    {
                        wres.Close();
                    }
                }
            }
        }

        /// <summary>
        /// Posts to DeleteMoldUrl followed by "/" and the id. Errors are discarded, and nothing
        /// local is deleted or changed here.
        /// </summary>
        public async Task DeleteMold(string id)
        {
            if (DoIHaveInternet())
            {
                DateTime now = DateTime.Now;
                // The id is placed after the slash as given, so id "abc" produces host +
                // "/sync/DeleteMold/abc".
                var remotedb = new Uri(string.Format("{0}/{1}", DeleteMoldUrl, id));

                //build our http request to the api
                HttpWebRequest req = null;
                HttpWebResponse wres = null;
                Stream rStream = null;
                StreamReader rReader = null;

                // The request body is the current list of dirty Shift rows, serialized the same
                // way SaveShifts does it.
                var updatedShifts = await App.Database.getDatabase().Table<Shift>().Where(en => en.isDirty == true).ToListAsync();

                string body = Newtonsoft.Json.JsonConvert.SerializeObject(updatedShifts);


                try
                {
                    //build our http request to the api
                    req = (HttpWebRequest)WebRequest.Create(remotedb);
                    req.Method = "POST";

                    req.ContentType = "application/json";
                    req.ContentLength = Encoding.UTF8.GetByteCount(body);

                    Stream writeStream = req.GetRequestStream();
                    UTF8Encoding encoding = new UTF8Encoding();
                    byte[] bytes = encoding.GetBytes(body);
                    writeStream.Write(bytes, 0, bytes.Length);
                    writeStream.Close();

                    //send request to the api
                    wres = (HttpWebResponse)req.GetResponse();
                    rStream = wres.GetResponseStream();
                    rReader = new StreamReader(rStream);

                    //retrieve the result from the api
                    rReader.ReadToEnd();
                }
                catch (Exception e)
                {
                     
                }
                finally
                {
                    //close the streams
                    if (rReader != null)
                    {
                        rReader.Close();
                    }
                    if (rStream != null)
                    {
                        rStream.Close();
                    }
                    if (wres != null)
                    {
                        wres.Close();
                    }
                }
            }
        }

        /// <summary>
        /// Photos go first, then Sync2 pushes dirty rows and pulls changes, then the reference
        /// tables are refreshed. PostPhotos and Sync2 absorb request failures, but the download
        /// methods rethrow. A failed download ends SyncAll with that exception and skips the
        /// downloads after it. Returns true whenever it finishes.
        /// </summary>
        public async Task<bool> SyncAll()
        {
            //try to send photos first
            await App.DC.PostPhotos();
            // Because Sync2 runs first, local edits are sent and marked clean before
            // getProductionLabors and the other downloads upsert server copies over rows with the
            // same keys.
            await App.DC.Sync2();

            await App.DC.getJobCardLineItems();
            await App.DC.getJobCardLineItemMaterials();
            await App.DC.getJobCardLabors();
            await App.DC.getProductionLabors();
            await App.DC.getSystemVariables();
            // getJobCards deletes and refills only the Jobcard table. The line item, material and
            // labor rows fetched above are left as they are.
            await App.DC.getJobCards();
            await App.DC.GetStatusOfRepair();
            await App.DC.GetStatusOfPipe();
            return true;
        }

        /// <summary>
        /// Sends a GET to EndShiftUrl followed by "/" and the id. Returns false on any request
        /// failure and true otherwise, including when DoIHaveInternet answers false and nothing is
        /// sent.
        /// </summary>
        public async Task<bool> EndShift(Guid id)
        {
            if (DoIHaveInternet())
            {
                DateTime now = DateTime.Now;
                // string.Format writes the Guid in its default hyphenated form of 36 characters
                // after the slash.
                var remotedb = new Uri(string.Format("{0}/{1}", EndShiftUrl,id));

                //build our http request to the api
                HttpWebRequest req = null;
                HttpWebResponse wres = null;
                Stream rStream = null;
                StreamReader rReader = null;

                try
                {
                    req = (HttpWebRequest)WebRequest.Create(remotedb);
                    req.Method = "GET";
                    
                    //send request to the api
                    wres = (HttpWebResponse)req.GetResponse();
                    rStream = wres.GetResponseStream();
                    rReader = new StreamReader(rStream);

                    //retrieve the result from the api
                    rReader.ReadToEnd();
                }
                catch (Exception e)
                {
                    // The finally block still closes the streams after this return.
                    return false;
                }
                finally
                {
                    //close the streams
                    if (rReader != null)
                    {
                        rReader.Close();
                    }
                    if (rStream != null)
                    {
                        rStream.Close();
                    }
                    if (wres != null)
                    {
                        wres.Close();
                    }
                }
            }
            return true;
        }

        /// <summary>
        /// Same flow as EndShift, but against EndQCUrl. Returns false only when the request throws.
        /// </summary>
        public async Task<bool> EndQC(Guid id)
        {
            if (DoIHaveInternet())
            {
                DateTime now = DateTime.Now;
                // The id follows a slash in the path, in the Guid's default hyphenated text form.
                var remotedb = new Uri(string.Format("{0}/{1}", EndQCUrl, id));

                //build our http request to the api
                HttpWebRequest req = null;
                HttpWebResponse wres = null;
                Stream rStream = null;
                StreamReader rReader = null;

                try
                {
                    req = (HttpWebRequest)WebRequest.Create(remotedb);
                    req.Method = "GET";

                    //send request to the api
                    wres = (HttpWebResponse)req.GetResponse();
                    rStream = wres.GetResponseStream();
                    rReader = new StreamReader(rStream);

                    //retrieve the result from the api
                    rReader.ReadToEnd();
                }
                catch (Exception e)
                {
                    // Error status codes also arrive here as WebException, so any reply that is
                    // not a success returns false.
                    return false;
                }
                finally
                {
                    //close the streams
                    if (rReader != null)
                    {
                        rReader.Close();
                    }
                    if (rStream != null)
                    {
                        rStream.Close();
                    }
                    if (wres != null)
                    {
                        wres.Close();
                    }
                }
            }
            return true;
        }
        
        /// <summary>
        /// Two-way sync in one POST: it sends every dirty row plus the last version, then stores
        /// the server's SyncItems with isDirty cleared and saves the new version. Every failure is
        /// absorbed, and the method always returns true.
        /// </summary>
        public async Task<bool> Sync2()
        {
            try
            {
                if (DoIHaveInternet())
                {
                    string result = "";
                    var remotedb = new Uri(SaveAndSyncUrl);

                    //build our http request to the api
                    long hhVersion = 0;
                    HttpWebRequest req = null;
                    HttpWebResponse wres = null;
                    Stream rStream = null;
                    StreamReader rReader = null;
                    try
                    {
                        //get the last sync
                        SyncVersion hhVer = await App.Database.getDatabase().Table<SyncVersion>().OrderByDescending(x => x.DateEntered).FirstOrDefaultAsync();
                        // Uses the same latest-by-DateEntered rule as GetSync. If the lookup
                        // throws, hhVersion stays 0, the same value that is sent when nothing has
                        // been stored.
                        if (hhVer != null)
                            hhVersion = hhVer.VersionNumber;
                    }
                    catch (Exception e)
                    {
                         

                    }
                    // GetSendItems returns null only if its outer try fails. Setting Ver then
                    // throws, and the outer catch ends the sync without writing anything.
                    SendItems sendobj = await GetSendItems();
                    // The version travels in the same JSON body as the dirty rows.
                    sendobj.Ver = hhVersion;
                    string body = Newtonsoft.Json.JsonConvert.SerializeObject(sendobj);

                    try
                    {
                        //build our http request to the api
                        req = (HttpWebRequest)WebRequest.Create(remotedb);
                        req.Method = "POST";
                        // Each of the three limits is 30 seconds, the same values SubmitLogin
                        // uses.
                        req.Timeout = 30000;
                        req.ContinueTimeout = 30000;
                        req.ReadWriteTimeout = 30000;


                        req.ContentType = "application/json";
                        // The length is measured in UTF-8 bytes to match the bytes written just
                        // after.
                        req.ContentLength = Encoding.UTF8.GetByteCount(body);

                        Stream writeStream = req.GetRequestStream();
                        UTF8Encoding encoding = new UTF8Encoding();
                        byte[] bytes = encoding.GetBytes(body);
                        writeStream.Write(bytes, 0, bytes.Length);
                        writeStream.Close();

                        //send request to the api
                        wres = (HttpWebResponse)req.GetResponse();
                        rStream = wres.GetResponseStream();
                        rReader = new StreamReader(rStream);

                        //retrieve the result from the api
                        result = rReader.ReadToEnd();
                    }
                    catch (Exception e)
                    {
                         
                    }
                    finally
                    {
                        //close the streams
                        if (rReader != null)
                        {
                            rReader.Close();
                        }
                        if (rStream != null)
                        {
                            rStream.Close();
                        }
                        if (wres != null)
                        {
                            wres.Close();
                        }
                    }

                    // If the POST failed, result is still empty and deserializing it yields no
                    // object. The first property read below then throws, and the outer catch skips
                    // every write. Local dirty flags and the stored version stay unchanged, so the
                    // same rows are sent again next time.
                    SyncItems sync = JsonConvert.DeserializeObject<SyncItems>(result);

                    // Each list is checked for null because the reply may leave it out. Pipes are
                    // stored as sent, while the tables below also get isDirty = false so they are
                    // not uploaded again.
                    if (sync.Pipes != null)
                        foreach (var p in sync.Pipes)
                        {
                            await App.Database.getDatabase().InsertOrReplaceAsync(p);
                        }

                    // Returned tallies replace local rows with the same key, so any local change
                    // made while the request was in flight is overwritten.
                    if (sync.MoldTally != null)
                        foreach (var p in sync.MoldTally)
                        {
                            p.isDirty = false;
                            await App.Database.getDatabase().InsertOrReplaceAsync(p);
                        }

                    if (sync.MoldTallyRepairs != null)
                        foreach (var p in sync.MoldTallyRepairs)
                        {
                            p.isDirty = false;
                            await App.Database.getDatabase().InsertOrReplaceAsync(p);
                        }

                    if (sync.Shifts != null)
                        foreach (var p in sync.Shifts)
                        {
                            p.isDirty = false;
                            await App.Database.getDatabase().InsertOrReplaceAsync(p);
                        }

                    // Unlike GetSync, Sync2 clears the flag on users as well.
                    if (sync.Users != null)
                        foreach (var p in sync.Users)
                        {
                            p.isDirty = false;
                            await App.Database.getDatabase().InsertOrReplaceAsync(p);
                        }

                    if (sync.ProdSummaries != null)
                        foreach (var p in sync.ProdSummaries)
                        {
                            p.isDirty = false;
                            await App.Database.getDatabase().InsertOrReplaceAsync(p);
                        }

                    if (sync.DownTimeEvents != null)
                        foreach (var p in sync.DownTimeEvents)
                        {
                            p.isDirty = false;
                            await App.Database.getDatabase().InsertOrReplaceAsync(p);
                        }

                    // Labor usages are marked clean from the list that was sent, not from the
                    // reply. Each row that went up is saved back with isDirty false, and the reply
                    // is not read for this table.
                    foreach (var m in sendobj.ProdSummaryLaborUsages)
                    {
                        m.isDirty = false;
                        await App.Database.getDatabase().InsertOrReplaceAsync(m);
                    }


                    if (sync.RPTProcessingQCs != null)
                        foreach (var p in sync.RPTProcessingQCs)
                        {
                            p.isDirty = false;
                            await App.Database.getDatabase().InsertOrReplaceAsync(p);
                        }

                    if (sync.MaterialReceiveds != null)
                        foreach (var p in sync.MaterialReceiveds)
                        {
                            p.isDirty = false;
                            await App.Database.getDatabase().InsertOrReplaceAsync(p);
                        }

                    if (sync.MaterialUsages != null)
                        foreach (var p in sync.MaterialUsages)
                        {
                            p.isDirty = false;
                            await App.Database.getDatabase().InsertOrReplaceAsync(p);
                        }


                    // A photo already stored locally keeps its local record and only loses its
                    // dirty flag. A photo not found by Id is inserted from the server copy.
                    if (sync.Photos != null)
                        foreach (var p in sync.Photos)
                        {
                            var photo = await App.Database.getDatabase().FindAsync<InboundPhoto>(p.Id);
                            if (photo != null)
                            {
                                photo.isDirty = false;
                                await App.Database.getDatabase().InsertOrReplaceAsync(photo);
                            }
                            else
                            {
                                p.isDirty = false;
                                await App.Database.getDatabase().InsertOrReplaceAsync(p);
                            }
                        }

                    // Each DeletedId entry is saved clean, and then its target is removed by
                    // EntityId when Entity is exactly "MoldTally" or "Shift". The comparison is
                    // case-sensitive. Entries naming any other entity are stored but delete
                    // nothing.
                    if (sync.DeletedIds != null)
                        foreach (var p in sync.DeletedIds)
                        {
                            p.isDirty = false;
                            await App.Database.getDatabase().InsertOrReplaceAsync(p);

                            if (p.Entity == "MoldTally")
                            {
                                await App.Database.getDatabase().DeleteAsync<MoldTally>(p.EntityId);
                            }

                            if (p.Entity == "Shift")
                            {
                                await App.Database.getDatabase().DeleteAsync<Shift>(p.EntityId);
                            }
                        }

                    // The version is written last. An exception in any earlier write leaves the
                    // old version in place, so the next Sync2 sends the same number again.
                    var newVersion = new SyncVersion
                    {
                        VersionNumber = sync.SyncVersion,
                        DateEntered = DateTime.Now
                    };

                    await App.Database.getDatabase().InsertOrReplaceAsync(newVersion);
                }
            }
            catch (Exception e)
            {
                
            }




            // Returns true whether or not anything was sent or stored.
            return true;
        }

        /// <summary>
        /// Uploads the oldest dirty photos, at most three per call, and marks clean those the
        /// server acknowledges by Id. Returns 1 after a batch was posted successfully and 0
        /// otherwise; the result is not the number of photos.
        /// </summary>
        public async Task<int> PostPhotos()
        {
            int count = 0;
            if (DoIHaveInternet())
            {
                //get any unsynced photos from the database
                List<InboundPhoto> photos = await App.Database.getDatabase().Table<InboundPhoto>().Where(en => en.isDirty == true).OrderBy(en => en.CreatedOn).ToListAsync();
                // Sorting by CreatedOn before Take(3) sends the oldest first. With five dirty
                // photos, this call sends the three oldest and a later call sends the other two.
                // All dirty rows are still loaded before the list is trimmed.
                photos = photos.Take(3).ToList();

                if (photos.Count != 0)
                {
                    if (photos.Count > 0)
                    {
                        // count is raised once per batch. With three photos it becomes 1, and the
                        // catch below returns 0 instead if the post fails.
                        count++;


                        foreach (var p in photos)
                        {
                            // The file at localPath is read into Data only for this request. A
                            // photo whose path is empty or whose file is missing is sent with
                            // whatever Data it already holds.
                            if (!string.IsNullOrEmpty(p.localPath) && File.Exists(p.localPath))
                            {
                                p.Data = File.ReadAllBytes(p.localPath);
                            }
                        }

                        string result = "";
                        DateTime now = DateTime.Now;
                        var remotedb = new Uri(UploadPhotosUrl);

                        //build our http request to the api
                        HttpWebRequest req = null;
                        HttpWebResponse wres = null;
                        Stream rStream = null;
                        StreamReader rReader = null;

                        // All selected photos, with their bytes, go in one JSON array. Newtonsoft
                        // writes a byte[] as a base64 string, so the body is about a third larger
                        // than the files.
                        string body = Newtonsoft.Json.JsonConvert.SerializeObject(photos);


                        try
                        {
                            //build our http request to the api
                            req = (HttpWebRequest)WebRequest.Create(remotedb);
                            req.Method = "POST";
                            req.ContentType = "application/json";
                            req.ContentLength = Encoding.UTF8.GetByteCount(body);

                            Stream writeStream = req.GetRequestStream();
                            UTF8Encoding encoding = new UTF8Encoding();
                            byte[] bytes = encoding.GetBytes(body);
                            writeStream.Write(bytes, 0, bytes.Length);
                            writeStream.Close();

                            //send request to the api
                            wres = (HttpWebResponse)req.GetResponse();
                            rStream = wres.GetResponseStream();
                            rReader = new StreamReader(rStream);

                            //retrieve the result from the api
                            result = rReader.ReadToEnd();
                        }
                        catch (Exception e)
                        {
                            // Any request failure returns 0 and leaves every photo dirty. The
                            // finally block closes the streams before the return takes effect.
                            return 0;
                        }
                        finally
                        {
                            //close the streams
                            if (rReader != null)
                            {
                                rReader.Close();
                            }
                            if (rStream != null)
                            {
                                rStream.Close();
                            }
                            if (wres != null)
                            {
                                wres.Close();
                            }
                        }

                        //deserialize what was retrieved from the api
                        List<Guid> guids = JsonConvert.DeserializeObject<List<Guid>>(result);

                        // The reply is a list of photo Ids. Each Id found locally is marked clean
                        // and saved, and Ids with no local row are ignored. Photos that are not
                        // listed stay dirty for the next call.
                        foreach (var guid in guids)
                        {
                            // The row is reloaded rather than reusing the sent object, so the
                            // bytes loaded into Data above are not part of what gets saved here.
                            var photo = await App.Database.getDatabase().FindAsync<InboundPhoto>(guid);
                            if (photo != null)
                            {
                                photo.isDirty = false;
                                await App.Database.getDatabase().InsertOrReplaceAsync(photo);
                            }
                        }
                    }
                }
            }

            return count;
        }

        /// <summary>
        /// Collects every row with isDirty true from ten local tables into one SendItems for Sync2.
        /// Each table is read in its own try block, so a failure on one table leaves that list as
        /// it was while the others are still gathered. Only a failure outside those blocks returns
        /// null.
        /// </summary>
        public async Task<SendItems> GetSendItems()
        {
            try
            {
                // The loops below call Add on SendItems' lists directly. If a list were null, Add
                // would throw into that table's catch.
                SendItems items = new SendItems();

                try
                {
                    // Only rows flagged dirty are included. Sync2 later clears the flag on the
                    // copies the server returns.
                    var dirtyShift = await App.Database.getDatabase().Table<Shift>().Where(en => en.isDirty == true).ToListAsync();
                    foreach (var i in dirtyShift)
                    {
                        items.Shifts.Add(i);
                    }
                }
                catch (Exception e)
                {
                     

                }
                 

                try
                {
                    // Tallies edited locally and tallies downloaded by GetInboundTally share this
                    // table. Which of them are sent depends only on each row's isDirty flag.
                    var dirtyMoldTallies = await App.Database.getDatabase().Table<MoldTally>().Where(en => en.isDirty == true).ToListAsync();
                    foreach (var p in dirtyMoldTallies)
                    {
                        items.MoldTally.Add(p);
                    }
                }
                catch (Exception e)
                {
                     

                }
                 

                try
                {
                    var dirtyMoldTallyRepair = await App.Database.getDatabase().Table<MoldTallyRepair>().Where(en => en.isDirty == true).ToListAsync();
                    foreach (var p in dirtyMoldTallyRepair)
                    {
                        items.MoldTallyRepairs.Add(p);
                    }
                }
                catch (Exception e)
                {
                     

                }
                 

                try
                {
                    // Production summaries are sent here and come back in the reply's
                    // ProdSummaries list, where Sync2 marks them clean.
                    var dirtyProdSummary = await App.Database.getDatabase().Table<ProductionSummary>().Where(en => en.isDirty == true).ToListAsync();
                    foreach (var p in dirtyProdSummary)
                    {
                        items.ProdSummaries.Add(p);
                    }
                }
                catch (Exception e)
                {
                     

                }
                 

                try
                {
                    var dirtyDownTimeEvents = await App.Database.getDatabase().Table<DownTimeEvent>().Where(en => en.isDirty == true).ToListAsync();
                    foreach (var p in dirtyDownTimeEvents)
                    {
                        items.DownTimeEvents.Add(p);
                    }
                }
                catch (Exception e)
                {
                     

                }
                 

                try
                {
                    var dirtyRPTPorcessingQC = await App.Database.getDatabase().Table<RPTProcessingQC>().Where(en => en.isDirty == true).ToListAsync();
                    foreach (var p in dirtyRPTPorcessingQC)
                    {
                        items.RPTProcessingQCs.Add(p);
                    }
                }
                catch (Exception e)
                {
                     

                }
                 

                try
                {
                    var dirtyMaterialReceived = await App.Database.getDatabase().Table<MaterialReceived>().Where(en => en.isDirty == true).ToListAsync();
                    foreach (var p in dirtyMaterialReceived)
                    {
                        items.MaterialReceiveds.Add(p);
                    }
                }
                catch (Exception e)
                {
                     

                }
                 

                try
                {
                    var dirtyMaterialUsages = await App.Database.getDatabase().Table<MaterialUsage>().Where(en => en.isDirty == true).ToListAsync();
                    foreach (var p in dirtyMaterialUsages)
                    {
                        items.MaterialUsages.Add(p);
                    }
                }
                catch (Exception e)
                {
                     

                }
                 

                try
                {
                    // These are the same objects Sync2 later marks clean directly from sendobj,
                    // without checking the reply.
                    var dirtyProdSummaryLaborUsages = await App.Database.getDatabase().Table<ProductionSummaryLaborUsage>().Where(en => en.isDirty == true).ToListAsync();
                    foreach (var p in dirtyProdSummaryLaborUsages)
                    {
                        items.ProdSummaryLaborUsages.Add(p);
                    }
                }
                catch (Exception e)
                {
                     

                }
                 

                try
                {
                    // Dirty DeletedId rows are sent like any other table. Sync2 stores the
                    // returned ones clean and applies their deletions.
                    var dirtyDeletedIds = await App.Database.getDatabase().Table<DeletedId>().Where(en => en.isDirty == true).ToListAsync();
                    foreach (var p in dirtyDeletedIds)
                    {
                        items.DeletedIds.Add(p);
                    }
                }
                catch (Exception e)
                {
                     

                }
                 





                return items;
            }
            catch (Exception e)
            {
                 
                // Returning null makes Sync2 throw when it sets Ver, and Sync2's outer catch
                // absorbs that.
                return null;
            }
        }

        /// <summary>
        /// Answers true without checking anything, so each method guarded by it goes on to send its
        /// request.
        /// </summary>
        public bool DoIHaveInternet()
        {
            return true;
        }

        /// <summary>
        /// Returns false at once when the connectivity plugin reports no connection. Otherwise the
        /// result is the plugin's reachability probe of the fixed address with the given timeout.
        /// </summary>
        public async Task<bool> IsWSReachableAndRunning()
        {
            var _connectivity = Plugin.Connectivity.CrossConnectivity.Current;
            if (!_connectivity.IsConnected) return false;
            return await _connectivity.IsRemoteReachable("https://localhost:44388/", new TimeSpan(5000));
        }
    }
}
