using System;
using System.ServiceModel;
using System.Threading;
using EMSLog;

namespace EMSLogHost
{
    /// <summary>
    /// The shortest host of the log service: DBLogService behind an ILog endpoint.
    /// </summary>
    public static class Program
    {
        /// <summary>
        /// Opens DBLogService with a BasicHttpBinding endpoint for ILog at the address.
        /// </summary>
        public static ServiceHost Open(string address)
        {
            ServiceHost host = new ServiceHost(typeof(DBLogService), new Uri(address));
            host.AddServiceEndpoint(typeof(ILog), new BasicHttpBinding(), "");
            host.Open();
            return host;
        }

        static void Main(string[] args)
        {
            string address = args.Length > 0 ? args[0] : "http://localhost:8731/EMSLog";
            ServiceHost host = Open(address);
            Console.WriteLine("EMSLog serving ILog at " + address);
            // Serves until the process is stopped.
            Thread.Sleep(Timeout.Infinite);
            GC.KeepAlive(host);
        }
    }
}
