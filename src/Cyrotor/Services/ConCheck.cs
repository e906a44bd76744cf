using System;
using System.Net.Http;
using System.Threading.Tasks;

namespace Cyrotor.Services
{
    /// <summary>
    /// Checks that the API at RestService.RoutePrefix answers. The message texts are set by the
    /// app from its resources.
    /// </summary>
    public class ConCheck
    {
        public static string MSG_CHECKING_NET = "Checking the network connection...";
        public static string MSG_BAD_SERVER_ADDRESS = "The server address is not valid.";
        public static string MSG_NOT_CONNECTED = "Not connected to the network.";
        public static string MSG_NET_CHECK_OK = "Network check OK.";
        public static string MSG_NET_CHECK_TIMED_OUT = "The network check timed out.";

        public bool result;
        public string msg;

        public ConCheck()
        {
            result = false;
            msg = MSG_CHECKING_NET;
        }

        /// <summary>
        /// Asks the server for the crew's members. result is true only when that call succeeds;
        /// msg tells the outcome, with the reason when the server could not be used.
        /// </summary>
        public static async Task<ConCheck> DoFullConnectivityCheckAsync(int crewID, string parms = "")
        {
            var conCheck = new ConCheck();

            if (!IsValidServerAddress(RestService.RoutePrefix))
            {
                conCheck.msg = MSG_BAD_SERVER_ADDRESS;
                return conCheck;
            }

            try
            {
                await RestService.GetREST(string.Format("CIS_Crewmembers/{0}", crewID), parms);
                conCheck.result = true;
                conCheck.msg = MSG_NET_CHECK_OK;
            }
            catch (TimeoutException)
            {
                conCheck.msg = MSG_NET_CHECK_TIMED_OUT;
            }
            catch (Exception ex)
            {
                conCheck.msg = MSG_NOT_CONNECTED + "\r\n" + ex.Message;
            }
            return conCheck;
        }

        /// <summary>
        /// True when the server at RoutePrefix answers at all, whatever the status.
        /// </summary>
        public static async Task<bool> AreWeConnected()
        {
            if (!IsValidServerAddress(RestService.RoutePrefix))
                return false;

            try
            {
                using (HttpResponseMessage response = await RestService.SendAsync(HttpMethod.Get, RestService.RoutePrefix))
                {
                    return true;
                }
            }
            catch (Exception)
            {
                return false;
            }
        }

        private static bool IsValidServerAddress(string address)
        {
            Uri uri;
            return Uri.TryCreate(address, UriKind.Absolute, out uri)
                && ((uri.Scheme == Uri.UriSchemeHttp) || (uri.Scheme == Uri.UriSchemeHttps));
        }
    }
}
