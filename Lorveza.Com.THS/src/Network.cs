/*
 * Tracks whether the device can reach the network, through the single shared instance Current. It
 * combines Xamarin.Essentials connectivity events, a platform INetworkStatus service and live HTTP
 * probes. The constructor subscribes to both event sources, and those handlers keep Access,
 * IsNetworkAvailable, profiles and isAvailable current. IsAvailable answers from the cached
 * isAvailable flag and refreshes it through CheckNetworkStatus and CheckConnection only when more
 * than a second has passed since App.DateTimeNetConnectionLastChecked, a timestamp also written by
 * the status handler. The other members make their own requests to report reachability or the
 * device's public IPv4 and IPv6 addresses.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Net.Sockets;
using System.Text;
using System.Threading.Tasks;
using Lorveza.Com.THS.Constants;
using Lorveza.Com.THS.Enums;
using Lorveza.Com.THS.Interface;
using Lorveza.Com.THS.Models;
using Xamarin.Essentials;
using Xamarin.Forms;

namespace Lorveza.Com.THS
{
    public class Network
    {
        /// <summary>
        /// Seeded from Connectivity when the instance is created, and afterwards replaced only by
        /// Connectivity_ConnectivityChanged.
        /// </summary>
        public NetworkAccess Access { get; private set; } = Connectivity.NetworkAccess;

        /// <summary>
        /// True only for full internet access; local or constrained access counts as unavailable.
        /// </summary>
        public bool IsNetworkAvailable { get; private set; } = Connectivity.NetworkAccess == NetworkAccess.Internet;


        const int Whois_Server_Default_PortNumber = 43;


        const string Domain_Record_Type = "domain";
        const string DotCom_Whois_Server = "whois.verisign-grs.com";
        /// <summary>
        /// Cached result read by IsAvailable and written by CheckNetworkStatus and by the platform
        /// status handler; it stays false until one of them runs.
        /// </summary>
        bool isAvailable = false;


        /// <summary>
        /// Snapshot of the active connection types, read by IsWiFi and replaced on each
        /// connectivity change.
        /// </summary>
        IEnumerable<ConnectionProfile> profiles = Connectivity.ConnectionProfiles;


        /// <summary>
        /// Private, so Current is the only instance. An INetworkStatus implementation must be
        /// registered with DependencyService before Current is first used, because the constructor
        /// subscribes to it.
        /// </summary>
        private Network()
        {
            Connectivity.ConnectivityChanged += Connectivity_ConnectivityChanged;
            DependencyService.Get<INetworkStatus>().NetworkStatusChanged += Network_NetworkStatusChanged;
        }


        public static Network Current = new Network();

        public bool IsWiFi => profiles.Contains(ConnectionProfile.WiFi);

        /// <summary>
        /// For example, if the last check was 1.5 s ago, a new probe runs and its result is
        /// returned. If it was 0.4 s ago, the cached flag is returned with no request.
        /// </summary>
        public async Task<bool> IsAvailable()
        {
            // Both sides are UTC, because every writer of the timestamp stores UTC.
            if ((DateTime.Now.ToUniversalTime() - App.DateTimeNetConnectionLastChecked).TotalMilliseconds > 1000)
            {
                await CheckNetworkStatus();
            }
            return isAvailable;
        }


        /// <summary>
        /// Returns false for a null or failed command. It returns true only when the command
        /// succeeds and its ReturnInteger equals the expected code.
        /// </summary>
        public async Task<bool> IsInternetAvailable()
        {
            
            ApiCommand currentCommand = await CustomCommands.Instance.CheckForInternetAccess(191);
            if( currentCommand == null || currentCommand.IsSuccess == false)
            {
                return false;
            }
            return currentCommand.ReturnInteger == 21201;
        }

        /// <summary>
        /// Replaces all three connectivity values from the event, so IsWiFi and IsNetworkAvailable
        /// reflect the latest change.
        /// </summary>
        public void Connectivity_ConnectivityChanged(object sender, ConnectivityChangedEventArgs e)
        {
            profiles = e.ConnectionProfiles;
            IsNetworkAvailable = e.NetworkAccess == NetworkAccess.Internet;
            Access = e.NetworkAccess;
        }



        /// <summary>
        /// Any state other than None marks the network available without a probe. It also stamps
        /// the check time, so IsAvailable trusts this value for the next second.
        /// </summary>
        void Network_NetworkStatusChanged(object sender, NetworkState e)
        {
            isAvailable = e == NetworkState.None ? false : true;
            App.DateTimeNetConnectionLastChecked = DateTime.Now.ToUniversalTime();
        }



        /// <summary>
        /// Sends a WHOIS query over TCP and reads the reply to its end. The result reports only
        /// whether the exchange completed: false if connecting, writing or reading throws.
        /// </summary>
        private /*static*/ bool Lookup(string domainName)
        {
            using (var tcpclient = new TcpClient())
            {
                try
                {

                    tcpclient.Connect(DotCom_Whois_Server, Whois_Server_Default_PortNumber);

                    // The query is the record type, a space and the name, ended by CRLF, for
                    // example "domain example.com\r\n".
                    var domain = $"{Domain_Record_Type} {domainName}\r\n";

                    byte[] data = Encoding.ASCII.GetBytes(domain.ToCharArray());

                    tcpclient.GetStream().Write(data, 0, data.Length);

                    var sr = new System.IO.StreamReader(tcpclient.GetStream(), Encoding.ASCII);

                    string strLine = "";
                    List<string> listLines = new List<string>();
                    // ReadLine returns null once the server closes the connection, which ends the
                    // loop.
                    while ((strLine = sr.ReadLine()) != null)
                    {
                        listLines.Add(strLine);
                    }
                    tcpclient.Close();

                    return true;
                
                }
                catch (Exception ex)
                {

                }

                return false;
            }
        }

        /// <summary>
        /// The time is stamped before the probe starts, so IsAvailable calls during the next second
        /// return the cached flag instead of starting another probe.
        /// </summary>
        private async Task CheckNetworkStatus()
        {
            App.DateTimeNetConnectionLastChecked = DateTime.Now.ToUniversalTime();

            // When the platform reports no network, the HTTP probe is skipped and the flag is set
            // to false directly.
            if (DependencyService.Get<INetworkStatus>().NetState == NetworkState.None)
            {
                isAvailable = false;
            }
            else
            {
                isAvailable = await CheckConnection();
            }
        }

        /// <summary>
        /// Succeeds if the URL can be opened for reading. The opened stream is disposed at once,
        /// and any exception gives false.
        /// </summary>
        private async Task<bool> HasConnection(string url = "http://www.google.com")
        {

            try
            {
              using (var client = new WebClient())
                using (await client.OpenReadTaskAsync(url))
                    return true;
            }
            catch (Exception ex)
            {
                return false;
            }
        }
        /// <summary>
        /// Returns true only for a reply of 200. Failures are counted toward the alert below, and
        /// the method returns false after any exception.
        /// </summary>
        private async Task<bool> CheckConnection(string url = "https://www.google.com")
        {
            try
            {
                var myRequest = (HttpWebRequest)WebRequest.Create(url);

                myRequest.Timeout = 5000;
                using var response = (HttpWebResponse)await myRequest.GetResponseAsync();

                var statusCode = (int)response.StatusCode;
                // Success codes other than 200 return false without counting a failure.
                // HttpWebRequest raises error statuses as WebException, so those reach the
                // counting branch.
                if (statusCode == 200)
                {
                    return true;
                }

                return false;
            }
            catch (WebException ex)
            {
                // The alert can show only once the count passes 7, and at most once per 30
                // minutes. For example, at count 7 the next failure makes it 8; if the last prompt
                // was 31 minutes ago, the alert shows and the count resets to 0. Otherwise the
                // count keeps growing until 30 minutes have passed.
                App.Instance.NetProblemEventCount++;
                if (App.Instance.NetProblemEventCount > 7)
                {
                    if ((DateTime.Now.ToUniversalTime() - App.DateTimeNetProblemLastPrompted).TotalMinutes > 30)
                    {
                        // DisplayAlert completes when the user dismisses it, so the timestamp and
                        // count are reset only after that.
                        await Xamarin.Forms.Application.Current.MainPage.DisplayAlert(Strings.AppStrings.AppName, Strings.AppStrings.InternetConnectionProblem, Strings.AppStrings.OK);
                        App.DateTimeNetProblemLastPrompted = DateTime.Now.ToUniversalTime();
                        App.Instance.NetProblemEventCount = 0;
                    }
                }
            }
            catch (Exception exm)
            {
                // Same counting and throttling as the WebException branch, applied to any other
                // exception.
                App.Instance.NetProblemEventCount++;
                if (App.Instance.NetProblemEventCount > 7)
                {
                    if ((DateTime.Now.ToUniversalTime() - App.DateTimeNetProblemLastPrompted).TotalMinutes > 30)
                    {
                        await Xamarin.Forms.Application.Current.MainPage.DisplayAlert(Strings.AppStrings.AppName, Strings.AppStrings.InternetConnectionProblem, Strings.AppStrings.OK);
                        App.DateTimeNetProblemLastPrompted = DateTime.Now.ToUniversalTime();
                        App.Instance.NetProblemEventCount = 0;
                    }
                }
            }

            return false;
        }



        /// <summary>
        /// Blocking call that makes two synchronous requests of up to 5 s each, the second through
        /// GetIPv4Address.
        /// </summary>
        public bool CanPingInternet
        {
            // The first response only has to arrive. True also needs GetIPv4Address to return a
            // non-empty body, and an exception from either request gives false.
            get
            {
                try
                {
                    HttpWebRequest myRequest = (HttpWebRequest)WebRequest.Create(CONSTANT.PingUrl);
                    myRequest.KeepAlive = false;
                    myRequest.Timeout = 5000;
                    using (var response = (HttpWebResponse)myRequest.GetResponse())
                    {
                        return !string.IsNullOrEmpty(GetIPv4Address());
                    }
                }
                catch (Exception)
                {
                    return false;
                }

            }
        }

        /// <summary>
        /// Static and blocking. True when PingUrl answers with a success status within timeoutMs;
        /// an error status, a timeout or any other exception gives false.
        /// </summary>
        public static bool CheckForInternetConnection(int timeoutMs = 10000)
        {
            try
            {
                HttpWebRequest myRequest = (HttpWebRequest)WebRequest.Create(CONSTANT.PingUrl);
                myRequest.KeepAlive = false;
                myRequest.Timeout = timeoutMs;
                using (var response = (HttpWebResponse)myRequest.GetResponse())
                {
                    return true;
                }
            }
            catch
            {
                return false;
            }
        }

        /// <summary>
        /// Shape of the JSON returned by the address services. Newtonsoft matches the key ip to Ip
        /// without regard to case.
        /// </summary>
        internal class IpResult
        {
            public string Ip { get; set; }
        }

        /// <summary>
        /// A network failure returns an empty string. The HTTP status is not inspected, so any body
        /// received goes to the deserializer.
        /// </summary>
        public async Task<string> GetIPv6Address()
        {
            using HttpClient hc = new HttpClient();
            string result;
            try
            {
                var response = await hc.GetAsync("https://api6.ipify.org/?format=json");

                result = await response.Content.ReadAsStringAsync();
            }
            catch (Exception ex1)
            {
                return string.Empty;
            }

            var ipResult = Newtonsoft.Json.JsonConvert.DeserializeObject<IpResult>(result);
            return ipResult.Ip;
        }

        /// <summary>
        /// Returns the raw PingUrl body as the address and blocks for up to 5 s. Unlike the async
        /// versions it has no catch, so failures reach the caller.
        /// </summary>
        public string GetIPv4Address()
        {
            HttpWebRequest myRequest = (HttpWebRequest)WebRequest.Create(CONSTANT.PingUrl);
            myRequest.KeepAlive = false;
            myRequest.Timeout = 5000;

            string responseFromServer = string.Empty;
            using (HttpWebResponse response = (HttpWebResponse)myRequest.GetResponse())
            using (Stream dataStream = response.GetResponseStream())
            // Open the stream using a StreamReader for easy access.  
            using (StreamReader reader = new StreamReader(dataStream, System.Text.Encoding.UTF8))
            {
                // Read the content.  
                responseFromServer = reader.ReadToEnd();
            }

            return responseFromServer;
        }

        /// <summary>
        /// Same flow as GetIPv6Address, against the IPv4 endpoint.
        /// </summary>
        public async Task<string> GetIPv4AddressAsync()
        {
            using HttpClient hc = new HttpClient();
            string result;
            try
            {
                var response = await hc.GetAsync("https://api.ipify.org/?format=json");

                result = await response.Content.ReadAsStringAsync();
            }
            catch (Exception ex1)
            {
                return string.Empty;
            }

            var ipResult = Newtonsoft.Json.JsonConvert.DeserializeObject<IpResult>(result);
            return ipResult.Ip;
        }
    }
}
