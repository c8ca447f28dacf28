// Stand-in for the OEM service (see PipeServer.cs): serves the panel's three pipe names until
// Enter is pressed, or until it is stopped when it has no console input.
using System;
using System.Threading;

namespace QAService
{
    static class Program
    {
        static void Main()
        {
            PipeServer server = new PipeServer("QAServiceCommand", "QARMServiceCommand", "QAEventCommand");
            server.Start();
            Console.WriteLine("QAService stand-in serving QAServiceCommand, QARMServiceCommand and QAEventCommand.");
            if (Console.IsInputRedirected || Console.ReadLine() == null)
                Thread.Sleep(Timeout.Infinite);
        }
    }
}
