// Stand-in for the game's web backend, its donors page, the billing check (itch.io download keys) and the avatar
// service: a small HttpListener server on 127.0.0.1 answering the paths the game's scripts call, in the reply
// formats they parse, from the Store it keeps in memory. Not the real server.
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading.Tasks;
using System.Web;

namespace GameServer
{
    public static class Server
    {
        public const string NotFound = "Error 404: Page Not Found!";
        const string NoUser = "Username does not exist!";
        static readonly string SeedPath = Path.Combine(AppContext.BaseDirectory, "GameServer", "seed.json");

        static HttpListener listener;
        static readonly object gate = new object();
        static Store store;

        /// <summary>The server's address, e.g. http://127.0.0.1:5123 (null until started).</summary>
        public static string Url { get; private set; }

        /// <summary>Paths answered with the not-found reply, as a server missing those pages would (GAME_SERVER_MISSING, comma-separated).</summary>
        public static HashSet<string> Missing { get; } = new HashSet<string>();

        /// <summary>Starts the server once per process on GAME_SERVER_PORT (or a free port) with the seeded store; returns its address.</summary>
        public static string Start()
        {
            lock (gate)
            {
                if (listener != null) return Url;
                string setting = Environment.GetEnvironmentVariable("GAME_SERVER_PORT");
                int port = int.TryParse(setting, out int p) ? p : FreePort();
                Url = "http://127.0.0.1:" + port;
                listener = new HttpListener();
                listener.Prefixes.Add(Url + "/");
                listener.Start();
                Reset();
                Task.Run(Listen);
                return Url;
            }
        }

        public static void Stop()
        {
            lock (gate)
            {
                listener?.Close();
                listener = null;
                Url = null;
            }
        }

        /// <summary>Puts the store back to the seed; the signed-in account is GAME_SERVER_ACCOUNT (an id or a name) or the seed's.</summary>
        public static void Reset()
        {
            lock (gate)
            {
                store = Store.Load(SeedPath);
                string account = Environment.GetEnvironmentVariable("GAME_SERVER_ACCOUNT");
                if (!string.IsNullOrEmpty(account)) store.SignedIn = (store.ById(account) ?? store.ByName(account))?.Id ?? account;
                Missing.Clear();
                foreach (var path in (Environment.GetEnvironmentVariable("GAME_SERVER_MISSING") ?? "").Split(',', StringSplitOptions.RemoveEmptyEntries))
                    Missing.Add(path.Trim());
            }
        }

        /// <summary>Reads or changes the store under the server's lock.</summary>
        public static T Read<T>(Func<Store, T> read)
        {
            lock (gate) return read(store);
        }

        /// <summary>Signs another account in, as a web login would (an id or a name).</summary>
        public static void SignIn(string account)
        {
            lock (gate) store.SignedIn = (store.ById(account) ?? store.ByName(account))?.Id ?? account;
        }

        /// <summary>Records a payment for that email, which the billing check then answers with a download key.</summary>
        public static void MarkPaid(string email)
        {
            lock (gate) store.PaidEmails.Add(email);
        }

        static int FreePort()
        {
            var probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            int port = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();
            return port;
        }

        static async Task Listen()
        {
            var mine = listener;
            while (mine.IsListening)
            {
                HttpListenerContext context;
                try { context = await mine.GetContextAsync(); }
                catch (Exception) { return; }
                _ = Task.Run(() => Serve(context));
            }
        }

        static void Serve(HttpListenerContext context)
        {
            try
            {
                var request = context.Request;
                NameValueCollection form = HttpUtility.ParseQueryString(request.Url.Query);
                if (request.HasEntityBody)
                    using (var reader = new StreamReader(request.InputStream, Encoding.UTF8))
                        form.Add(HttpUtility.ParseQueryString(reader.ReadToEnd()));
                string path = request.Url.AbsolutePath;
                byte[] body;
                string type = "text/html; charset=utf-8";
                bool missing;
                lock (gate) missing = Missing.Contains(path);
                // A missing image or avatar file is not found; a missing page answers the site's not-found text.
                if (missing && (path.EndsWith(".png") || path.EndsWith(".glb"))) context.Response.StatusCode = 404;
                if (missing) body = Encoding.UTF8.GetBytes(NotFound);
                else if (path.EndsWith(".png"))
                {
                    body = Images.Png(path, int.TryParse(form["size"], out int size) ? Math.Clamp(size, 1, 1024) : 64);
                    type = "image/png";
                }
                else if (path.EndsWith(".glb"))
                {
                    body = Images.Glb(path);
                    type = "model/gltf-binary";
                }
                else
                {
                    string reply;
                    lock (gate) reply = Answer(path, form);
                    body = Encoding.UTF8.GetBytes(reply);
                }
                context.Response.ContentType = type;
                context.Response.ContentLength64 = body.Length;
                context.Response.OutputStream.Write(body, 0, body.Length);
                context.Response.Close();
            }
            catch (Exception)
            {
                context.Response.Abort();
            }
        }

        static string Today => DateTime.UtcNow.ToString("yyyy-MM-dd");

        // The account a request is about: its id, or the signed-in one when the id is empty.
        static Account Caller(NameValueCollection form, string field = "id")
        {
            string id = form[field];
            return store.ById(string.IsNullOrEmpty(id) ? store.SignedIn : id);
        }

        static string Answer(string path, NameValueCollection form)
        {
            if (path.EndsWith("/download_keys")) return Billing(form["email"]);
            switch (path)
            {
                case "/id/user-info.php": return UserInfo(Caller(form));
                case "/id/logout.php": return Settings(form, a => a.RememberedDevices.Remove(form["device_id"]));
                case "/id/rememberme.php": return Settings(form, a => { if (!a.RememberedDevices.Contains(form["device_id"])) a.RememberedDevices.Add(form["device_id"]); });
                case "/id/edit-pfp.php": return Settings(form, a => a.ProfilePicture = int.Parse(form["profile_picture"]));
                case "/id/edit.php": return Edit(Caller(form), form);
                case "/id/check-reset-code.php": return CheckResetCode(form);
                case "/id/upgrade-to-pro.php": return Settings(form, a => a.Rank = "PRO", a => int.TryParse(a.Rank, out int raw) && raw >= 10000000 ? null : "Rank is too low!");
                case "/id/upgrade-to-donor.php": return Settings(form, a => a.Rank = "$", a => Paid(a.Email) ? null : "No donation found!");
                case "/id/downgrade-from-donor.php": return Settings(form, a => a.Rank = "0");
                case "/id/appeal-start.php": return Appeal(form);
                case "/id/player-report.php": return Report(form);
                case "/id/ban-player.php": return Ban(form);
                case "/id/like-dislike.php": return Like(form);
                case "/lore/progress.php": return Progress(form);
                case "/lore/promote-player.php": return Promote(form);
                case "/lore/avatar-commentary.php": return Commentary(form);
                case "/lore/avatar-showcase.php": return Showcase(form);
                case "/lore/skins-of-this-user.php": return SkinsOf(Caller(form));
                case "/lore/buy-or-apply-skin.php": return BuyOrApply(form);
                case "/lore/update-emotes.php": return UpdateEmotes(form);
                case "/lore/discounted-skins.php": return Discounts();
                case "/donors.php": return string.Join(", ", store.Donors);
                default: return NotFound;
            }
        }

        // "Success!|id|username|picture|email|ban reason|edit date|creation date|rank|chips|bought&...|equipped&...|mod|inventory"
        static string UserInfo(Account a) =>
            a == null ? NoUser : string.Join("|", "Success!", a.Id, a.Username, a.ProfilePicture, a.Email, a.Banned, a.EditDate, a.CreationDate,
                a.Rank, a.Chips, string.Join("&", a.BoughtSkins), string.Join("&", a.EquippedSkins), a.IsMod ? "1" : "0", a.Inventory);

        // The account screens' record: "Success!|id|username|email|ban reason|edit date".
        static string AccountRecord(Account a) => string.Join("|", "Success!", a.Id, a.Username, a.Email, a.Banned, a.EditDate);

        static string Settings(NameValueCollection form, Action<Account> change, Func<Account, string> refuse = null)
        {
            var a = Caller(form);
            if (a == null) return NoUser;
            string error = refuse?.Invoke(a);
            if (error != null) return error;
            change(a);
            return AccountRecord(a);
        }

        static string Edit(Account a, NameValueCollection form)
        {
            if (a == null) return NoUser;
            string name = form["username"], email = form["email"], password = form["password"], picture = form["profile_picture"];
            if (!string.IsNullOrEmpty(name) && store.ByName(name) is Account other && other != a) return "Username already exists!";
            if (!string.IsNullOrEmpty(email))
            {
                if (store.Accounts.Any(x => x != a && string.Equals(x.Email, email, StringComparison.OrdinalIgnoreCase))) return "Email already exists!";
                if (a.PendingEmail != "" && DateTime.UtcNow - a.ResetCodeSent < TimeSpan.FromMinutes(5)) return "A Code is already sent!";
                // The new email takes effect when the code sent to it comes back through check-reset-code.php.
                a.PendingEmail = email;
                a.ResetCode = Code();
                a.ResetCodeSent = DateTime.UtcNow;
            }
            if (!string.IsNullOrEmpty(name)) a.Username = name;
            if (!string.IsNullOrEmpty(password)) a.PasswordHash = password;
            if (!string.IsNullOrEmpty(picture)) a.ProfilePicture = int.Parse(picture);
            a.EditDate = Today;
            return AccountRecord(a);
        }

        static string Code()
        {
            const string letters = "ABCDEFGHJKLMNPQRSTUVWXYZ23456789";
            var random = new Random();
            return new string(Enumerable.Range(0, 7).Select(_ => letters[random.Next(letters.Length)]).ToArray());
        }

        static string CheckResetCode(NameValueCollection form)
        {
            var a = store.ByName(form["username"]);
            if (a == null) return NoUser;
            if (a.ResetCode == "" || form["code"] != a.ResetCode) return "Code does not match!";
            if (DateTime.UtcNow - a.ResetCodeSent > TimeSpan.FromMinutes(5)) return "Code is more than 5 minutes old!";
            a.Email = a.PendingEmail;
            a.PendingEmail = a.ResetCode = "";
            return "Success!";
        }

        static bool Paid(string email) => store.PaidEmails.Any(e => string.Equals(e, email, StringComparison.OrdinalIgnoreCase));

        static string Billing(string email) =>
            Paid(email) ? "{\"download_key\":{\"id\":1,\"owner\":{\"email\":\"" + email + "\"}}}" : "{\"errors\":[\"no download key for this email\"]}";

        static string Appeal(NameValueCollection form)
        {
            var a = Caller(form);
            if (a == null) return NoUser;
            if (store.ByName(form["username"]) != null) return "Username already exists!";
            // The new name replaces the banned one; the ban stays until the appeal is looked at.
            store.Appeals.Add(new Record { By = a.Id, About = form["old_username"], What = form["username"] });
            a.Username = form["username"];
            return "Success!";
        }

        static string Report(NameValueCollection form)
        {
            if (store.ByName(form["reporter_username"]) == null || store.ByName(form["suspect_username"]) == null) return "Failed to send report!";
            store.Reports.Add(new Record { By = form["reporter_username"], About = form["suspect_username"], What = form["for_what"] });
            return "Success!";
        }

        static string Ban(NameValueCollection form)
        {
            var moderator = store.ByName(form["moderator_username"]);
            var suspect = store.ByName(form["suspect_username"]);
            if (moderator == null || !(moderator.IsMod || moderator.Rank == "A") || suspect == null || suspect.Rank == "A") return "Failed to send report!";
            suspect.Banned = form["for_what"];
            return "Success!";
        }

        static string Promote(NameValueCollection form)
        {
            var admin = store.ByName(form["admin_username"]);
            var promoted = store.ByName(form["promoted_username"]);
            if (admin == null || admin.Rank != "A" || promoted == null || string.IsNullOrEmpty(form["to_what"])) return "Failed to send report!";
            promoted.Rank = form["to_what"];
            return "Success!";
        }

        static string Like(NameValueCollection form)
        {
            var liker = Caller(form, "liker");
            if (liker == null || store.ById(form["likee"]) == null) return NoUser;
            if (!liker.Likes.Remove(form["likee"])) liker.Likes.Add(form["likee"]);
            return "Success!";
        }

        static string Commentary(NameValueCollection form)
        {
            var admin = Caller(form, "admin_id");
            var commentee = store.ById(form["commentee_id"]);
            if (admin == null || admin.Rank != "A" || commentee == null) return "Failed to send comment!";
            commentee.Commentary = form["commentary"];
            return "Success!";
        }

        static int LikesOf(Account a) => store.Accounts.Count(x => x.Likes.Contains(a.Id));

        // "Success!<liked ids>~<count>~<row>~<row>..." with rows "username|picture|id|equipped&...|likes|commentary|rank", ten a page.
        static string Showcase(NameValueCollection form)
        {
            var viewer = Caller(form);
            if (viewer == null) return NoUser;
            var shown = store.Accounts.Where(a => a.EquippedSkins.Count > 0 && a.EquippedSkins[0].EndsWith(".glb"))
                .Where(a => form["commentary"] != "yes" || a.Commentary != "")
                .Where(a => form["myfavs"] != "yes" || viewer.Likes.Contains(a.Id))
                .OrderByDescending(LikesOf).ThenBy(a => a.Id).ToList();
            int page = int.TryParse(form["page"], out int p) && p > 0 ? p : 1;
            var rows = shown.Skip((page - 1) * 10).Take(10)
                .Select(a => string.Join("|", a.Username, a.ProfilePicture, a.Id, string.Join("&", a.EquippedSkins), LikesOf(a), a.Commentary, a.Rank));
            return string.Join("~", new[] { "Success!" + string.Join(",", viewer.Likes), shown.Count.ToString() }.Concat(rows));
        }

        // "Success!|equipped&...|bought&..."
        static string SkinsOf(Account a) =>
            a == null ? NoUser : "Success!|" + string.Join("&", a.EquippedSkins) + "|" + string.Join("&", a.BoughtSkins);

        static string BuyOrApply(NameValueCollection form)
        {
            var a = Caller(form);
            if (a == null) return NoUser;
            string skin = form["skin"], buy = form["buy"];
            if (buy == "buy and apply")
            {
                int price = int.Parse(form["price"]);
                if (price > a.Chips) return "Not enough chips!";
                a.Chips -= price;
                if (!a.BoughtSkins.Contains(skin)) a.BoughtSkins.Add(skin);
            }
            // The game sends every slot followed by '&'.
            string equipped = form["equipped_skins"] ?? "";
            if (equipped.EndsWith("&")) equipped = equipped.Substring(0, equipped.Length - 1);
            a.EquippedSkins = equipped.Split('&').ToList();
            return "Success!";
        }

        // Emotes are "<unlocked>&<equipped>", each a comma list; applying one equips it.
        static string UpdateEmotes(NameValueCollection form)
        {
            var a = Caller(form);
            if (a == null) return NoUser;
            string emote = form["skin"];
            var parts = a.Emotes.Split('&');
            var unlocked = parts[0].Split(',', StringSplitOptions.RemoveEmptyEntries).ToList();
            var equipped = parts[1].Split(',', StringSplitOptions.RemoveEmptyEntries).ToList();
            if (form["buy"] == "buy and apply")
            {
                int price = int.Parse(form["price"]);
                if (price > a.Chips) return "Not enough chips!";
                a.Chips -= price;
                if (!unlocked.Contains(emote)) unlocked.Add(emote);
            }
            if (!equipped.Contains(emote)) equipped.Add(emote);
            a.Emotes = string.Join(",", unlocked) + "&" + string.Join(",", equipped);
            return "Success!|" + a.Emotes;
        }

        // "<out-of-date games>&<skin>#<price>#<rank or NO CHANGE>&..." or "<games>&NO DISCOUNTS"
        static string Discounts() =>
            store.UnupdatedGames + "&" + (store.Discounts.Count == 0 ? "NO DISCOUNTS" : string.Join("&", store.Discounts.Select(d => d.Skin + "#" + d.Price + "#" + d.Rank)));

        static string Progress(NameValueCollection form)
        {
            var a = Caller(form);
            if (a == null) return NoUser;
            a.Chips = int.Parse(form["chips"]);
            a.Rank = form["rank"];
            a.Level = form["level"];
            a.Inventory = form["inventory"];
            return "Success!";
        }
    }
}
