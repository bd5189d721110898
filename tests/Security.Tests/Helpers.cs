// Test helpers: a phone booted on a new files folder, a token service on a free port with its own
// copy of the data, and QR codes made through the app's own crypto code.
using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Text.Json.Nodes;
using Android.Host;
using itoken;
using itoken.Utility;
using Microsoft.AspNetCore.Builder;
using StbImageWriteSharp;
using ZXing;

[assembly: Xunit.CollectionBehavior(DisableTestParallelization = true)]

namespace Security.Tests
{
    public static class TestPhone
    {
        public static string NewFolder()
        {
            var dir = Path.Combine(Path.GetTempPath(), "security-tests", Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(dir);
            return dir;
        }

        /// <summary>A new app process: the device id cached by the last one is dropped.</summary>
        public static Phone Boot(string filesDir = null, Action<string> before = null)
        {
            filesDir ??= NewFolder();
            before?.Invoke(filesDir);
            typeof(Hardware).GetField("_DeviceId", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, null);
            var phone = Phone.Boot(typeof(App).Assembly, filesDir);
            phone.Granted.Add(Android.Manifest.Permission.ReadPhoneState);
            phone.Granted.Add(Android.Manifest.Permission.Camera);
            return phone;
        }

        /// <summary>Does the action and returns the toast it shows, waiting for one made in the background.</summary>
        public static string Toast(this Phone phone, Action action)
        {
            int count = phone.Toasts.Count;
            action();
            Xunit.Assert.True(phone.WaitFor(() => phone.Toasts.Count > count), phone.Screen());
            return phone.Toasts[phone.Toasts.Count - 1];
        }
    }

    public sealed class TestServer : IDisposable
    {
        readonly WebApplication app;

        public TestServer()
        {
            DataDir = TestPhone.NewFolder();
            var source = Path.Combine(AppContext.BaseDirectory, "data");
            foreach (var file in Directory.GetFiles(source, "*", SearchOption.AllDirectories))
            {
                var target = Path.Combine(DataDir, Path.GetRelativePath(source, file));
                Directory.CreateDirectory(Path.GetDirectoryName(target));
                File.Copy(file, target);
            }
            var port = FreePort();
            app = TokenServer.Server.Start(DataDir, port);
            Url = "http://127.0.0.1:" + port + "/";
        }

        public static int FreePort()
        {
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            var port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            return port;
        }

        public string DataDir { get; }
        public string Url { get; }

        /// <summary>Edits the data file as a person would while the server runs.</summary>
        public void Edit(Action<JsonNode> edit)
        {
            var path = Path.Combine(DataDir, "data.json");
            var data = JsonNode.Parse(File.ReadAllText(path));
            edit(data);
            File.WriteAllText(path, data.ToJsonString());
        }

        public void Dispose() { app.StopAsync().Wait(); }
    }

    public static class Qr
    {
        static string Hidden(string field)
        {
            var value = (string)typeof(App).Assembly.GetType("itoken.Crypto.Crypto").GetField(field, BindingFlags.NonPublic | BindingFlags.Static).GetValue(null);
            return Utility.DeString(value);
        }

        /// <summary>The text of a QR code: the account JSON encrypted, its characters shuffled as
        /// Crypto.decrpytQRCode undoes.</summary>
        public static string Text(string json)
        {
            var content = itoken.Crypto.AES.encrypt256(Hidden("AES_KEY"), Hidden("AES_IV"), json);
            int bits = content[0];
            int len = content.TrimEnd('=').Length;
            var chars = content.ToCharArray();
            for (int i = 1; i < len; i++)
            {
                int a = (i + bits) % len;
                if (a == 0) a = 1;
                int b = (i - bits) % len;
                if (b < 0) b += len;
                if (b == 0) b = 1;
                (chars[a], chars[b]) = (chars[b], chars[a]);
            }
            return new string(chars);
        }

        /// <summary>An account as the service puts it in a QR code, with the company's name and banner.</summary>
        public static string Account(string server, long companyId, string username, string code)
        {
            return Text("{\"companyId\":" + companyId + ",\"username\":\"" + username + "\",\"code\":\"" + code + "\",\"server\":\"" + server
                + "\",\"version\":2,\"companyName\":\"Company " + companyId + "\",\"companyBanner\":\"banner" + companyId + ".png\"}");
        }

        /// <summary>A PNG of the QR code in a temporary file.</summary>
        public static string Image(string text)
        {
            var writer = new BarcodeWriterPixelData { Format = BarcodeFormat.QR_CODE, Options = new ZXing.Common.EncodingOptions { Width = 300, Height = 300, Margin = 2 } };
            var pixels = writer.Write(text);
            var path = Path.Combine(TestPhone.NewFolder(), "qr.png");
            using (var stream = File.Create(path))
                new ImageWriter().WritePng(pixels.Pixels, pixels.Width, pixels.Height, ColorComponents.RedGreenBlueAlpha, stream);
            return path;
        }
    }
}
