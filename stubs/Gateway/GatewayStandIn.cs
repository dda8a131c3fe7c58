// Stand-in for the torneTec licensing gateway, a server that can't be had here (see README.md).
// It serves getServiceStatus.php and transferContainer.php on an HttpListener prefix on localhost
// and answers everything else with HTTP 404. Run: mono Gateway.exe http://localhost:8731/
using CodeMeter;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Security.Cryptography;
using System.Text;
using System.Threading;
using System.Web.Script.Serialization;
using System.Xml.Linq;
using torneTec.SessionManager.Licensing.Gateway;

namespace Gateway
{
    public static class GatewayStandIn
    {
        public static int Main(string[] args)
        {
            if (args.Length != 1)
            {
                Console.Error.WriteLine("Usage: mono Gateway.exe http://localhost:<port>/");
                return 2;
            }

            Start(args[0]);
            Console.WriteLine("Gateway stand-in serving " + args[0]);
            Thread.Sleep(Timeout.Infinite);
            return 0;
        }

        /// <summary>
        /// Starts serving on the prefix (ending in "/") until the returned listener is stopped.
        /// </summary>
        public static HttpListener Start(string prefix)
        {
            var listener = new HttpListener();
            listener.Prefixes.Add(prefix);
            listener.Start();
            string path = new Uri(prefix).AbsolutePath;

            new Thread(() =>
            {
                while (listener.IsListening)
                {
                    HttpListenerContext context;
                    try
                    {
                        context = listener.GetContext();
                    }
                    catch (HttpListenerException)
                    {
                        return;
                    }

                    Answer(context, path);
                }
            }) { IsBackground = true }.Start();

            return listener;
        }

        private static void Answer(HttpListenerContext context, string path)
        {
            object reply = null;
            string service = context.Request.Url.AbsolutePath;
            if (service == path + "getServiceStatus.php")
            {
                reply = new JsonGetServiceStatus
                {
                    ReturnMessage = Success(),
                    Result = new JsonGetServiceStatus.JsonGetServiceStatusResult
                    {
                        TicketService = true,
                        ActivationNoService = true,
                        WibuBoxInvalidationService = true,
                        torneTecLicenseGateway = true,
                    },
                };
            }
            else if (service == path + "transferContainer.php")
            {
                reply = TransferContainer(ReadForm(context.Request));
            }

            if (reply == null)
            {
                context.Response.StatusCode = 404;
            }
            else
            {
                byte[] body = Encoding.UTF8.GetBytes(new JavaScriptSerializer().Serialize(reply));
                context.Response.ContentType = "application/json; charset=utf-8";
                context.Response.OutputStream.Write(body, 0, body.Length);
            }

            context.Response.Close();
        }

        /// <summary>
        /// While the "2-" context holds product items, one update hands them to the "3-" dongle
        /// (after its own) and one takes them off the "2-" dongle; then no updates.
        /// </summary>
        private static JsonPerformDongleMigration TransferContainer(Dictionary<string, string> form)
        {
            Dongle dongle2 = ReadContext(form, "cm2_context");
            Dongle dongle3 = ReadContext(form, "cm3_context");
            if (dongle2 == null || dongle3 == null)
            {
                return new JsonPerformDongleMigration
                {
                    ReturnMessage = new JsonMessage.JsonReturnMessage
                    {
                        ReturnCode = 1,
                        ErrorText = "The context of the " + (dongle2 == null ? "source" : "target") + " dongle can't be read.",
                    },
                };
            }

            var updates = new List<JsonPerformDongleMigration.ContainerUpdate>();
            List<FirmItem> licensed = dongle2.FirmItems.Where(firmItem => firmItem.ProductItems.Count > 0).ToList();
            if (licensed.Count > 0)
            {
                var target = new Dongle { Mask = dongle3.Mask, Serial = dongle3.Serial };
                var source = new Dongle { Mask = dongle2.Mask, Serial = dongle2.Serial };
                foreach (FirmItem firmItem in licensed)
                {
                    FirmItem targetItem = dongle3.FirmItems.FirstOrDefault(item => item.FirmCode == firmItem.FirmCode) ?? new FirmItem();
                    target.FirmItems.Add(new FirmItem { FirmCode = firmItem.FirmCode, ProductItems = targetItem.ProductItems.Concat(firmItem.ProductItems).ToList() });
                    source.FirmItems.Add(new FirmItem { FirmCode = firmItem.FirmCode });
                }

                updates.Add(Update(0, target));
                updates.Add(Update(1, source));
            }

            return new JsonPerformDongleMigration
            {
                ReturnMessage = Success(),
                Result = new JsonPerformDongleMigration.JsonPerformDongleMigrationResult { ContainerUpdates = updates },
            };
        }

        private static JsonPerformDongleMigration.ContainerUpdate Update(int orderIndex, Dongle dongle)
        {
            byte[] update = Encoding.UTF8.GetBytes(dongle.ToXml("RemoteUpdate").ToString());
            using (MD5 md5 = MD5.Create())
            {
                return new JsonPerformDongleMigration.ContainerUpdate
                {
                    OrderIndex = orderIndex,
                    SerialNo = dongle.SerialText,
                    UpdateContext = Convert.ToBase64String(update),
                    Length = (uint)update.Length,
                    MD5 = string.Concat(md5.ComputeHash(update).Select(b => b.ToString("x2"))),
                };
            }
        }

        private static Dongle ReadContext(Dictionary<string, string> form, string field)
        {
            try
            {
                string context = Encoding.UTF8.GetString(Convert.FromBase64String(form[field]));
                return Dongle.FromXml(XElement.Parse(context), "RemoteContext");
            }
            catch (Exception)
            {
                return null;
            }
        }

        /// <summary>
        /// The fields of a form body; JsonCall escapes only '+' in the values.
        /// </summary>
        private static Dictionary<string, string> ReadForm(HttpListenerRequest request)
        {
            string body;
            using (var reader = new StreamReader(request.InputStream, Encoding.UTF8))
            {
                body = reader.ReadToEnd();
            }

            return body.Split('&')
                .Select(field => field.Split(new[] { '=' }, 2))
                .Where(parts => parts.Length == 2)
                .GroupBy(parts => parts[0])
                .ToDictionary(group => group.Key, group => Uri.UnescapeDataString(group.First()[1]));
        }

        private static JsonMessage.JsonReturnMessage Success()
        {
            return new JsonMessage.JsonReturnMessage { ReturnCode = 0, ErrorText = string.Empty };
        }
    }
}
