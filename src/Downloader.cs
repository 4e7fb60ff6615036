/*
 * Fetches build artifacts and the latest pipeline date for one project branch from a GitLab server
 * through its v4 REST API, sending a PRIVATE-TOKEN header with each request. JobUrl and FullPath
 * are derived from the constants and BaseUrl on each read, so a change to BaseUrl takes effect on
 * the next call. Download saves the artifact archive to the temp folder, and GetLatestReleaseDate
 * reads the update time of the first pipeline the API lists; both swallow errors. GetToken
 * separately posts a password grant to a caller-given endpoint.
 */
using System;
using System.Collections.Generic;
using System.Net;
using Newtonsoft.Json.Linq;
using System.IO;
using System.Net.Http;
using System.Threading.Tasks;
using Newtonsoft.Json;
using System.Net.Security;
using System.Security.Cryptography.X509Certificates;

namespace Peltania.Electronics
{
    public class Downloader
    {
        const string BRANCH = "release";
        const int PROJECT_ID = 0;
        const string TOKEN = "YOUR_PRIVATE_TOKEN";
        const string FILENAME = "artifacts.zip";

        private string jobUrl;
        public string FullPath { get{ return Path.GetTempPath() + Path.DirectorySeparatorChar + FILENAME; } }
        /// <summary>
        /// The update server's base address, ending with a slash.
        /// </summary>
        public string BaseUrl { get; set; } = "https://gitlab.com/";
        public string JobUrl { get 
        {
            // Rebuilt on every read and also kept in jobUrl.
            jobUrl = string.Format("{0}api/v4/projects/{1}/jobs/artifacts/{2}/download?job=build", 
                this.BaseUrl, PROJECT_ID, BRANCH);
            return jobUrl;
        } }
        public Downloader()
        {
        }

        public static string GetToken(string url,string userName,string password)
        {
            var request = new FormUrlEncodedContent(new[] {
                new KeyValuePair<string, string>("grant_type", "password"),
                new KeyValuePair<string, string>("username", userName),
                new KeyValuePair<string, string>("password", password)
            });
            using (var http = new HttpClient())
            {
                // Blocks on both the POST and the body read, and returns the raw response text
                // whatever the status code. url needs a trailing slash, because Token is appended
                // directly.
                return http.PostAsync(url + "Token", request).Result.Content.ReadAsStringAsync().Result;
            }
        }

        public async Task Download()
        {
            try
            {
                // Any older file is deleted first, and the catch deletes what a failed download
                // leaves, so after a failed download no file is left at FullPath.
                if(File.Exists(FullPath))
                {
                    File.Delete(FullPath);
                }
                // This is a process-wide setting, so it also affects every later connection made
                // through ServicePointManager.
                ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls11 | SecurityProtocolType.Tls12;

                using (var client = new WebClient())
                {
                    client.Headers.Add("PRIVATE-TOKEN", TOKEN);
                    await client.DownloadFileTaskAsync(this.JobUrl, FullPath).ConfigureAwait(false);
                }
            }
            catch(Exception)
            {
                File.Delete(FullPath);
            }
        }

        public DateTime GetLatestReleaseDate()
        {
            var result = DateTime.MinValue;
            try
            {
                string url = this.BaseUrl + "api/v4/projects/" + PROJECT_ID.ToString() + "/pipelines?ref=" + BRANCH;
                ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls11 | SecurityProtocolType.Tls12;

                string pipelinesJson = string.Empty;
                using (var client = new WebClient())
                {
                    client.Headers.Add("PRIVATE-TOKEN", TOKEN);
                    pipelinesJson = client.DownloadString(url);
                }
                // Parses updated_at of the first array element using the current culture. An empty
                // array, a network error or a parse failure all fall through to DateTime.MinValue.
                result = DateTime.Parse(JArray.Parse(pipelinesJson).First["updated_at"].ToString());
                return result;
            }
            catch(Exception)
            {
                return result;
            }
        }
    }
}
