// Stand-in for the token service that src/Manager/AccountManager.cs calls: device registration,
// company updates, token salts, device look-ups and company images, answered from dataDir/data.json.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using System.Text.Encodings.Web;
using System.Text.Json;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Hosting;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.StaticFiles;
using Microsoft.Extensions.Logging;

namespace TokenServer
{
    public static class Server
    {
        private static readonly JsonSerializerOptions ReadOptions = new JsonSerializerOptions { PropertyNameCaseInsensitive = true };
        private static readonly JsonSerializerOptions WriteOptions = new JsonSerializerOptions { Encoder = JavaScriptEncoder.UnsafeRelaxedJsonEscaping };

        /// <summary>
        /// Builds and starts a server on http://127.0.0.1:{port}. Registered devices and salts live
        /// in this app only; data.json is read again on every request.
        /// </summary>
        public static WebApplication Start(string dataDir, int port)
        {
            var builder = WebApplication.CreateBuilder(new WebApplicationOptions
            {
                Args = Array.Empty<string>(),
                ContentRootPath = AppContext.BaseDirectory
            });
            builder.WebHost.UseUrls("http://127.0.0.1:" + port.ToString(CultureInfo.InvariantCulture));
            builder.Logging.SetMinimumLevel(LogLevel.Warning);

            var app = builder.Build();
            var state = new State();
            string dir = Path.GetFullPath(dataDir);

            app.MapPost("/MobileAPI/api/deviceservice/devices/registration/{company_id}/{username}",
                async (HttpContext ctx, string company_id, string username) =>
                    Register(await ReadForm(ctx), Load(dir), state, company_id, username));
            app.MapGet("/MobileAPI/api/companyservice/companys/diff", (HttpContext ctx) => CompanyDiff(ctx, Load(dir)));
            app.MapGet("/MobileAPI/api/deviceservice/salt/{device_id}", (HttpContext ctx, string device_id) =>
                NewSalt(state, device_id, ctx.Request.Query["token"]));
            app.MapPost("/MobileAPI/api/deviceservice/salt/{device_id}", async (HttpContext ctx, string device_id) =>
                ConfirmSalt(state, device_id, await ReadForm(ctx)));
            app.MapGet("/MobileAPI/api/deviceservice/deviceinfo/{company_id}/{username}", (string company_id, string username) =>
                DeviceInfo(state, company_id, username));
            app.MapGet("/db.php", (HttpContext ctx) => DbPhp(ctx, state));
            app.MapGet("/MobileAPI/images/{name}", (string name) => Image(dir, name));

            app.StartAsync().GetAwaiter().GetResult();
            return app;
        }

        private static IResult Register(IFormCollection form, Data data, State state, string companyId, string username)
        {
            if (!long.TryParse(companyId, out long cid) || !data.Companies.Any(c => c.Id == cid))
            {
                return Error(-201, "Company not found");
            }
            var user = data.Users.FirstOrDefault(u => u.CompanyId == cid && u.Username == username);
            if (user == null)
            {
                return Error(-102, "User not found");
            }
            if (user.Disabled)
            {
                return Error(-108, "User disabled");
            }
            if (user.Expires.HasValue && user.Expires.Value < DateTimeOffset.UtcNow.ToUnixTimeMilliseconds())
            {
                return Error(-116, "QR code expired");
            }
            if ((string)form["code"] != user.Code)
            {
                return Error(-105, "Incorrect activation code");
            }
            lock (state)
            {
                if (state.Find(cid, username) != null)
                {
                    return Error(-109, "User already activated");
                }
                var device = new Device
                {
                    Id = ++state.LastId,
                    CompanyId = cid,
                    Username = username,
                    DeviceToken = form["device_token"],
                    DeviceModel = form["device_model"],
                    Salt = RandomSalt()
                };
                state.Devices.Add(device);
                return Json(new { errorCode = 0, deviceId = device.Id, salt = device.Salt });
            }
        }

        private static IResult CompanyDiff(HttpContext ctx, Data data)
        {
            long.TryParse(ctx.Request.Query["last_updated_time"], out long since);
            var ids = new HashSet<long>();
            foreach (string id in ctx.Request.Query["id"])
            {
                if (long.TryParse(id, out long value))
                {
                    ids.Add(value);
                }
            }
            var list = data.Companies.Where(c => ids.Contains(c.Id) && c.Updated > since).Select(c => new
            {
                id = c.Id,
                name = c.Name,
                name_ZH_TW = c.Name_ZH_TW,
                name_ZH_CN = c.Name_ZH_CN,
                shortname = c.ShortName,
                shortname_ZH_TW = c.ShortName_ZH_TW,
                shortname_ZH_CN = c.ShortName_ZH_CN,
                logo = c.Logo,
                banner = c.Banner
            });
            return Json(list);
        }

        private static IResult NewSalt(State state, string deviceId, string token)
        {
            lock (state)
            {
                var device = state.Devices.FirstOrDefault(d => d.Id.ToString(CultureInfo.InvariantCulture) == deviceId);
                if (device == null)
                {
                    return Error(-102, "Device not found");
                }
                if (!IsSixDigits(token))
                {
                    return Error(-105, "Incorrect token");
                }
                device.Tokens.Add(token);
                device.PendingSalt = RandomSalt();
                return Json(new { errorCode = 0, salt = device.PendingSalt });
            }
        }

        private static IResult ConfirmSalt(State state, string deviceId, IFormCollection form)
        {
            string token = form["token"];
            string newToken = form["new_token"];
            lock (state)
            {
                var device = state.Devices.FirstOrDefault(d => d.Id.ToString(CultureInfo.InvariantCulture) == deviceId);
                if (device == null)
                {
                    return Error(-102, "Device not found");
                }
                if (!IsSixDigits(token) || !IsSixDigits(newToken))
                {
                    return Error(-105, "Incorrect token");
                }
                device.Tokens.Add(token);
                device.Tokens.Add(newToken);
                if (device.PendingSalt == null)
                {
                    return Error(-105, "No new salt was requested");
                }
                device.Salt = device.PendingSalt;
                device.PendingSalt = null;
                return Json(new { errorCode = 0 });
            }
        }

        private static IResult DeviceInfo(State state, string companyId, string username)
        {
            Device device = null;
            if (long.TryParse(companyId, out long cid))
            {
                lock (state)
                {
                    device = state.Find(cid, username);
                }
            }
            if (device == null)
            {
                return Error(-102, "Device not found");
            }
            return Json(new { errorCode = 0, device_token = device.DeviceToken });
        }

        private static IResult DbPhp(HttpContext ctx, State state)
        {
            string userId = ctx.Request.Query["userId"];
            string companyId = ctx.Request.Query["companyId"];
            string today = DateTime.Now.ToString("yyyyMMdd", CultureInfo.InvariantCulture);
            string expected = Convert.ToHexStringLower(SHA256.HashData(Encoding.UTF8.GetBytes(userId + companyId + today)));
            if ((string)ctx.Request.Query["auth"] != expected)
            {
                return Results.StatusCode(StatusCodes.Status403Forbidden);
            }
            Device device = null;
            if (long.TryParse(companyId, out long cid))
            {
                lock (state)
                {
                    device = state.Find(cid, userId);
                }
            }
            return Results.Text(device?.DeviceToken ?? "", "text/plain");
        }

        private static IResult Image(string dir, string name)
        {
            string path = Path.Combine(dir, "images", name);
            if (!File.Exists(path))
            {
                return Results.NotFound();
            }
            if (!new FileExtensionContentTypeProvider().TryGetContentType(name, out string type))
            {
                type = "application/octet-stream";
            }
            return Results.File(path, type);
        }

        private static async Task<IFormCollection> ReadForm(HttpContext ctx)
        {
            return ctx.Request.HasFormContentType ? await ctx.Request.ReadFormAsync() : FormCollection.Empty;
        }

        private static Data Load(string dir)
        {
            var data = JsonSerializer.Deserialize<Data>(File.ReadAllText(Path.Combine(dir, "data.json")), ReadOptions);
            data.Companies ??= new List<Company>();
            data.Users ??= new List<User>();
            return data;
        }

        private static bool IsSixDigits(string s)
        {
            return s != null && s.Length == 6 && s.All(char.IsAsciiDigit);
        }

        private static string RandomSalt()
        {
            return RandomNumberGenerator.GetHexString(32, true);
        }

        private static IResult Error(int code, string message)
        {
            return Json(new { errorCode = code, errorMessage = message });
        }

        private static IResult Json(object value)
        {
            return Results.Text(JsonSerializer.Serialize(value, WriteOptions), "application/json");
        }

        private sealed class Data
        {
            public List<Company> Companies { get; set; }
            public List<User> Users { get; set; }
        }

        private sealed class Company
        {
            public long Id { get; set; }
            public string Name { get; set; }
            public string Name_ZH_TW { get; set; }
            public string Name_ZH_CN { get; set; }
            public string ShortName { get; set; }
            public string ShortName_ZH_TW { get; set; }
            public string ShortName_ZH_CN { get; set; }
            public string Logo { get; set; }
            public string Banner { get; set; }
            public long Updated { get; set; }
        }

        private sealed class User
        {
            public long CompanyId { get; set; }
            public string Username { get; set; }
            public string Code { get; set; }
            public bool Disabled { get; set; }
            public long? Expires { get; set; }
        }

        private sealed class Device
        {
            public long Id { get; set; }
            public long CompanyId { get; set; }
            public string Username { get; set; }
            public string DeviceToken { get; set; }
            public string DeviceModel { get; set; }
            public string Salt { get; set; }
            public string PendingSalt { get; set; }
            public List<string> Tokens { get; } = new List<string>();
        }

        private sealed class State
        {
            public long LastId { get; set; }
            public List<Device> Devices { get; } = new List<Device>();

            public Device Find(long companyId, string username)
            {
                return Devices.FirstOrDefault(d => d.CompanyId == companyId && d.Username == username);
            }
        }
    }
}
