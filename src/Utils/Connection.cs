/*
 * Holds a sticky proxy code and builds HttpClient instances with a per-request timeout.
 */
using System;
using System.Net.Http;

namespace Launcher.Utils
{
    public static class Connection
    {
        private static int useProxyCode = 0;

        public static void SetProxyCode(int code)
        {
            // Once the code is -1 it stays -1; any later code is ignored.
            useProxyCode = useProxyCode == -1 ? -1 : code;
        }

        public static int GetProxyCode()
        {
            return useProxyCode;
        }

        public static bool NeedProxy()
        {
            return false;
        }

        /// <summary>
        /// Returns a new client on each call, with the timeout in seconds.
        /// </summary>
        public static HttpClient RequestHandler(int timeout = 10)
        {
            return new HttpClient() { Timeout = TimeSpan.FromSeconds(timeout) };
        }
    }
}
