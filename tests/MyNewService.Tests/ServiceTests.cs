/*
 * Runs the service in-process as its host would and checks its HTTP answers on /login/ over
 * loopback. ServiceFixture starts one shared instance and records the port that answered; the
 * tests query it with a JSONP callback and decode the answer, the legacy form by Base64 and a
 * per-character shift, the enc=2 form by RSA with a private key file. StartService polls candidate
 * ports 30 apart until one answers, so a second instance finds the next free one. All tests sit in
 * one class because they share these ports.
 */
using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Security.Cryptography;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using Xunit;

namespace MyNewService.Tests
{
    // The service as its host drives it: OnStart, then OnStop
    public class HostedService : MyNewService
    {
        public void StartAsHost()
        {
            OnStart(new string[0]);
        }

        public void StopAsHost()
        {
            OnStop();
        }
    }

    // One service for the answer tests, on the first free port of 55550, 55580, 55610
    // (Mono counts a port in TIME_WAIT as taken, so a recent run may have pushed it on)
    public class ServiceFixture : IDisposable
    {
        public HostedService Service = new HostedService();
        public int Port;

        public ServiceFixture()
        {
            Port = ServiceTests.StartService(Service, 55550);
        }

        public void Dispose()
        {
            Service.StopAsHost();
        }
    }

    // All tests here share the ports 55550, 55580, 55610, so they stay in one class and never run at once
    public class ServiceTests : IClassFixture<ServiceFixture>
    {
        private int port_;

        public ServiceTests(ServiceFixture fixture)
        {
            port_ = fixture.Port;
        }

        // Starts the service and returns the first port from fromPort on that answers
        internal static int StartService(HostedService service, int fromPort)
        {
            service.StartAsHost();
            // Up to 100 rounds 100 ms apart; each round tries every candidate from fromPort to
            // 55610, e.g. fromPort 55580 tries 55580 and 55610.
            for (int i = 0; i < 100; i++)
            {
                for (int port = fromPort; port <= 55610; port += 30)
                {
                    // Any HTTP answer counts, even an error status, since Get is non-null whenever
                    // a response arrives.
                    if (Get(port, "?callback=cb") != null)
                    {
                        return port;
                    }
                }
                Thread.Sleep(100);
            }
            throw new TimeoutException("the service does not answer");
        }

        // The response's status and body; null when nothing answers
        private static Tuple<int, string> Get(int port, string query)
        {
            HttpWebRequest request = (HttpWebRequest)WebRequest.Create("http://127.0.0.1:" + port + "/login/" + query);
            // Bounds each attempt, so a port that accepts but never answers costs at most about
            // five seconds per try.
            request.Timeout = 5000;
            try
            {
                using (HttpWebResponse response = (HttpWebResponse)request.GetResponse())
                using (StreamReader reader = new StreamReader(response.GetResponseStream()))
                {
                    return Tuple.Create((int)response.StatusCode, reader.ReadToEnd());
                }
            }
            catch (WebException e)
            {
                // An error status such as 404 comes as a WebException carrying the response; a
                // refused connection or a timeout carries none and gives null.
                HttpWebResponse response = e.Response as HttpWebResponse;
                return response == null ? null : Tuple.Create((int)response.StatusCode, "");
            }
        }

        private static string Payload(string body)
        {
            Match match = Regex.Match(body, "^cb\\(\"(.*)\"\\);$");
            Assert.True(match.Success, body);
            return match.Groups[1].Value;
        }

        // Base64, then every character but the last raised by the last (the seed 1-7)
        private static string[] LegacyFields(string body)
        {
            string input = Encoding.UTF8.GetString(Convert.FromBase64String(Payload(body)));
            // The seed character itself is kept as is; e.g. with seed 3 an encoded 'a' decodes to
            // 'd'.
            int seed = input[input.Length - 1] - '0';
            Assert.InRange(seed, 1, 7);
            StringBuilder decoded = new StringBuilder();
            for (int i = 0; i < input.Length - 1; i++)
            {
                decoded.Append((char)(input[i] + seed));
            }
            decoded.Append(input[input.Length - 1]);
            // A field containing '$' would split into two here.
            return decoded.ToString().Split('$');
        }

        private static string MD5Hex(string input)
        {
            using (MD5 md5 = MD5.Create())
            {
                // BitConverter gives uppercase hex with dashes; removing them gives the
                // 32-character form of Fingerprint.ComputeMD5.
                return BitConverter.ToString(md5.ComputeHash(Encoding.UTF8.GetBytes(input))).Replace("-", "");
            }
        }

        [Fact]
        public void TakenPortMovesToNextAndStopEndsListening()
        {
            // The fixture's service holds its port: a second one moves on by 30
            HostedService service = new HostedService();
            // Starting at port_ + 30 skips the fixture's port; if the fixture holds 55610, no
            // candidate remains and StartService times out.
            int port = StartService(service, port_ + 30);
            Assert.Equal(port_ + 30, port);
            Assert.Equal(200, Get(port, "?callback=cb").Item1);
            service.StopAsHost();
            // Once stopped, nothing accepts on that port, so Get gives null rather than a status.
            Assert.Null(Get(port, "?callback=cb"));
            Assert.Equal(200, Get(port_, "?callback=cb").Item1);
            string log = File.ReadAllText(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "log.txt"));
            Assert.Contains("【MyNewService】:9", log);
        }

        [Fact]
        public void LegacyAnswerDecodesToFingerprintFields()
        {
            string[] fields = LegacyFields(Get(port_, "?callback=cb").Item2);
            Assert.Equal(8, fields.Length);
            Assert.Equal(MD5Hex(fields[1] + fields[2] + fields[3]), fields[0]);
            Assert.Equal("2.3.0", fields[4]);
            // The seed follows the time's seconds, e.g. second 45 gives 45 % 7 + 1 = 4.
            Assert.Equal(DateTime.Parse(fields[6]).Second % 7 + 1, int.Parse(fields[7]));
        }

        [Fact]
        public void LegacyAnswerListsFingerprintsOfEarlierReleases()
        {
            string[] fields = LegacyFields(Get(port_, "?callback=cb").Item2);
            // Given Fingerprint2_2_0 hashes MAC then processor id and Fingerprint2_1_1 processor
            // id then disk serial, fields 1, 2 and 3 are MAC, disk serial and processor id; the
            // list is compared as exact JSON text.
            string expected = "[{\"fingerprint\":\"" + MD5Hex(fields[1] + fields[3]) + "\",\"version\":\"2.2.0\"},"
                + "{\"fingerprint\":\"" + MD5Hex(fields[3] + fields[2]) + "\",\"version\":\"2.1.1\"}]";
            Assert.Equal(expected, fields[5]);
        }

        [Fact]
        public void Enc2AnswerDecryptsWithPrivateKey()
        {
            string[] legacy = LegacyFields(Get(port_, "?callback=cb").Item2);
            string body = Get(port_, "?callback=cb&enc=2").Item2;
            using (RSACryptoServiceProvider rsa = new RSACryptoServiceProvider())
            {
                rsa.FromXmlString(File.ReadAllText(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "private-key.xml")));
                // false selects PKCS#1 v1.5 padding, so decryption works only if the service
                // encrypted with that padding and the file holds the private half of RsaUtil's
                // key.
                string[] fields = Encoding.UTF8.GetString(rsa.Decrypt(Convert.FromBase64String(Payload(body)), false)).Split('$');
                Assert.Equal(3, fields.Length);
                Assert.Equal(legacy[0], fields[0]);
                Assert.Equal("2.3.0", fields[1]);
                // The time is compared with UtcNow and must lie within a minute either way;
                // Duration makes the difference absolute.
                Assert.True((DateTime.UtcNow - DateTime.Parse(fields[2])).Duration() < TimeSpan.FromMinutes(1), fields[2]);
            }
        }

        [Fact]
        public void BadCallbackGets404AndServiceGoesOn()
        {
            // No callback and a callback containing parentheses both get 404, and the service must
            // still answer afterwards.
            Assert.Equal(404, Get(port_, "").Item1);
            Assert.Equal(404, Get(port_, "?callback=alert(1)").Item1);
            Assert.Equal(200, Get(port_, "?callback=cb").Item1);
            // Clients that send their request and reset the connection before the answer
            for (int i = 0; i < 10; i++)
            {
                using (Socket socket = new Socket(AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.Tcp))
                {
                    // Linger on with a zero timeout makes Dispose send a TCP reset instead of a
                    // normal close, so the peer vanishes before the service can answer.
                    socket.LingerState = new LingerOption(true, 0);
                    socket.Connect("127.0.0.1", port_);
                    socket.Send(Encoding.ASCII.GetBytes("GET /login/?callback=cb HTTP/1.1\r\nHost: x\r\n\r\n"));
                }
            }
            // Let the service take those requests before the next one
            Thread.Sleep(500);
            // The service must still answer after those reset connections.
            Assert.Equal(200, Get(port_, "?callback=cb").Item1);
        }
    }
}
