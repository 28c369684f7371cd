/*
 * Runs the console front end: it reads the server address and user name, logs in once, then passes
 * every typed line to the client's command parser until "exit" ends the process.
 */
using System;
using P2P.Common;


namespace P2P.Client
{
    class Program
    {
        static void Main(string[] args)
        {
            Console.Write("Input Server Address:");
            var serverIp = Console.ReadLine();
            Console.Write("Input username:");
            var userName = Console.ReadLine();
            var client = new P2PClient(serverIp);

            client.Login(userName);

            // Loops forever; only the "exit" command leaves it, through Logout.
            while (true)
            {
                string messageStr = Console.ReadLine();

                client.ParseCommand(messageStr);
            }
        }
    }
}
