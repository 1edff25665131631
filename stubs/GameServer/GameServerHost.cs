// Stands in for the game server that the game reaches at <BELTATO_SERVER_URL>/api/<endpoint>/...
// (not the real server): accounts, reference and market data, user progress, products and the
// Compete calls (CompeteBook.cs). It keeps what it is sent in memory; its reference data is
// seed.json beside the assembly. Every reply is the envelope
// {"response":{"type","data","dateTime","error_code"}} that the connectors read.
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net;
using System.Security.Cryptography;
using System.Text;
using System.Text.Json.Nodes;
using System.Threading;

namespace Beltato.GameServer
{
    public sealed class GameServerHost : IDisposable
    {
        /// <summary>Date format of user, subscription and portfolio dates (the connectors' FORMAT_DATE).</summary>
        public const string FORMAT_DATE = "yyyy-MM-dd";
        public const string FORMAT_DATE_TIME = "yyyy-MM-dd HH:mm:ss";
        const int PAGE_SIZE = 200;
        static readonly string[] PERIOD_TYPES = { "DAILY", "WEEKLY", "MONTHLY", "YEARLY" };

        readonly HttpListener _listener = new HttpListener();
        readonly object _lock = new object();
        readonly JsonObject _seed;
        readonly ServerState _state;
        readonly CompeteBook _compete;
        readonly Thread _thread;

        /// <summary>Starts listening on http://127.0.0.1:p_port/, serving the content files of p_filesFolder (may be null) at /files/<name>. The state is kept in memory only.</summary>
        public static GameServerHost Start(int p_port, string p_filesFolder)
        {
            return new GameServerHost(p_port, p_filesFolder);
        }

        readonly string _filesFolder;

        GameServerHost(int p_port, string p_filesFolder)
        {
            _filesFolder = p_filesFolder;
            string folder = Path.GetDirectoryName(typeof(GameServerHost).Assembly.Location);
            _seed = JsonNode.Parse(File.ReadAllText(Path.Combine(folder, "seed.json"))).AsObject();
            _state = new ServerState();
            _compete = new CompeteBook(_seed, _state);

            _listener.Prefixes.Add("http://127.0.0.1:" + p_port + "/");
            _listener.Start();
            _thread = new Thread(Listen) { IsBackground = true, Name = "GameServer" };
            _thread.Start();
        }

        public void Dispose()
        {
            _listener.Close();
        }

        /// <summary>
        /// Test-only: records that p_email holds the seed product p_productId until
        /// p_expirationDate. Nothing else ever grants a product or a premium feature.
        /// </summary>
        public void GrantForTest(string p_email, string p_productId, DateTime p_expirationDate)
        {
            lock (_lock)
            {
                _state.Grants.Add(new GrantRecord { Email = p_email.ToLowerInvariant(), ProductId = p_productId, ExpirationDate = p_expirationDate });
            }
        }

        /// <summary>Test-only: the account of p_email expires on p_expirationDate (registration gives it the seed's account days).</summary>
        public void SetExpirationForTest(string p_email, DateTime p_expirationDate)
        {
            lock (_lock)
                FindUser(p_email).ExpirationDate = p_expirationDate;
        }

        /// <summary>Test-only: the version of the windows build that configs/getAllVersions answers (seed.json's otherwise).</summary>
        public void SetWindowsVersionForTest(string p_version)
        {
            lock (_lock)
                _seed["versions"]["windows_version"]["value"] = p_version;
        }

        #region Transport

        void Listen()
        {
            while (_listener.IsListening)
            {
                HttpListenerContext context;
                try
                {
                    context = _listener.GetContext();
                }
                catch (Exception)
                {
                    return;
                }
                ThreadPool.QueueUserWorkItem(_ => Serve(context));
            }
        }

        void Serve(HttpListenerContext p_context)
        {
            Reply reply;
            try
            {
                string bodyText = new StreamReader(p_context.Request.InputStream, Encoding.UTF8).ReadToEnd();
                JsonObject body = string.IsNullOrWhiteSpace(bodyText) ? new JsonObject() : JsonNode.Parse(bodyText) as JsonObject ?? new JsonObject();
                string[] segments = p_context.Request.Url.AbsolutePath.Split('/', StringSplitOptions.RemoveEmptyEntries).Select(Uri.UnescapeDataString).ToArray();
                lock (_lock)
                {
                    // The base URL itself answers, so the game's connection check sees the server.
                    reply = segments.Length == 0 ? Ok("Game server stand-in")
                        : segments.Length > 1 && segments[0] == "api"
                        ? Route(p_context.Request.HttpMethod, segments.Skip(1).ToArray(), p_context.Request.QueryString, body)
                        // The content files that TOC rows name (lesson PDFs): <filesFolder>/<name>.
                        : segments.Length == 2 && segments[0] == "files" && _filesFolder != null && File.Exists(Path.Combine(_filesFolder, Path.GetFileName(segments[1])))
                        ? new Reply { File = Path.Combine(_filesFolder, Path.GetFileName(segments[1])) }
                        : Fail(404, "NOT_FOUND");
                }
            }
            catch (Exception exception)
            {
                reply = Fail(400, exception.Message);
            }

            string text = reply.Raw ?? new JsonObject
            {
                ["response"] = new JsonObject
                {
                    ["type"] = reply.Type,
                    ["data"] = reply.Data,
                    ["dateTime"] = DateTime.Now.ToString(FORMAT_DATE_TIME, CultureInfo.InvariantCulture),
                    ["error_code"] = reply.Status.ToString()
                }
            }.ToJsonString();
            byte[] bytes = reply.File != null ? File.ReadAllBytes(reply.File) : Encoding.UTF8.GetBytes(text);
            try
            {
                p_context.Response.StatusCode = reply.Status;
                p_context.Response.ContentType = reply.File != null ? "application/octet-stream" : reply.Raw != null ? "text/plain" : "application/json";
                p_context.Response.OutputStream.Write(bytes, 0, bytes.Length);
                p_context.Response.Close();
            }
            catch (Exception)
            {
                // The server was stopped, or the client left, while the reply was made: it goes nowhere.
            }
        }

        internal class Reply
        {
            public int Status = 200;
            public string Type = "success";
            public JsonNode Data;
            public string Raw;
            public string File;
        }

        internal static Reply Ok(JsonNode p_data) { return new Reply { Data = p_data }; }
        internal static Reply Refuse(string p_message) { return new Reply { Type = "error", Data = p_message }; }
        internal static Reply Fail(int p_status, string p_message) { return new Reply { Status = p_status, Type = "error", Data = p_message }; }

        internal static string Str(JsonObject p_body, string p_key)
        {
            return p_body[p_key]?.ToString() ?? string.Empty;
        }

        static DateTime ParseSince(string[] p_segments, int p_index)
        {
            DateTime since;
            if (p_segments.Length > p_index + 1 && DateTime.TryParseExact(p_segments[p_index] + " " + p_segments[p_index + 1], "yyyy-MM-dd HH-mm-ss", CultureInfo.InvariantCulture, DateTimeStyles.None, out since))
                return since;
            return DateTime.MinValue;
        }

        static string Now()
        {
            return DateTime.Now.ToString(FORMAT_DATE_TIME, CultureInfo.InvariantCulture);
        }

        #endregion

        Reply Route(string p_method, string[] p_seg, NameValueCollection p_query, JsonObject p_body)
        {
            string last = p_seg[p_seg.Length - 1];
            switch (p_seg[0])
            {
                case "user_registration":
                    return UserRegistration(p_seg, p_query, p_body);
                case "configs":
                    // The current version of each platform's build, as the server is configured.
                    return p_seg[1] == "getAllVersions" ? Ok(_seed["versions"].DeepClone()) : Fail(404, "NOT_FOUND");
                case "products":
                    return Products(p_seg);
                case "productsPurchase":
                    // Unpaid: a purchase is never validated here, so /buy adds nothing and both
                    // calls answer the features that the user already holds.
                    return Ok(FeaturesOf(p_seg[1] == "buy" ? Str(p_body, "email") : p_seg[2]));
                case "featureDescription":
                    return Ok(_seed["featureDescriptions"].DeepClone());
                case "userToc":
                    return p_method == "POST" ? AddUserToc(p_body) : Ok(new JsonArray(_state.UserTocs.Where(t => Str(t, "email") == p_seg[1] && DateTime.Parse(Str(t, "dat_added"), CultureInfo.InvariantCulture) > ParseSince(p_seg, 2)).Select(t => t.DeepClone()).ToArray()));
                case "userPerformance":
                    if (p_method != "POST")
                        return Ok(new JsonArray(_state.UserPerformances.Where(t => Str(t, "userID") == p_seg[1] && DateTime.Parse(Str(t, "lastUpdated"), CultureInfo.InvariantCulture) > ParseSince(p_seg, 2)).Select(t => t.DeepClone()).ToArray()));
                    return p_seg.Length > 1 && p_seg[1] == "registerPortfolio" ? AddPortfolioPerformance(p_body) : AddUserPerformance(p_body);
                case "rank":
                    return p_seg[1] == "userRank" ? _compete.UserRank(p_seg[2], p_seg[3]) : _compete.Leaderboard(p_seg[2], p_seg[3]);
                case "subscriptionPage":
                    // The page of the region's products; a region without one has no content.
                    var subscriptionPage = _seed["subscriptionPages"].AsArray().Select(r => r.AsObject()).FirstOrDefault(r => Str(r, "region") == last);
                    return subscriptionPage == null ? Fail(400, "NO_CONTENT_FOUND") : Ok(new JsonObject { ["id"] = subscriptionPage["id"].DeepClone() });
                case "productSubscriptionPage":
                    return SubscriptionProducts(p_seg[1]);
                case "portfolio":
                    return _compete.Portfolio(p_seg[1], p_body);
                case "transaction":
                    return _compete.AddTransaction(p_body);
                case "portfolioSecurity":
                    return p_seg[1] == "getRatios" ? _compete.Ratios(p_seg[2]) : _compete.SaveSecurities(p_body);
                case "portfolioPairs":
                    return p_seg[1] == "allPossible" ? _compete.AllPossiblePairs(p_body) : _compete.SavePairs(p_body);
                case "securityGroup":
                    return _compete.SaveGroups(p_body);
                case "pastPerformanceSimulation":
                    // getStrategy/<strategy>/<region>
                    return _compete.PastPerformance(p_seg[3]);
                case "competeTest":
                    // A tester's dates, as the tester panel last stored them.
                    if (p_method == "POST")
                    {
                        _state.CompeteTests[Str(p_body, "email")] = new JsonObject
                        {
                            ["email"] = Str(p_body, "email"),
                            ["currentDate"] = Str(p_body, "currentDate"),
                            ["startDate"] = Str(p_body, "startDate"),
                            ["latestDate"] = Str(p_body, "latestDate"),
                            ["testMode"] = Str(p_body, "testMode") == "true" ? 1 : 0,
                            ["firstPlayAttempt"] = Str(p_body, "firstPlayAttempt") == "true" ? 1 : 0
                        };
                        return Ok("The resource has been created");
                    }
                    return _state.CompeteTests.TryGetValue(p_seg[1], out var competeTest) ? Ok(competeTest.DeepClone()) : Ok("NO_DATA");
                case "toc":
                    return Ok(Rows("TOC", r => Str(r, "region") == last));
                case "experience_space":
                    return Ok(Rows("ExperienceSpace", r => true));
                case "securitySimulate":
                    return p_seg[1] == "getDeleted" ? Ok(new JsonArray()) : Ok(Rows("SimulateSecurities", r => Str(r, "region") == last));
                case "composite_index":
                    if (p_seg[1] == "region")
                        return Ok(Rows("CompositeIndexPerRegion", r => true));
                    return p_seg[1] == "getDeleted" ? Ok(new JsonArray()) : Ok(Paged("CompositeIndex", null, p_seg, 1));
                case "security":
                    return p_seg[1] == "getDeleted" ? Ok(new JsonArray()) : Ok(Paged("Security", null, p_seg, 1));
                case "balanceSheet":
                case "incomeStatement":
                case "equityHistoryWeekly":
                case "xigniteCyrivexlRange":
                case "sharesOutstanding":
                    if (p_seg[1] == "getDeleted")
                        return Ok(new JsonArray());
                    // <endpoint>[/v3_3]/index/<compositeIndex>/<page>/<from>/<to>
                    int at = Array.IndexOf(p_seg, "index");
                    return Ok(Paged(TableOf(p_seg[0]), p_seg[at + 1], p_seg, at + 2));
                case "securityIndex":
                    return Ok(Paged("SecurityIndex", null, p_seg, 1));
                case "securityFilter":
                    return Ok(Paged("SecurityFilter", null, p_seg, 2));
                case "totalPagesRefresh":
                    return TotalPages(p_body);
            }
            return Fail(404, "NOT_FOUND");
        }

        #region Accounts

        Reply UserRegistration(string[] p_seg, NameValueCollection p_query, JsonObject p_body)
        {
            string action = p_seg.Length > 1 ? p_seg[1] : string.Empty;
            string social = p_seg.Length > 2 ? p_seg[2] : null;
            string email = Str(p_body, "email").Trim().ToLowerInvariant();
            UserRecord user;
            switch (action)
            {
                case "checkMail":
                    email = (p_query["email"] ?? string.Empty).Trim().ToLowerInvariant();
                    if (!IsEmail(email))
                        return Ok("Invalid E-mail");
                    user = FindUser(email);
                    if (user == null)
                        return Ok("Valid E-mail");
                    return Ok(user.Type == "facebook" ? "Facebook registered" : user.Type == "apple" ? "Apple registered" : "E-mail registered");

                case "defineRegion":
                    // Every account the stand-in registers gets the seed's region.
                    return Ok((string)_seed["account"]["region"]);

                case "facebookLogin":
                    // No Facebook sign-in reaches the stand-in, so no token is ever authorized.
                    return Fail(400, "TOKEN_NOT_AUTHORIZED");

                case "checkUserID":
                    return Ok(_state.Users.Any(u => u.UserID == p_query["userID"]) ? "UserID registered" : "UserID not registered");

                case "register":
                    if (!IsEmail(email))
                        return Fail(400, "Invalid E-mail");
                    string message = Register(social, email, p_body);
                    // The social registrations read the whole body as the message.
                    return social == null ? Ok(message) : new Reply { Raw = message };

                case "login":
                    if (social == null)
                    {
                        string password = Str(p_body, "password");
                        if (email.Length == 0 || password.Length == 0)
                            return Refuse("empty value");
                        user = FindUser(email);
                        if (user == null || user.PasswordHash == null || !Verify(password, user))
                            return Refuse("Login fail");
                    }
                    else
                    {
                        string userID = Str(p_body, "userID");
                        if (userID.Length == 0)
                            return Refuse("empty value");
                        user = _state.Users.FirstOrDefault(u => u.UserID == userID && u.Type == social);
                        if (user == null)
                            return Refuse("Login fail");
                    }
                    if (user.ExpirationDate < DateTime.Today)
                        return Refuse("Expired");
                    return Ok(UserJson(user));

                case "details":
                    user = FindUser(p_seg.Length > 2 ? p_seg[2] : string.Empty);
                    return user == null ? Fail(400, "User not found") : Ok(UserJson(user));

                case "forgotPassword":
                    email = (p_query["email"] ?? string.Empty).Trim().ToLowerInvariant();
                    if (email.Length == 0)
                        return Ok("E-mail not provided");
                    user = FindUser(email);
                    if (user == null || user.PasswordHash == null)
                        return Ok("User not found");
                    // No mail leaves this machine: the temporary password is written to the console.
                    string temporary = Convert.ToHexString(RandomNumberGenerator.GetBytes(6));
                    SetPassword(user, temporary);
                    user.ChangePassword = true;
                    Console.WriteLine("[mail to " + email + "] temporary password: " + temporary);
                    return Ok("E-mail sent");

                case "changePassword":
                    string newPassword = Str(p_body, "password");
                    if (email.Length == 0 || newPassword.Length == 0)
                        return Ok("empty value");
                    user = FindUser(email);
                    if (user == null)
                        return Ok("User not found");
                    if (!IsValidPassword(newPassword))
                        return Ok("Invalid password");
                    SetPassword(user, newPassword);
                    user.ChangePassword = false;
                    return Ok("user updated");

                case "fillUserRegistrationBio":
                case "contactEmail":
                    user = FindUser(email);
                    if (user == null)
                        return Fail(400, "User not found");
                    foreach (var field in p_body)
                    {
                        if (field.Key == "bio") user.Bio = field.Value?.ToString();
                        else if (field.Key == "phone") user.Phone = field.Value?.ToString();
                        else if (field.Key == "city") user.City = field.Value?.ToString();
                        else if (field.Key == "linkedin") user.LinkedIn = field.Value?.ToString();
                        else if (field.Key == "contactEmail") user.ContactEmail = field.Value?.ToString();
                    }
                    return Ok("user updated");
            }
            return Fail(404, "NOT_FOUND");
        }

        string Register(string p_social, string p_email, JsonObject p_body)
        {
            string userID = Str(p_body, "userID");
            if (p_social != null && userID.Length == 0)
                return "UserID not provided";
            if (p_social != null && _state.Users.Any(u => u.UserID == userID))
                return "UserID already registered";
            if (FindUser(p_email) != null)
                return "E-mail already registered";
            if (p_social == null && !IsValidPassword(Str(p_body, "password")))
                return "Invalid password";

            var user = new UserRecord
            {
                Email = p_email,
                UserID = p_social == null ? p_email : userID,
                Type = p_social ?? "email",
                FirstName = Str(p_body, "firstname"),
                LastName = Str(p_body, "lastname"),
                Region = (string)_seed["account"]["region"],
                ActivationDate = DateTime.Today,
                ExpirationDate = DateTime.Today.AddDays((int)_seed["account"]["days"])
            };
            if (p_social == null)
                SetPassword(user, Str(p_body, "password"));
            _state.Users.Add(user);
            return "User created";
        }

        internal UserRecord FindUser(string p_email)
        {
            string email = p_email.Trim().ToLowerInvariant();
            return _state.Users.FirstOrDefault(u => u.Email == email);
        }

        static bool IsEmail(string p_email)
        {
            int at = p_email.IndexOf('@');
            return at > 0 && p_email.IndexOf('.', at) > at + 1 && !p_email.EndsWith(".");
        }

        /// <summary>The game's own rule: at least 8 characters with an upper-case letter.</summary>
        static bool IsValidPassword(string p_password)
        {
            return p_password.Length >= 8 && p_password.Any(char.IsUpper);
        }

        static void SetPassword(UserRecord p_user, string p_password)
        {
            byte[] salt = RandomNumberGenerator.GetBytes(16);
            p_user.PasswordSalt = Convert.ToBase64String(salt);
            p_user.PasswordHash = Convert.ToBase64String(Rfc2898DeriveBytes.Pbkdf2(p_password, salt, 100000, HashAlgorithmName.SHA256, 32));
        }

        static bool Verify(string p_password, UserRecord p_user)
        {
            byte[] hash = Rfc2898DeriveBytes.Pbkdf2(p_password, Convert.FromBase64String(p_user.PasswordSalt), 100000, HashAlgorithmName.SHA256, 32);
            return CryptographicOperations.FixedTimeEquals(hash, Convert.FromBase64String(p_user.PasswordHash));
        }

        static JsonObject UserJson(UserRecord p_user)
        {
            return new JsonObject
            {
                ["userID"] = p_user.UserID,
                ["fname"] = p_user.FirstName ?? string.Empty,
                ["lname"] = p_user.LastName ?? string.Empty,
                ["email"] = p_user.Email,
                ["userTeam"] = string.Empty,
                ["userGroup"] = string.Empty,
                ["userGroupName"] = string.Empty,
                ["type"] = p_user.Type,
                ["region"] = p_user.Region,
                ["bio"] = p_user.Bio ?? string.Empty,
                ["contactEmail"] = p_user.ContactEmail ?? string.Empty,
                ["active"] = true,
                ["changePassword"] = p_user.ChangePassword ? 1 : 0,
                ["activationDate"] = p_user.ActivationDate.ToString(FORMAT_DATE, CultureInfo.InvariantCulture),
                ["expirationDate"] = p_user.ExpirationDate.ToString(FORMAT_DATE, CultureInfo.InvariantCulture),
                ["linkedin"] = p_user.LinkedIn ?? string.Empty,
                ["school"] = string.Empty,
                ["courseGrade"] = string.Empty,
                ["phone"] = p_user.Phone ?? string.Empty,
                ["dateOfBirth"] = string.Empty,
                ["city"] = p_user.City ?? string.Empty
            };
        }

        #endregion

        #region Products

        Reply Products(string[] p_seg)
        {
            if (p_seg[1] == "getAll")
                return Ok(_seed["products"].DeepClone());
            if (p_seg[1] != "getSubscription")
                return Fail(404, "NOT_FOUND");

            // Unpaid unless a test granted a product: then the grant that lasts longest.
            var grant = ActiveGrants(p_seg[2]).OrderByDescending(g => g.ExpirationDate).FirstOrDefault();
            if (grant == null)
                return Ok(new JsonArray());
            var product = Product(grant.ProductId);
            return Ok(new JsonObject
            {
                ["productName"] = product["productName"]?.DeepClone(),
                ["label"] = product["label"]?.DeepClone(),
                ["description"] = product["description"]?.DeepClone(),
                // The game's subscription reads the number of intervals as the period and the kind
                // of interval (SubscriptionPeriodType's number) as the interval.
                ["period"] = product["interval"]?.DeepClone(),
                ["interval"] = Array.IndexOf(PERIOD_TYPES, (string)product["period"]),
                ["type"] = product["type"]?.DeepClone(),
                ["expirationDate"] = grant.ExpirationDate.ToString(FORMAT_DATE, CultureInfo.InvariantCulture)
            });
        }

        /// <summary>The products of a subscription page, with their prices, as the purchase screen reads them.</summary>
        Reply SubscriptionProducts(string p_pageId)
        {
            var page = _seed["subscriptionPages"].AsArray().Select(r => r.AsObject()).FirstOrDefault(r => Str(r, "id") == p_pageId);
            if (page == null)
                return Fail(400, "NO_CONTENT_FOUND");
            var list = new JsonArray();
            foreach (var id in page["products"].AsArray())
            {
                var product = Product(id.ToString());
                list.Add(new JsonObject
                {
                    ["product_price_id"] = product["product_price_id"].DeepClone(),
                    ["productName"] = product["productName"].DeepClone(),
                    ["price_button_text"] = product["price_button_text"].DeepClone(),
                    ["period"] = product["period"].DeepClone(),
                    ["interval"] = product["interval"].DeepClone(),
                    ["currency"] = product["currency"].DeepClone(),
                    ["full_price"] = product["full_price"].DeepClone(),
                    ["discount"] = product["discount"].DeepClone()
                });
            }
            return Ok(list);
        }

        IEnumerable<GrantRecord> ActiveGrants(string p_email)
        {
            string email = p_email.ToLowerInvariant();
            return _state.Grants.Where(g => g.Email == email && g.ExpirationDate >= DateTime.Today && Product(g.ProductId) != null);
        }

        JsonObject Product(string p_productId)
        {
            return _seed["products"].AsArray().Select(p => p.AsObject()).FirstOrDefault(p => p["id"].ToString() == p_productId);
        }

        JsonArray FeaturesOf(string p_email)
        {
            var list = new JsonArray();
            foreach (var grant in ActiveGrants(p_email))
            {
                var product = Product(grant.ProductId);
                foreach (var feature in product["features"].AsArray())
                {
                    list.Add(new JsonObject
                    {
                        ["id"] = (_state.Grants.IndexOf(grant) + 1) + "-" + feature,
                        ["relationId"] = (_state.Grants.IndexOf(grant) + 1).ToString(),
                        ["productId"] = grant.ProductId,
                        ["productName"] = product["productName"]?.DeepClone(),
                        ["featureName"] = feature.ToString(),
                        ["expirationDate"] = grant.ExpirationDate.ToString(FORMAT_DATE, CultureInfo.InvariantCulture)
                    });
                }
            }
            return list;
        }

        #endregion

        #region User progress

        Reply AddUserToc(JsonObject p_body)
        {
            string email = Str(p_body, "email");
            string tocID = Str(p_body, "toc_id");
            if (FindUser(email) == null || tocID.Length == 0)
                return Fail(400, "INVALID_FIELD");
            _state.UserTocs.RemoveAll(t => Str(t, "email") == email && Str(t, "toc_id") == tocID);
            _state.UserTocs.Add(new JsonObject
            {
                ["email"] = email,
                ["toc_id"] = tocID,
                ["completionState"] = Str(p_body, "completionState"),
                ["dat_added"] = Now()
            });
            return Ok("The resource has been created");
        }

        Reply AddUserPerformance(JsonObject p_body)
        {
            string email = Str(p_body, "userID");
            if (FindUser(email) == null)
                return Fail(400, "User not found");
            var record = p_body.DeepClone().AsObject();
            record["userRegistrationID"] = email;
            record["playAttempt"] = _state.UserPerformances.Count(t => Str(t, "userID") == email && Str(t, "scenario") == Str(p_body, "scenario") && Str(t, "level") == Str(p_body, "level")) + 1;
            record["lastUpdated"] = Now();
            _state.UserPerformances.Add(record);
            return Ok(new JsonObject { ["playAttempt"] = record["playAttempt"].DeepClone(), ["lastUpdated"] = record["lastUpdated"].DeepClone() });
        }

        Reply AddPortfolioPerformance(JsonObject p_body)
        {
            if (FindUser(Str(p_body, "userID")) == null)
                return Fail(400, "User not found");
            _state.PortfolioPerformances.Add(p_body.DeepClone().AsObject());
            return Ok("The resource has been created");
        }

        #endregion

        #region Reference and market data

        static string TableOf(string p_endpoint)
        {
            switch (p_endpoint)
            {
                case "balanceSheet": return "BalanceSheet";
                case "incomeStatement": return "IncomeStatement";
                case "equityHistoryWeekly": return "EquityHistory";
                default: return "Xignite_CyrivexlRange";
            }
        }

        IEnumerable<JsonObject> SeedRows(string p_table)
        {
            return ((JsonArray)_seed["tables"][p_table] ?? new JsonArray()).Select(r => r.AsObject());
        }

        JsonArray Rows(string p_table, Func<JsonObject, bool> p_filter)
        {
            return new JsonArray(SeedRows(p_table).Where(p_filter).Select(r => r.DeepClone()).ToArray());
        }

        /// <summary>
        /// The rows of a refresh table for one composite index (or all), when they changed after
        /// the client's last refresh (the seed's dataDate): the weekly table keeps week-end dates.
        /// </summary>
        List<JsonObject> RefreshRows(string p_table, string p_compositeIndex, DateTime p_since)
        {
            if (DateTime.Parse((string)_seed["dataDate"], CultureInfo.InvariantCulture) <= p_since)
                return new List<JsonObject>();
            var rows = SeedRows(p_table);
            if (p_compositeIndex != null)
            {
                var symbols = new HashSet<string>(SeedRows("SecurityIndex").Where(r => Str(r, "compositeCode") == p_compositeIndex).Select(r => Str(r, "symbol")));
                rows = rows.Where(r => symbols.Contains(Str(r, "symbol")));
            }
            if (p_table == "EquityHistory")
                rows = rows.Where(r => _compete.IsWeekEnd(DateTime.Parse(Str(r, "date"), CultureInfo.InvariantCulture)));
            return rows.ToList();
        }

        JsonObject Paged(string p_table, string p_compositeIndex, string[] p_seg, int p_pageAt)
        {
            int page = int.Parse(p_seg[p_pageAt]);
            var rows = RefreshRows(p_table, p_compositeIndex, ParseSince(p_seg, p_pageAt + 1));
            return new JsonObject
            {
                ["results"] = new JsonArray(rows.Skip(page * PAGE_SIZE).Take(PAGE_SIZE).Select(r => r.DeepClone()).ToArray()),
                ["totalPages"] = (rows.Count + PAGE_SIZE - 1) / PAGE_SIZE
            };
        }

        Reply TotalPages(JsonObject p_body)
        {
            var result = new JsonObject();
            foreach (var table in p_body)
            {
                var request = table.Value[0].AsObject();
                DateTime since;
                DateTime.TryParse(Str(request, "iniDate") + " " + Str(request, "iniTime").Replace('-', ':'), CultureInfo.InvariantCulture, DateTimeStyles.None, out since);
                string index = table.Key == "Security" || table.Key == "SecurityFilter" || table.Key == "CompositeIndex" ? null : Str(request, "index");
                int count = RefreshRows(table.Key, index, since).Count;
                result[table.Key] = (count + PAGE_SIZE - 1) / PAGE_SIZE;
            }
            return Ok(result);
        }

        #endregion
    }

    /// <summary>What the stand-in keeps between requests.</summary>
    public class ServerState
    {
        public List<UserRecord> Users { get; set; } = new List<UserRecord>();
        public List<GrantRecord> Grants { get; set; } = new List<GrantRecord>();
        public List<JsonObject> UserTocs { get; set; } = new List<JsonObject>();
        public List<JsonObject> UserPerformances { get; set; } = new List<JsonObject>();
        public List<JsonObject> PortfolioPerformances { get; set; } = new List<JsonObject>();
        public List<PortfolioRecord> Portfolios { get; set; } = new List<PortfolioRecord>();
        public Dictionary<string, JsonObject> CompeteTests { get; set; } = new Dictionary<string, JsonObject>();
    }

    public class UserRecord
    {
        public string Email { get; set; }
        public string UserID { get; set; }
        public string Type { get; set; }
        public string PasswordHash { get; set; }
        public string PasswordSalt { get; set; }
        public bool ChangePassword { get; set; }
        public string FirstName { get; set; }
        public string LastName { get; set; }
        public string Region { get; set; }
        public string Bio { get; set; }
        public string ContactEmail { get; set; }
        public string Phone { get; set; }
        public string City { get; set; }
        public string LinkedIn { get; set; }
        public DateTime ActivationDate { get; set; }
        public DateTime ExpirationDate { get; set; }
    }

    public class GrantRecord
    {
        public string Email { get; set; }
        public string ProductId { get; set; }
        public DateTime ExpirationDate { get; set; }
    }
}
