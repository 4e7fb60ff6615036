// Stands in for the update server that Downloader calls: the GitLab REST API (the release
// pipelines list and the release artifacts download) and the sign-in service behind
// Downloader.GetToken. It serves <folder>/artifacts.zip over plain http on 127.0.0.1.
// Usage: UpdateServer <folder> [port (8080)] [token (YOUR_PRIVATE_TOKEN)]
using System;
using System.Globalization;
using System.IO;
using System.Net;
using System.Text;
using System.Threading.Tasks;

namespace Peltania.Electronics.Stubs
{
    /// <summary>
    /// A loopback HTTP server that serves the release of one folder to the holder of one token.
    /// </summary>
    public sealed class UpdateServer : IDisposable
    {
        // The one release served: the artifacts of job "build" on branch "release" of project 0.
        private const string Project = "0";
        private const string Branch = "release";
        private const string Job = "build";
        private readonly HttpListener listener = new HttpListener();
        private readonly string zip;
        private readonly string token;

        /// <summary>
        /// Starts serving folder/artifacts.zip at http://127.0.0.1:port/.
        /// </summary>
        public UpdateServer(string folder, int port, string token = "YOUR_PRIVATE_TOKEN")
        {
            this.zip = Path.Combine(folder, "artifacts.zip");
            this.token = token;
            this.BaseUrl = "http://127.0.0.1:" + port + "/";
            this.listener.Prefixes.Add(this.BaseUrl);
            this.listener.Start();
            Task.Run(this.Serve);
        }

        /// <summary>
        /// The address to give Downloader.BaseUrl.
        /// </summary>
        public string BaseUrl { get; }

        public static void Main(string[] args)
        {
            using (var server = new UpdateServer(args[0], args.Length > 1 ? int.Parse(args[1]) : 8080,
                args.Length > 2 ? args[2] : "YOUR_PRIVATE_TOKEN"))
            {
                Console.WriteLine("Serving " + server.zip + " at " + server.BaseUrl + "; press Enter to stop.");
                Console.ReadLine();
            }
        }

        public void Dispose()
        {
            this.listener.Close();
        }

        private void Serve()
        {
            while (true)
            {
                HttpListenerContext context;
                try
                {
                    context = this.listener.GetContext();
                }
                catch (Exception)
                {
                    return; // stopped
                }
                try
                {
                    this.Answer(context);
                }
                catch (Exception)
                {
                    // A client that went away or a request that could not be answered ends only
                    // that request.
                    context.Response.Abort();
                }
            }
        }

        private void Answer(HttpListenerContext context)
        {
            HttpListenerRequest request = context.Request;
            string path = request.Url.AbsolutePath;
            string project = "/api/v4/projects/" + Project;
            int status = 200;
            byte[] body;
            if (request.HttpMethod == "POST" && path == "/Token")
            {
                // The sign-in service refuses every grant.
                status = 400;
                body = Encoding.UTF8.GetBytes("{\"error\":\"invalid_grant\"}");
            }
            else if (request.HttpMethod != "GET"
                || !(path == project + "/pipelines" && request.QueryString["ref"] == Branch)
                && !(path == project + "/jobs/artifacts/" + Branch + "/download" && request.QueryString["job"] == Job && File.Exists(this.zip)))
            {
                status = 404;
                body = Encoding.UTF8.GetBytes("{\"message\":\"404 Not Found\"}");
            }
            else if (request.Headers["PRIVATE-TOKEN"] != this.token)
            {
                status = 401;
                body = Encoding.UTF8.GetBytes("{\"message\":\"401 Unauthorized\"}");
            }
            else if (path.EndsWith("/pipelines"))
            {
                body = Encoding.UTF8.GetBytes(File.Exists(this.zip) ? "[{\"updated_at\":\""
                    + File.GetLastWriteTimeUtc(this.zip).ToString("yyyy-MM-ddTHH:mm:ss.fffZ", CultureInfo.InvariantCulture) + "\"}]" : "[]");
            }
            else
            {
                body = File.ReadAllBytes(this.zip);
            }
            context.Response.StatusCode = status;
            context.Response.OutputStream.Write(body, 0, body.Length);
            context.Response.Close();
        }
    }
}
