// Stand-in for the cloud API server: starts cloudserver and serves until it is stopped.
using System;
using System.Threading;

namespace cloud
{
    class Program
    {
        static void Main(string[] args)
        {
            if (args.Length != 2)
            {
                Console.Error.WriteLine("usage: cloud PREFIX DATAFILE   (e.g. cloud http://127.0.0.1:8080/ accounts.json)");
                Environment.Exit(2);
            }
            new cloudserver(args[0], args[1]).start();
            Console.WriteLine("cloud stand-in listening on " + args[0]);
            Thread.Sleep(Timeout.Infinite);
        }
    }
}
