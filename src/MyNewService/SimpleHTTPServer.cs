/*
 * Serves a JSONP endpoint under /login/ that returns this machine's fingerprint data. The
 * constructor picks a free port from a short list and starts a thread running Listen. That thread
 * first creates the Services, Fingerprint and Versions singletons and then handles requests one at
 * a time. Process checks the callback name and uses the enc query value to choose between two
 * payloads: JSONP shifts characters and Base64-encodes them, while JSONP2 RSA-encrypts a shorter
 * one.
 */
using System;
using System.IO;
using System.Net;
using System.Net.NetworkInformation;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;

namespace MyNewService
{
    class SimpleHTTPServer
    {
        private Thread ServerThread_;
        private HttpListener Listener_;
        private int Port_;

        public int Port
        {
            get { return Port_; }
        }
        // Constructor
        public SimpleHTTPServer()
        {
            Initialize();
        }

        public void Stop()
        {
            ServerThread_.Abort();
            // 监听线程可能尚未创建监听器
            if (Listener_ != null)
            {
                // Stopping the listener also makes a blocked GetContext throw, which ends the loop
                // in Listen.
                Listener_.Stop();
            }
        }

        private void Listen()
        {
            // The singletons are created on this thread before the listener starts, so no request
            // is served until the WMI check, fingerprint and version JSON are done.
            Log.LogInfo("=========================【NEW_VERSION_】:【" + Versions.NEW_VERSION_ + "】=========================");

            // 初始化Windows服务自启动
            Services.Singleton();
            // 生成指纹
            Fingerprint.Singleton();
            // 生成versions list json
            Versions.Singleton();

            try
            {
                // If the listener cannot start, the error is logged and this thread ends, leaving
                // the service running with no server.
                Listener_ = new HttpListener();
                // "*"监听所有ip
                Listener_.Prefixes.Add("http://*:" + Port_ + "/login/");
                // 客户端提前断开时写响应的异常不抛出,以免退出监听
                Listener_.IgnoreWriteExceptions = true;
                // 启动监听器
                Listener_.Start();
            }
            catch (Exception e)
            {
                Log.LogInfo("[HttpListener Exception_]:" + e.ToString());
                return;
            }

            // Requests are handled synchronously on this single thread, so a slow response delays
            // the next one. Any exception, including the one caused by Listener_.Stop, ends the
            // loop for good.
            do
            {
                try
                {
                    // 获取返回的信息
                    HttpListenerContext context = Listener_.GetContext();
                    // 当接收到来自客户端的连接请求时处理响应
                    Process(context);
                }
                catch (Exception)
                {
                    // 引发异常,退出监听
                    break;
                }
            }
            while (true);
        }

        private void Process(HttpListenerContext context)
        {
            try
            {
                string callback = context.Request.QueryString["callback"];
                // A missing callback, or one that is not a dotted identifier, gets a 404 with an
                // empty body.
                if (String.IsNullOrEmpty(callback) || !IsValidCallbackName(callback))
                {
                    context.Response.StatusCode = 404;
                }
                else
                {
                    context.Response.ContentType = "application/x-javascript";
                    context.Response.AddHeader("Date", DateTime.Now.ToString("r"));
                    // 加密方式
                    string encType = context.Request.QueryString["enc"];
                    // enc=2时走新版本
                    bool bEnc = !String.IsNullOrEmpty(encType) && encType == "2";
                    // Only enc=2 selects the RSA form; any other or absent value gets the shifted
                    // Base64 form.
                    string responseString = bEnc ? JSONP2(callback) : JSONP(callback);
                    byte[] buffer = Encoding.UTF8.GetBytes(responseString);

                    context.Response.StatusCode = 200;
                    // The length is the UTF-8 byte count, which differs from the character count
                    // once non-ASCII text appears.
                    context.Response.ContentLength64 = buffer.Length;
                    Stream output = context.Response.OutputStream;
                    output.Write(buffer, 0, buffer.Length);

                    context.Response.OutputStream.Flush();
                }
            }
            catch (Exception)
            {
                context.Response.StatusCode = 500;
            }

            // Closing the output stream ends the response in every case, including 404 and 500.
            context.Response.OutputStream.Close();
        }

        private void Initialize()
        {
            try
            {
                Log.LogInfo("=========================【SimpleHTTPServer Initialize】=========================");

                int port = 55550;
                Log.LogInfo("=========================【SimpleHTTPServer】:1=========================");

                // The candidates are 55550, 55580, 55610 and 55640. The loop tests only the first
                // three, so if all of them are taken the port becomes 55640 without a check.
                while ((port < 55640) && !CheckPortAvailability(port))
                {
                    port += 30;
                    Log.LogInfo("=========================【SimpleHTTPServer】:2=========================");
                }
                Log.LogInfo("=========================【SimpleHTTPServer】:3=========================");

                Port_ = port;
                Log.LogInfo("=========================【SimpleHTTPServer】:4=========================");

                Log.LogInfo("[Port_]:" + Port_);

                ServerThread_ = new Thread(new ThreadStart(Listen));
                Log.LogInfo("=========================【SimpleHTTPServer】:5=========================");
                ServerThread_.Start();
                Log.LogInfo("=========================【SimpleHTTPServer】:6=========================");
            }
            catch (Exception e)
            {
                Log.LogInfo("[SimpleHTTPServer Exception_]:" + e.ToString());
            }
        }

        private string JSONP(string callback)
        {
            // 最终加密后返回的字符串
            StringBuilder innerResult = new StringBuilder();
            innerResult.Append(callback);
            innerResult.Append("(\"");  // ("

            // 色子 (1, 2, 3, 4, 5, 6, 7)
            // 原始数据 input
            StringBuilder input = new StringBuilder();

            // The payload fields, separated by '$', are the ToMD5 value, MAC address, disk serial,
            // processor ID, current version, the version JSON and the UTC time. The time's text
            // form follows the thread's culture.
            input.Append(Fingerprint.Singleton().ToMD5());
            input.Append('$');
            input.Append(Fingerprint.Singleton().ToNetworkAdapterMACAddress());
            input.Append('$');
            input.Append(Fingerprint.Singleton().ToDiskDriveSerialNumber());
            input.Append('$');
            input.Append(Fingerprint.Singleton().ToProcessorId());
            input.Append('$');
            input.Append(Versions.NEW_VERSION_);
            input.Append('$');
            input.Append(Versions.Singleton().GetJson());
            input.Append('$');
	        DateTime datetime = DateTime.UtcNow;
            input.Append(datetime.ToString());

            // 色子取值 (1-7)
            int seed = datetime.Second % 7 + 1;
            char c = (char)('0' + seed);
            input.Append('$');
            input.Append(c);

            // Every character except the final seed digit is lowered by seed, for example 'a' (97)
            // becomes ']' (93) when the seed is 4. The last character thus stays readable as the
            // shift to undo.
            for (int i = 0; i < input.Length - 1; i++)
            {
                input[i] = (char)(input[i] - seed);
            }
            innerResult.Append(EncodeUsingBase64(input.ToString()));
            innerResult.Append("\");");	// ");"
            return innerResult.ToString();
        }

        private string JSONP2(string callback)
        {
            // 最终加密后返回的字符串
            StringBuilder innerResult = new StringBuilder();
            innerResult.Append(callback);
            innerResult.Append("(\"");  // ("

            // 原始数据 input
            StringBuilder input = new StringBuilder();

            // This payload is shorter than JSONP's: the ToMD5 value, version and UTC time joined
            // by '$', then RSA-encrypted and Base64-encoded.
            input.Append(Fingerprint.Singleton().ToMD5());
            input.Append('$');
            input.Append(Versions.NEW_VERSION_);
            input.Append('$');
            DateTime datetime = DateTime.UtcNow;
            input.Append(datetime.ToString());
            string encrypt = EncryptUsingRSA(input.ToString());

            innerResult.Append(encrypt);
            innerResult.Append("\");");	// ");"
            return innerResult.ToString();
        }

        private static bool IsValidCallbackName(string callback)
        {
            // Accepts dot-separated JavaScript-style identifiers: "cb" and "app.done_1" pass,
            // while "1cb", "a..b" and anything with parentheses fail.
            return Regex.IsMatch(callback, @"^[A-Za-z_$][A-Za-z0-9_$]*(\.[A-Za-z_$][A-Za-z0-9_$]*)*$");
        }

        private static string EncodeUsingBase64(string input)
        {
            byte[] inputBytes = Encoding.UTF8.GetBytes(input);
            return Convert.ToBase64String(inputBytes);
        }

        private static string EncryptUsingRSA(string input)
        {
            byte[] inputBytes = Encoding.UTF8.GetBytes(input);
            byte[] encryptedBytes = RsaUtil.RSAEncrypt(inputBytes, false);
            return Convert.ToBase64String(encryptedBytes);
        }

        /// <summary>
        /// A port counts as taken if any active TCP listener on any local address uses it; UDP and
        /// outgoing connections are not considered.
        /// </summary>
        private static bool CheckPortAvailability(int port)
        {
            IPGlobalProperties properties = IPGlobalProperties.GetIPGlobalProperties();
            // getActiveTcpListeners get all listen in.
            IPEndPoint[] ips = properties.GetActiveTcpListeners();
            foreach (IPEndPoint ip in ips)
            {
                if (ip.Port == port)
                {
                    return false;
                }
            }

            return true;
        }
    }
}
