/*
 * Decides whether the current user may run the program by combining a license record, the creation
 * time of the install folder and the best available clock. Both constructors set one static
 * LicenseUser shared by every instance: the parameterless one loads it once through GetUser, and
 * the other replaces it outright. Validate takes the later of the local clock and a web server's
 * Date header, reads the install folder's creation time, and then applies an expiry rule chosen by
 * the key. Validate calls only GetGoogleTime; the NIST, NTP and upload-date helpers are separate
 * public helpers.
 */
using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.NetworkInformation;
using System.Text;

namespace Peltania.Electronics
{
    public class LicenseGateway
    {
        /// <summary>
        /// Static, so every LicenseGateway and every caller of GetUser see the same record;
        /// Validate and GetInstalledDate both return their failure value while it is null.
        /// </summary>
        static LicenseUser User;

        /// <summary>
        /// Create License with auth file.
        /// </summary>
        public LicenseGateway()
        {
            //get user info. 
            GetUser();
        }


        /// <summary>
        /// Overwrites the shared user for all instances, without the lock that GetUser takes. A
        /// user made this way starts with an expiry 30 days from now, which only the default key
        /// branch of Validate reads.
        /// </summary>
        public LicenseGateway(string key, string mac)
        {
            User = new LicenseUser(key, mac);
        }

        /// <summary>
        /// Reports connectivity by pinging a fixed public host; any exception, such as a failed
        /// name lookup, counts as offline rather than propagating.
        /// </summary>
        private bool IsOnline()
        {
            try
            {
                Ping myPing = new Ping();
                String host = "www.google.com.mx";
                PingReply reply = myPing.Send(host);
                return (reply.Status == IPStatus.Success);
            }
            catch (Exception e)
            {
                return false;
            }
        }
        public bool Validate()
        {
            bool status = false;

            if (User == null)
            {
                return status;
            }

            // Starts from the local clock and lets the web time only move it forward, so a failed
            // fetch, which returns DateTime.MinValue, leaves local time in place.
            DateTime currentDate = DateTime.Now;
            DateTime onlineDate = currentDate;
            if (IsOnline())
            {
                onlineDate = GetGoogleTime();
            }

            // Taking the later of the two times means a machine clock set backwards cannot extend
            // a license while the network answers.
            if (DateTime.Compare(onlineDate, currentDate) > 0)
            {
                currentDate = onlineDate;
            }

            // GetInstalledDate builds the same path, so change both together; without this
            // executable no license is valid.
            string path = System.IO.Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ProgramFilesX86), "Peltania");
            path = System.IO.Path.Combine(path, "EDS");
            path = System.IO.Path.Combine(path, "EDS.exe");
            if (System.IO.File.Exists(path) == false) {
                return status; 
            }

            System.IO.FileInfo fi = new System.IO.FileInfo(path);
            if (System.IO.Directory.Exists(fi.DirectoryName) == false) {
                return false;
            }


            // The install date is the creation time of the folder holding the executable, not of
            // the file itself.
            DateTime installedDate = fi.Directory.CreationTime;
            // The key is matched case-insensitively, so "trial" and "Trial" both take the first
            // branch.
            switch (User.Key.ToUpper())
            {
                case "TRIAL":
                    {
                        // Example: a folder created at noon on day 0 gives an expiry at noon on
                        // day 31, and the <= test still passes at that instant. This writes into
                        // the shared user, so later reads of ExpiredDate see the derived date.
                        User.ExpiredDate = installedDate.AddDays(1 + 30);
                        status = (currentDate <= User.ExpiredDate) ? true : false;
                        break;
                    }
                case "DEMO":
                    {
                        //30+1+70 = 101
                        User.ExpiredDate = installedDate.AddDays(1 + 30 + 70);
                        status = (currentDate <= User.ExpiredDate) ? true : false;
                        break;
                    }
                default:
                    {
                        // Any other key is treated as a full license: it needs the expiry read
                        // from the license file and a Mac equal to the MotherboardId of a new
                        // HardwareInfo, and failing either returns false.
                        status = (currentDate <= User.ExpiredDate) ? true : false;
                        if (User.Mac != new HardwareInfo().MotherboardId)
                        {
                            status = false;
                        }
                        break;
                    }
            }

            return status;
        }

        /// <summary>
        /// Reads the Date response header rather than the page body. Every failure path, including
        /// an unparsable header, yields DateTime.MinValue, which callers must treat as unknown.
        /// </summary>
        public static DateTime GetGoogleTime()
        {
            DateTime currentDate = DateTime.MinValue;
            var request = (HttpWebRequest)WebRequest.Create("https://www.google.com/search?q=time");
            request.Method = "GET";
            request.Accept = "text/html, application/xhtml+xml, */*";
            request.UserAgent = "Mozilla/5.0 (compatible; MSIE 10.0; Windows NT 6.1; Trident/6.0)";
            request.ContentType = "application/x-www-form-urlencoded";
            // A no-cache policy keeps a cached response from supplying a stale Date header.
            request.CachePolicy = new System.Net.Cache.RequestCachePolicy(System.Net.Cache.RequestCacheLevel.NoCacheNoStore);
            try
            {
                using (HttpWebResponse httpWebResponse = (HttpWebResponse)request.GetResponse())
                {
                    DateTime.TryParse(httpWebResponse.GetResponseHeader("DATE"), out currentDate);
                }
            }
            catch (WebException)
            {
                return currentDate;//really don't care
            }
            catch (Exception ex)
            {
                return currentDate;
            }

            return currentDate;
        }

        /// <summary>
        /// Reads the time attribute, a count of microseconds since the Unix epoch, and returns it
        /// as local time. A non-OK status or any exception returns DateTime.MinValue.
        /// </summary>
        public static DateTime GetNistTime()
        {
            DateTime now = DateTime.MinValue;
            var request = (HttpWebRequest)WebRequest.Create("http://nist.time.gov/actualtime.cgi?lzbc=siqm9b");
            request.Method = "GET";
            request.Accept = "text/html, application/xhtml+xml, */*";
            request.UserAgent = "Mozilla/5.0 (compatible; MSIE 10.0; Windows NT 6.1; Trident/6.0)";
            request.ContentType = "application/x-www-form-urlencoded";
            request.CachePolicy = new System.Net.Cache.RequestCachePolicy(System.Net.Cache.RequestCacheLevel.NoCacheNoStore);
            try
            {
                using (HttpWebResponse response = (HttpWebResponse)request.GetResponse())
                {
                    if (response.StatusCode == HttpStatusCode.OK)
                    {
                        StreamReader stream = new StreamReader(response.GetResponseStream());
                        string html = stream.ReadToEnd();//<timestamp time="1395772696469995" delay="1395772696469995"/>

                        // The lookbehind regex takes the text between time=" and the next quote;
                        // if the attribute is missing, the string is empty, Convert.ToInt64 throws
                        // and the catch returns MinValue. Dividing by 1000 turns microseconds into
                        // milliseconds.
                        string time = System.Text.RegularExpressions.Regex.Match(html, @"(?<=\btime="")[^""]*").Value; double milliseconds = Convert.ToInt64(time) / 1000.0;
                        DateTime dateTime = new DateTime(1970, 1, 1).AddMilliseconds(milliseconds);
                        // The epoch value has Unspecified kind, which ToLocalTime treats as UTC
                        // before converting.
                        now = dateTime.ToLocalTime();
                    }
                }
            }
            catch (WebException ex)
            {
                return now;//really don't care
            }
            catch (Exception ex)
            {
                return now;
            }

            return now;
        }
        /// <summary>
        /// Queries an NTP server over UDP and returns the server's transmit time as local time.
        /// Unlike the other time helpers, it has no try/catch, so DNS failures, an unreachable
        /// server or the 3-second receive timeout reach the caller as exceptions.
        /// </summary>
        public static DateTime GetNetworkTime()
        {
            //default Windows time server
            const string ntpServer = "time.windows.com";

            // NTP message size - 16 bytes of the digest (RFC 2030)
            var ntpData = new byte[48];

            //Setting the Leap Indicator, Version Number and Mode values
            ntpData[0] = 0x1B; //LI = 0 (no warning), VN = 3 (IPv4 only), Mode = 3 (Client Mode)

            var addresses = Dns.GetHostEntry(ntpServer).AddressList;

            //The UDP port number assigned to NTP is 123
            var ipEndPoint = new IPEndPoint(addresses[0], 123);
            //NTP uses UDP

            var socket = new System.Net.Sockets.Socket(System.Net.Sockets.AddressFamily.InterNetwork, System.Net.Sockets.SocketType.Dgram, System.Net.Sockets.ProtocolType.Udp);
            socket.Connect(ipEndPoint);

            //Stops code hang if NTP is blocked
            socket.ReceiveTimeout = 3000;

            socket.Send(ntpData);
            // The reply overwrites the same 48-byte buffer, so the offsets below read the server's
            // answer.
            socket.Receive(ntpData);
            socket.Close();

            //Offset to get to the "Transmit Timestamp" field (time at which the reply 
            //departed the server for the client, in 64-bit timestamp format."
            const byte serverReplyTime = 40;

            //Get the seconds part
            ulong intPart = BitConverter.ToUInt32(ntpData, serverReplyTime);

            //Get the seconds fraction
            ulong fractPart = BitConverter.ToUInt32(ntpData, serverReplyTime + 4);

            //Convert From big-endian to little-endian
            intPart = SwapEndianness(intPart);
            fractPart = SwapEndianness(fractPart);

            // Seconds are scaled to milliseconds, and the 32-bit fraction of a second is scaled by
            // 1000/2^32; for example, a fraction of 0x80000000 adds 500 ms. Integer division drops
            // anything below 1 ms.
            var milliseconds = (intPart * 1000) + ((fractPart * 1000) / 0x100000000L);

            //**UTC** time
            var networkDateTime = (new DateTime(1900, 1, 1, 0, 0, 0, DateTimeKind.Utc)).AddMilliseconds((long)milliseconds);

            return networkDateTime.ToLocalTime();
        }

        /// <summary>
        /// Reverses the byte order of the low 32 bits, so 0x11223344 becomes 0x44332211; any higher
        /// bits of x are dropped.
        /// </summary>
        private static uint SwapEndianness(ulong x)
        {
            return (uint)(((x & 0x000000ff) << 24) +
                           ((x & 0x0000ff00) << 8) +
                           ((x & 0x00ff0000) >> 8) +
                           ((x & 0xff000000) >> 24));
        }


        /// <summary>
        /// Repeats Validate's install-folder lookup without the clock or key checks, and returns
        /// DateTime.MinValue when there is no user or the executable is missing.
        /// </summary>
        public DateTime GetInstalledDate()
        {
            DateTime installedDate = DateTime.MinValue;
            if (User == null)
            {
                return installedDate;
            }


            string path = System.IO.Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ProgramFilesX86), "Peltania");
            path = System.IO.Path.Combine(path, "EDS");
            path = System.IO.Path.Combine(path, "EDS.exe");


            if (System.IO.File.Exists(path) == false)
            {
                return installedDate;
            }

            System.IO.FileInfo fi = new System.IO.FileInfo(path);
            if (System.IO.Directory.Exists(fi.DirectoryName) == false)
            {
                return installedDate;
            }

            installedDate = fi.Directory.CreationTime;

            return installedDate;
        }

        /// <summary>
        /// Scrapes a hosted repository page for the upload time of a setup file. It keeps lines
        /// from the first one that contains both "class=" and "timeago" through the end of the
        /// page, then parses the first yyyy-MM-ddTHH:mm:ssZ stamp found in them. No match leaves
        /// DateTime.MinValue, and request or read errors are not caught.
        /// </summary>
        public static DateTime GetGitlabUploadedDate()
        {
            DateTime uploaded = DateTime.MinValue;
            string html = string.Empty;
            var request = (HttpWebRequest)WebRequest.Create("https://gitlab.com/example-vendor/CircuitEditor-Deploy/blob/master/setup.exe");
            using (HttpWebResponse response = (HttpWebResponse)request.GetResponse())
            {
                using (StreamReader reader = new StreamReader(response.GetResponseStream(), Encoding.UTF8))
                {
                    string str;
                    bool found = false;
                    while ((str = reader.ReadLine()) != null)
                    {
                        if (str.Contains("class=") && str.Contains("timeago"))
                        {
                            found = true;
                        }

                        if (found == true)
                        {
                            html += str;
                        }

                    }
                }
            }

            System.Text.RegularExpressions.Regex rx = new System.Text.RegularExpressions.Regex(@"[0-9]{4}[-][0-9]{2}[-][0-9]{2}[tT][0-9]{2}[:][0-9]{2}[:][0-9]{2}[zZ]");

            System.Text.RegularExpressions.Match m;
            m = rx.Match(html);
            if (m.Success)
            {
                DateTime.TryParse(m.Value, out uploaded);
            }

            return uploaded;
        }

        //Thread safe singleton implementation
        private static object syncLock = new object();
        /// <summary>
        /// Double-checked locking: the outer test skips the lock once a user exists, and the inner
        /// test stops two threads that both saw null from each building and initializing a user.
        /// </summary>
        public static LicenseUser GetUser()
        {
            if (User == null)
            {
                lock (syncLock)
                {
                    if (User == null)
                    {
                        User = new LicenseUser();
                        User.Initialize();
                    }
                }

            }

            return User;
        }
    }
}
