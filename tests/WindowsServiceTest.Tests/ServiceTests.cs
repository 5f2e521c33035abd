/*
 * These tests play both ends of the code under test: a loopback TCP listener on port 5084 stands
 * in for the reader device, and a UDP socket on the configured SocketPort catches what is sent.
 * Test A calls Query.QueryAndSend directly, first with no reader listening and then with one. Test
 * B runs the service through Host for several ticks and then stops it. Each received datagram is
 * checked against an EPC, a timestamp and an antenna port.
 */
using OctaneSdkExamples;
using System;
using System.Collections.Generic;
using System.Configuration;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading.Tasks;
using Xunit;
using Xunit.Abstractions;
using Xunit.Sdk;

namespace WindowsServiceTest.Tests
{
    /// <summary>Runs the tests by name: OnStop closes the one socket that every test sends through.</summary>
    public class ByName : ITestCaseOrderer
    {
        /// <summary>
        /// The A_ and B_ prefixes on the test names are what put A before B.
        /// </summary>
        public IEnumerable<T> OrderTestCases<T>(IEnumerable<T> testCases) where T : ITestCase
        {
            return testCases.OrderBy(c => c.TestMethod.Method.Name);
        }
    }

    [TestCaseOrderer("WindowsServiceTest.Tests.ByName", "WindowsServiceTest.Tests")]
    public class ServiceTests
    {
        /// <summary>
        /// Subclasses the service only to reach its OnStart and OnStop; Start passes null as the
        /// arguments.
        /// </summary>
        class Host : ServiceTest
        {
            public void Start() { OnStart(null); }
            public void Halt() { OnStop(); }
        }

        /// <summary>Plays the reader device: every connection gets the field's lines, then is closed.</summary>
        static TcpListener Reader(string field)
        {
            // The stub's Connect dials this fixed port, and only one listener can hold it, so each
            // test stops its listener in a finally block.
            TcpListener listener = new TcpListener(IPAddress.Loopback, 5084);
            listener.Start();
            Task.Run(() =>
            {
                // The loop ends only when listener.Stop makes AcceptTcpClient throw, which faults
                // this task without anyone observing it.
                while (true)
                    using (TcpClient client = listener.AcceptTcpClient())
                    using (StreamWriter writer = new StreamWriter(client.GetStream()))
                        writer.Write(field);
            });
            return listener;
        }

        static UdpClient Server()
        {
            UdpClient server = new UdpClient(new IPEndPoint(IPAddress.Loopback, int.Parse(ConfigurationManager.AppSettings["SocketPort"])));
            // Receive then throws SocketException after 5 seconds instead of blocking forever when
            // nothing is sent.
            server.Client.ReceiveTimeout = 5000;
            return server;
        }

        static string Receive(UdpClient server)
        {
            IPEndPoint from = null;
            return Encoding.Default.GetString(server.Receive(ref from));
        }

        [Fact]
        public void A_QueryAndSend_without_reader_sends_nothing_then_sends_once_it_is_back()
        {
            using (UdpClient server = Server())
            {
                // A shorter wait is enough here, because no datagram is expected.
                server.Client.ReceiveTimeout = 1000;
                // With nothing listening on 5084, Connect throws, and the test requires
                // QueryAndSend to return anyway without sending.
                new Query().QueryAndSend();
                Assert.Throws<SocketException>(() => Receive(server));

                // A single tag, E1 on port 4; only the EPC prefix of the message is checked.
                TcpListener reader = Reader("E1 4\n");
                try
                {
                    new Query().QueryAndSend();
                    Assert.StartsWith("E1:", Receive(server));
                }
                finally { reader.Stop(); }
            }
        }

        [Fact]
        public void B_Service_sends_each_distinct_epc_on_every_tick_and_closes_the_socket_on_stop()
        {
            using (UdpClient server = Server())
            {
                // E1 is seen at ports 1 and 2, yet the expected messages carry 1, the port from
                // its first line.
                TcpListener reader = Reader("E1 1\nE2 1\nE1 2\n");
                Host service = new Host();
                try
                {
                    service.Start();
                    // Four datagrams cover two ticks of two distinct EPCs each.
                    string[] sent = Enumerable.Range(0, 4).Select(i => Receive(server)).ToArray();
                    // The pattern matches a date and time in the form yyyy-MM-dd HH:mm:ss, set
                    // between colons after the EPC and before the port.
                    string time = @":\d{4}-\d{2}-\d{2} \d{2}:\d{2}:\d{2}:";
                    Assert.Matches("^E1" + time + "1$", sent[0]);
                    Assert.Matches("^E2" + time + "1$", sent[1]);
                    Assert.Matches("^E1" + time + "1$", sent[2]);
                    Assert.Matches("^E2" + time + "1$", sent[3]);
                }
                finally { reader.Stop(); }
                service.Halt();
                // After Halt, the shared socket must be disposed, so sending on it throws.
                Assert.Throws<ObjectDisposedException>(() => ClientSocket.Instance.clientSocket.Send(new byte[1]));
            }
        }
    }
}
