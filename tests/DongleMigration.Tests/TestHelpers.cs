/*
 * Builds fixtures for dongle migration tests: in-memory dongles, a temporary dongle file located
 * through an environment variable, and loopback HTTP servers standing in for the gateway and
 * JsonCall. WriteDongles must run before ReadDongle, which reads back the file it saved.
 * StartGateway and StartFixedServer each take a free port from FreePrefix and store the resulting
 * prefix in a static setting or address. The last two helpers reach non-public instance members by
 * reflection.
 */
using CodeMeter;
using DongleMigration.Properties;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Text;
using System.Threading;
using torneTec.SessionManager.Licensing;
using torneTec.SessionManager.Licensing.Gateway;
using Xunit;

// The tests share the dongle file variable, the settings and JsonCall's static address.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace DongleMigration.Tests
{
    internal static class TestHelpers
    {
        internal static Dongle Dongle(ushort mask, uint serial, string name, params ProductItem[] productItems)
        {
            var dongle = new Dongle { Mask = mask, Serial = serial };
            // Each dongle gets one firm item under the Tornetec firm code, named by name and
            // holding a copy of the given product items.
            dongle.FirmItems.Add(new FirmItem { FirmCode = Constants.FirmCodeTornetecDongle, Text = name, ProductItems = productItems.ToList() });
            return dongle;
        }

        internal static ProductItem Licence(uint productCode, params CmEntryData[] entryData)
        {
            return new ProductItem { ProductCode = productCode, EntryData = entryData.ToList() };
        }

        /// <summary>
        /// Points the CodeMeter stand-in at a new file holding these dongles.
        /// </summary>
        internal static void WriteDongles(params Dongle[] dongles)
        {
            // A null path counts as empty, so a fresh temp file is made then or when the path lies
            // outside the temp folder; otherwise the same temp file is overwritten on each call.
            if (!(DongleFile.Path ?? string.Empty).StartsWith(Path.GetTempPath()))
            {
                Environment.SetEnvironmentVariable(DongleFile.PathVariable, Path.GetTempFileName());
            }

            DongleFile.Save(dongles.ToList());
        }

        internal static Dongle ReadDongle(string serial)
        {
            // Single throws unless exactly one saved dongle has this serial text.
            return DongleFile.Load().Single(dongle => dongle.SerialText == serial);
        }

        internal static string FreePrefix()
        {
            // Port 0 lets the operating system pick a free loopback port, which is released again
            // before the prefix is returned.
            var socket = new TcpListener(IPAddress.Loopback, 0);
            socket.Start();
            int port = ((IPEndPoint)socket.LocalEndpoint).Port;
            socket.Stop();
            return "http://localhost:" + port + "/gateways/";
        }

        /// <summary>
        /// Starts the gateway stand-in and points GatewayAddress at it.
        /// </summary>
        internal static HttpListener StartGateway()
        {
            string prefix = FreePrefix();
            Settings.Default.GatewayAddress = prefix;
            return Gateway.GatewayStandIn.Start(prefix);
        }

        /// <summary>
        /// A server giving each request the next (status, body) reply; the requests' paths are kept.
        /// </summary>
        internal static HttpListener StartFixedServer(List<string> requests, params Tuple<int, string>[] replies)
        {
            string prefix = FreePrefix();
            JsonCall.UrlBase = prefix;
            var listener = new HttpListener();
            listener.Prefixes.Add(prefix);
            listener.Start();
            new Thread(() =>
            {
                try
                {
                    // The loop ends only when the listener is stopped or closed and GetContext
                    // throws HttpListenerException, which ends the background thread.
                    for (int i = 0; ; i++)
                    {
                        HttpListenerContext context = listener.GetContext();
                        requests.Add(context.Request.Url.AbsolutePath);
                        // Once the replies run out, the last one repeats: with two replies, the
                        // third and later requests all get the second.
                        Tuple<int, string> reply = replies[Math.Min(i, replies.Length - 1)];
                        byte[] body = Encoding.UTF8.GetBytes(reply.Item2);
                        context.Response.StatusCode = reply.Item1;
                        context.Response.OutputStream.Write(body, 0, body.Length);
                        context.Response.Close();
                    }
                }
                catch (HttpListenerException)
                {
                }
            }) { IsBackground = true }.Start();
            return listener;
        }

        internal static T Field<T>(object instance, string name)
        {
            // Only non-public instance fields declared on or visible from the runtime type are
            // found, so private fields of a base class are not.
            return (T)instance.GetType().GetField(name, BindingFlags.NonPublic | BindingFlags.Instance).GetValue(instance);
        }

        internal static void Invoke(object instance, string method, params object[] arguments)
        {
            // Exceptions thrown by the invoked method arrive wrapped in TargetInvocationException.
            instance.GetType().GetMethod(method, BindingFlags.NonPublic | BindingFlags.Instance).Invoke(instance, arguments);
        }
    }
}
