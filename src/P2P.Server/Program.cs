/*
 * Runs the server until a line is read from the console, then stops it, ignoring any exception.
 */
using System;


namespace P2P.Server
{
    class Program
    {
        static void Main(string[] args)
        {
            P2PServer server = new P2PServer();

            try
            {
                server.Start();

                Console.ReadLine();
                server.Stop();
            }
            catch
            { }

        }
    }
}
