/*
 * Measures ping round-trip time in milliseconds and returns -1 for any failure. Ping keeps its
 * result in the shared PValue. The first call measures synchronously and starts a thread-pool loop
 * that re-pings the latest Ip every five seconds. Later calls only store the new address and
 * return the cached value. PingAsync measures once and never touches the cache.
 */
using System;
using System.Threading.Tasks;
using CashRegisterApp.Common.LogManager;
using System.Threading;
using System.Net.NetworkInformation;

namespace CashRegisterApp.Common.Tools
{
    public class CheckNetwork
    {
        /// <summary>
        /// The background loop reads this field, and each Ping call replaces it, so the loop
        /// follows the most recent address.
        /// </summary>
        public static string Ip = string.Empty;

        private static bool Inited = false;

        /// <summary>
        /// Holds -1 until the first measurement finishes, and again whenever the latest measurement
        /// failed.
        /// </summary>
        public static long PValue = -1;


        public static long Ping(string ip)
        {
            Ip = ip;
            if (!Inited)
            {
                Inited = true;
                ThreadPool.QueueUserWorkItem(new WaitCallback(PingCallBack));
                // The first caller waits for a real result here. Later callers get the value the
                // loop last stored, which can be up to five seconds old.
                PValue = _Ping(ip);
            }

            return PValue;
        }

        public static void PingCallBack(object obj)
        {
            // The loop has no exit, so it holds one pool thread for the life of the process.
            while (true)
            {
                Thread.Sleep(5000);
                PValue = _Ping(Ip);
            }
        }




        public static long _Ping(string ip)
        {
            try
            {
                Ping pingSender = new Ping();
                PingReply reply = pingSender.Send(ip);
                if (reply.Status == IPStatus.Success)
                {
                    return reply.RoundtripTime;
                }
                else
                {
                    return -1;
                }
            }
            catch(Exception e)
            {
                Log.Write(LogType.ERR, "Ping", e.ToString());
                return -1;
            }
        }


        public static async Task<long> PingAsync(string ip)
        {
            try
            {
                Ping pingSender = new Ping();
                // The timeout is 1000 ms. A timed-out reply does not have Success status, so it
                // returns -1.
                PingReply reply = await pingSender.SendPingAsync(ip, 1000);
                if (reply.Status == IPStatus.Success)
                {
                    return reply.RoundtripTime;
                }
                else
                {
                    return -1;
                }
            }
            catch (Exception e)
            {
                Log.Write(LogType.ERR, "Ping", e.ToString());
                return -1;
            }
        }
    }
}
