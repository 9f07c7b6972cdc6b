// Stand-in for the Pelrivex update portal: PelrivexPortal.exe <folder> <port> serves the folder
// {productId}\{version}.zip on http://127.0.0.1:{port}/ until Enter is pressed or the process is ended.
using System;
using System.Threading;

namespace PelrivexPortal
{
    public static class Program
    {
        public static void Main(string[] args)
        {
            using (PortalServer server = new PortalServer(args[0], int.Parse(args[1])))
            {
                server.Start();
                Console.WriteLine($"Portal stand-in serves {args[0]} on http://127.0.0.1:{args[1]}/ - Enter ends it");
                if (Console.ReadLine() == null)
                {
                    // no console input (started in the background): run until the process is ended
                    Thread.Sleep(Timeout.Infinite);
                }
            }
        }
    }
}
