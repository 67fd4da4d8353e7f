// Stands in for the customer API server that the app talks to and that can't be had here.
// An ASP.NET Core minimal API; its state lives in memory, seeded from data.json (dates there are
// days before today, so the data stays current). Tests start it in-process with StubServer.StartAsync().
using System.Collections.Concurrent;
using System.Globalization;
using System.Text.Json;
using System.Text.Json.Serialization;
using Microsoft.AspNetCore.Hosting.Server;
using Microsoft.AspNetCore.Hosting.Server.Features;

var app = StubServer.Build(args);
app.Run();

public static class StubServer
{
    public const string DefaultUrl = "http://localhost:5080";
    public const string DefaultApiKey = "valtevik-customer-key";

    /// <summary>Builds the server with fresh state from data.json; listens on --urls, else on DefaultUrl.</summary>
    public static WebApplication Build(string[] args)
    {
        var builder = WebApplication.CreateBuilder(new WebApplicationOptions { Args = args, ContentRootPath = AppContext.BaseDirectory });
        if (string.IsNullOrWhiteSpace(builder.Configuration["urls"])) builder.WebHost.UseUrls(DefaultUrl);
        builder.WebHost.UseSetting("http_ports", "").UseSetting("https_ports", "");
        builder.Logging.SetMinimumLevel(LogLevel.Warning);
        builder.Services.ConfigureHttpJsonOptions(o => o.SerializerOptions.PropertyNamingPolicy = null);
        var app = builder.Build();

        var s = State.Load(Path.Combine(AppContext.BaseDirectory, "data.json"));
        var apiKey = Environment.GetEnvironmentVariable("VALTEVIK_API_KEY") is { Length: > 0 } k ? k : DefaultApiKey;

        // Key on every request; a session on every request but the sign-in.
        app.Use(async (c, next) =>
        {
            if (c.Request.Headers["X-Api-Key"].ToString() != apiKey) { await Text(c, 403, "Invalid API Key"); return; }
            if (!(HttpMethods.IsPost(c.Request.Method) && c.Request.Path.Equals("/api/login", StringComparison.OrdinalIgnoreCase)))
            {
                var sid = new[] { c.Request.Headers["X-Session-Id"].ToString(), c.Request.Cookies["sid"] ?? "" }
                    .FirstOrDefault(x => x != "" && s.Sessions.ContainsKey(x));
                if (sid is null) { await Text(c, 401, "Session expired. Please log in again."); return; }
                c.Items["sid"] = sid;
                c.Items["user"] = s.Sessions[sid];
            }
            await next();
        });

        app.MapPost("/api/login", async (HttpContext c) =>
        {
            var b = await Body(c);
            var name = First(Str(b, "username"), Str(b, "usr")).Trim();
            var pwd = First(Str(b, "password"), Str(b, "pwd"));
            var user = s.Users.FirstOrDefault(u => Same(u.Profile.Username, name) && u.Password == pwd);
            if (user is null)
                return Ok(new { Success = false, Message = "Invalid username or password.", Token = "", Profile = new Profile() });
            var sid = Guid.NewGuid().ToString("N");
            s.Sessions[sid] = user;
            return Ok(new { Success = true, Message = "Login successful", Token = sid, Profile = user.Profile });
        });

        app.MapPost("/api/logout", (HttpContext c) =>
        {
            s.Sessions.TryRemove((string)c.Items["sid"]!, out _);
            return Ok(new { Success = true });
        });

        app.MapGet("/api/items", (HttpContext c) =>
        {
            var u = U(c);
            string search = Q(c, "search"), vendor = Q(c, "vendor"), mfr = Q(c, "manufacturer");
            DateTime? from = QDate(c, "from_date"), to = QDate(c, "to_date");
            bool saved = Flag(c, "saved"), otc = Flag(c, "otc"), inStock = Flag(c, "in_stock");
            lock (s)
            {
                var savedKeys = s.SavedOf(u);
                return Ok(s.Items.Where(i => (search == "" || Has(i.Name, search))
                        && (vendor == "" || Same(i.PartnerCode, vendor) || Same(i.VendorName, vendor))
                        && (mfr == "" || Same(i.Manufacturer, mfr))
                        && (!saved || savedKeys.Contains(i.Key)) && (!otc || i.Otc) && (!inStock || i.Stock > 0)
                        && InRange(i.Created, from, to))
                    .OrderBy(i => i.Name).ThenBy(i => i.VendorName).Select(i => s.ItemJson(i, u)).ToList());
            }
        });

        app.MapGet("/api/manufacturers", () =>
            Ok(s.Items.Select(i => i.Manufacturer).Distinct().OrderBy(m => m, StringComparer.OrdinalIgnoreCase).ToList()));

        app.MapGet("/api/cart", (HttpContext c) =>
        {
            var u = U(c);
            lock (s)
            {
                var cart = s.CartOf(u);
                return Ok(s.Items.Where(i => cart.GetValueOrDefault(i.Key) > 0)
                    .OrderBy(i => i.Name).ThenBy(i => i.VendorName).Select(i => s.ItemJson(i, u)).ToList());
            }
        });

        app.MapPost("/api/cart/update", async (HttpContext c) =>
        {
            var b = await Body(c);
            var (key, qty) = (Str(b, "CartKey"), Int(b, "Qty"));
            lock (s)
            {
                if (s.Find(key) is null) return Fail(404, "Item not found");
                var cart = s.CartOf(U(c));
                if (qty > 0) cart[key] = qty; else cart.Remove(key);
                return Ok(new { CartKey = key, Qty = Math.Max(qty, 0) });
            }
        });

        app.MapPost("/api/cart/toggle_saved", async (HttpContext c) =>
        {
            var key = Str(await Body(c), "CartKey");
            lock (s)
            {
                if (s.Find(key) is null) return Fail(404, "Item not found");
                var set = s.SavedOf(U(c));
                var isSaved = !set.Remove(key) && set.Add(key);
                return Ok(new { CartKey = key, IsSaved = isSaved });
            }
        });

        app.MapPost("/api/place_order", async (HttpContext c) =>
        {
            var b = await Body(c);
            var u = U(c);
            lock (s)
            {
                var lines = new List<(Item Item, int Qty)>();
                if (Prop(b, "CartItems") is { ValueKind: JsonValueKind.Object } items)
                    foreach (var p in items.EnumerateObject())
                        if (Int(p.Value, "Qty") is var q and > 0 && s.Find(p.Name) is { } item) lines.Add((item, q));
                if (lines.Count == 0)
                    return Ok(new { Success = false, Message = "Your cart is empty.", OrderIds = new Dictionary<string, string>() });

                var ids = new Dictionary<string, string>();
                var now = Now();
                foreach (var g in lines.GroupBy(l => l.Item.PartnerCode).OrderBy(g => g.First().Item.VendorName))
                {
                    var o = new Order
                    {
                        OrderId = $"SO-{s.NextOrder++}", Username = u.Profile.Username, OrderDate = now,
                        PartnerCode = g.Key, VendorName = g.First().Item.VendorName,
                        CustomerId = u.Profile.CustCode, CustomerName = u.Profile.CustName,
                        OrderStatus = "Pending", UpdateStatus = "", OrderFrom = "C",
                        Lines = g.Select(l => new Line { ItemName = l.Item.Name, Company = l.Item.Manufacturer, Rate = l.Item.Ptr, Qty = l.Qty, MRP = l.Item.Price }).ToList(),
                    };
                    s.Orders.Add(o);
                    ids[o.VendorName] = o.OrderId;
                }
                s.CartOf(u).Clear();
                return Ok(new { Success = true, Message = "Order placed successfully.", OrderIds = ids });
            }
        });

        app.MapGet("/api/orders", (HttpContext c) =>
        {
            var u = U(c);
            string search = Q(c, "search"), partner = Q(c, "partner"), vendor = Q(c, "vendor");
            DateTime? from = QDate(c, "from_date"), to = QDate(c, "to_date");
            lock (s)
                return Ok(s.OrdersOf(u).Where(o => InRange(o.OrderDate, from, to)
                        && (search == "" || Has(o.OrderId, search) || Has(o.VendorName, search) || o.Lines.Any(l => Has(l.ItemName, search)))
                        && (partner == "" || Same(o.PartnerCode, partner))
                        && (vendor == "" || Same(o.PartnerCode, vendor) || Same(o.VendorName, vendor)))
                    .OrderByDescending(o => o.OrderDate).ThenByDescending(o => o.OrderId).Select(o => o.Summary()).ToList());
        });

        app.MapGet("/api/order_detail", (HttpContext c) =>
        {
            var id = Q(c, "order_id");
            lock (s)
            {
                var o = s.OrdersOf(U(c)).FirstOrDefault(o => Same(o.OrderId, id));
                if (o is null) return Fail(404, "Order not found");
                var m = o.Summary();
                m["items"] = o.Lines.Select(l => new { l.ItemName, l.Company, l.Rate, l.Qty, l.MRP, l.Amount, UserRemarks = "", IsSelected = false }).ToList();
                return Ok(m);
            }
        });

        app.MapGet("/api/vendors", () => Ok(s.Vendors.OrderBy(v => v.Name).Select(v => new { v.Name, v.Code }).ToList()));

        app.MapGet("/api/outstanding_totals", (HttpContext c) =>
        {
            var today = DateTime.Today;
            var bills = s.BillsOf(U(c), Q(c, "vendor"));
            return Ok(new
            {
                TotalOutstanding = bills.Sum(b => b.BalanceAmount),
                OutstandingOverdue = bills.Where(b => b.DueDate.Date < today).Sum(b => b.BalanceAmount),
                OutstandingDueSoon = bills.Where(b => b.DueDate.Date >= today && b.DueDate.Date <= today.AddDays(7)).Sum(b => b.BalanceAmount),
            });
        });

        app.MapGet("/api/outstandings", (HttpContext c) =>
        {
            var search = Q(c, "search");
            return Ok(s.BillsOf(U(c), Q(c, "vendor")).Where(b => search == "" || Has(b.BillNo, search) || Has(b.VendorName, search))
                .OrderBy(b => b.DueDate).ThenBy(b => b.BillNo)
                .Select(b => new { b.VendorName, b.BillNo, b.BillDate, b.DueDate, b.BillAmount, b.BalanceAmount }).ToList());
        });

        app.MapGet("/api/billing_summary", (HttpContext c) =>
        {
            var u = U(c);
            DateTime? from = QDate(c, "from_date"), to = QDate(c, "to_date");
            lock (s)
            {
                var orders = s.OrdersOf(u).Where(o => InRange(o.OrderDate, from, to)).ToList();
                return Ok(new
                {
                    OrderCount = orders.Count,
                    TotalAmount = orders.Sum(o => o.Amount),
                    Vendors = orders.GroupBy(o => o.PartnerCode).Select(g => new
                    {
                        g.First().VendorName,
                        OrderCount = g.Count(),
                        TotalAmount = g.Sum(o => o.Amount),
                        Outstanding = s.BillsOf(u, g.Key).Sum(b => b.BalanceAmount),
                    }).OrderBy(v => v.VendorName).ToList(),
                });
            }
        });

        app.MapGet("/api/ads", () => Ok(s.Ads.Select(a => new { a.Id, a.Title, a.AdType, a.ImageBase64, a.LinkUrl }).ToList()));

        app.MapGet("/api/tickets", (HttpContext c) =>
        {
            var u = U(c);
            var status = Q(c, "status");
            DateTime? from = QDate(c, "from_date"), to = QDate(c, "to_date");
            lock (s)
                return Ok(s.Tickets.Where(t => t.Username == u.Profile.Username && (status == "" || Same(t.Status, status)) && InRange(t.CreatedDate, from, to))
                    .OrderByDescending(t => t.CreatedDate).ThenByDescending(t => t.TicketNo)
                    .Select(t => new { t.TicketNo, t.Subject, t.Category, t.Priority, t.Message, t.RefOrderId, t.Remarks, t.AdminRemarks, t.Status, t.CreatedDate, t.UpdatedDate })
                    .ToList());
        });

        app.MapPost("/api/tickets", async (HttpContext c) =>
        {
            var b = await Body(c);
            var t = new Ticket
            {
                Username = U(c).Profile.Username, Subject = Str(b, "Subject").Trim(), Category = Str(b, "Category").Trim(),
                Priority = First(Str(b, "Priority").Trim(), "Medium"), Message = Str(b, "Message").Trim(),
                RefOrderId = Str(b, "RefOrderId").Trim(), Remarks = Str(b, "Remarks"), AdminRemarks = "", Status = "Open",
            };
            if (t.Subject == "" || t.Category == "" || t.Message == "") return Fail(400, "Subject, category and message are required.");
            lock (s)
            {
                t.TicketNo = $"TKT-{s.NextTicket++}";
                t.CreatedDate = t.UpdatedDate = Now();
                s.Tickets.Add(t);
            }
            return Ok(new { t.TicketNo });
        });

        app.MapGet("/api/notifications", (HttpContext c) =>
        {
            var name = U(c).Profile.Username;
            lock (s)
            {
                var fresh = s.Notifications.Where(n => !s.Delivered.Contains((name, n.Id))).OrderByDescending(n => n.CreatedDate).ToList();
                foreach (var n in fresh) s.Delivered.Add((name, n.Id));
                return Ok(fresh.Select(n => new { n.Id, n.Title, n.Message, n.CreatedDate }).ToList());
            }
        });

        return app;
    }

    /// <summary>Builds on a free port of 127.0.0.1, starts, and returns the bound address (e.g. "http://127.0.0.1:41234").</summary>
    public static async Task<(WebApplication App, string Url)> StartAsync()
    {
        var app = Build(["--urls", "http://127.0.0.1:0"]);
        await app.StartAsync();
        var url = app.Services.GetRequiredService<IServer>().Features.Get<IServerAddressesFeature>()!.Addresses.First();
        return (app, url);
    }

    static IResult Ok(object? message) => Results.Json(new { message });
    static IResult Fail(int status, string text) => Results.Text(text, "text/plain; charset=utf-8", statusCode: status);
    static Task Text(HttpContext c, int status, string text)
    {
        c.Response.StatusCode = status;
        c.Response.ContentType = "text/plain; charset=utf-8";
        return c.Response.WriteAsync(text);
    }

    static User U(HttpContext c) => (User)c.Items["user"]!;
    static string Q(HttpContext c, string name) => c.Request.Query[name].ToString().Trim();
    static bool Flag(HttpContext c, string name) => Q(c, name) is "1" || Same(Q(c, name), "true");
    static DateTime? QDate(HttpContext c, string name) =>
        DateTime.TryParseExact(Q(c, name), "yyyy-MM-dd", CultureInfo.InvariantCulture, DateTimeStyles.None, out var d) ? d : null;
    static bool InRange(DateTime d, DateTime? from, DateTime? to) => (from is null || d.Date >= from) && (to is null || d.Date <= to);
    static bool Has(string text, string part) => text.Contains(part, StringComparison.OrdinalIgnoreCase);
    internal static bool Same(string? a, string? b) => string.Equals(a, b, StringComparison.OrdinalIgnoreCase);
    static string First(string a, string b) => a != "" ? a : b;
    static DateTime Now() { var n = DateTime.Now; return new DateTime(n.Year, n.Month, n.Day, n.Hour, n.Minute, n.Second); }

    // Request bodies are read loosely: property names in any case, a missing or broken body is empty.
    static async Task<JsonElement> Body(HttpContext c)
    {
        try { return await JsonSerializer.DeserializeAsync<JsonElement>(c.Request.Body); }
        catch (JsonException) { return default; }
    }
    static JsonElement? Prop(JsonElement e, string name) =>
        e.ValueKind == JsonValueKind.Object ? e.EnumerateObject().Where(p => Same(p.Name, name)).Select(p => (JsonElement?)p.Value).FirstOrDefault() : null;
    static string Str(JsonElement e, string name) => Prop(e, name) is { } v
        ? v.ValueKind switch { JsonValueKind.String => v.GetString()!, JsonValueKind.Number => v.GetRawText(), _ => "" } : "";
    static int Int(JsonElement e, string name) => Prop(e, name) is { } v && v.ValueKind == JsonValueKind.Number ? (int)v.GetDecimal()
        : int.TryParse(Str(e, name), out var i) ? i : 0;
}

// ---- State, read from data.json (fields by name, any case); the rest is filled in at load time. ----

#pragma warning disable CS0649 // the fields below are filled by JsonSerializer

sealed record Profile(string Username = "", string CustCode = "", string CustName = "", string PartnerCodes = "",
    string SalesmanCode = "", string SalesmanArea = "", string Contact = "", string Mobile = "", string Email = "",
    string City = "", string State = "", string GstNumber = "", string DrugLicenses = "");

sealed class User { public string Password { get; set; } = ""; public Profile Profile { get; set; } = new(); }
sealed class Vendor { public string Code { get; set; } = ""; public string Name { get; set; } = ""; }

sealed class Item
{
    public string Name = "", PackSize = "", BoxSize = "", Manufacturer = "", PartnerCode = "", ItemCode = "", ItemAlterCode = "", Scheme = "";
    public decimal Price, Ptr, Pts, Stock;
    public bool Otc;
    public int CreatedDaysAgo;
    public string VendorName = "";
    public DateTime Created;
    public string Key => $"{ItemAlterCode}_{PartnerCode}";
}

sealed class Line
{
    public string ItemName = "", Company = "";
    public decimal Rate, MRP;
    public int Qty;
    public decimal Amount => Rate * Qty;
}

sealed class Order
{
    public string OrderId = "", Username = "", Time = "", PartnerCode = "", OrderStatus = "", UpdateStatus = "", OrderFrom = "";
    public int DaysAgo;
    public List<Line> Lines = [];
    public DateTime OrderDate;
    public string VendorName = "", CustomerId = "", CustomerName = "";
    public decimal Amount => Lines.Sum(l => l.Amount);

    public Dictionary<string, object?> Summary() => new()
    {
        ["OrderDate"] = OrderDate, ["PartnerCode"] = PartnerCode, ["VendorName"] = VendorName, ["CustomerId"] = CustomerId,
        ["CustomerName"] = CustomerName, ["OrderId"] = OrderId, ["NoOfItems"] = Lines.Count, ["Amount"] = Amount,
        ["OrderStatus"] = OrderStatus, ["UpdateStatus"] = UpdateStatus, ["OrderFrom"] = OrderFrom,
    };
}

sealed class Bill
{
    public string Username = "", PartnerCode = "", BillNo = "";
    public int BillDaysAgo, DueDaysAgo;
    public decimal BillAmount, BalanceAmount;
    public string VendorName = "";
    public DateTime BillDate, DueDate;
}

sealed class Ticket
{
    public string TicketNo = "", Username = "", Subject = "", Category = "", Priority = "", Message = "", RefOrderId = "", Remarks = "", AdminRemarks = "", Status = "";
    public int CreatedDaysAgo, UpdatedDaysAgo;
    public DateTime CreatedDate, UpdatedDate;
}

sealed class Ad { public int Id; public string Title = "", AdType = "", ImageBase64 = "", LinkUrl = ""; }

sealed class Notification { public int Id; public string Title = "", Message = ""; public int CreatedDaysAgo; public DateTime CreatedDate; }

sealed class State
{
    public List<User> Users = [];
    public List<Vendor> Vendors = [];
    public List<Item> Items = [];
    public Dictionary<string, Dictionary<string, int>> Carts = [];
    public Dictionary<string, HashSet<string>> Saved = [];
    public List<Order> Orders = [];
    public List<Bill> Bills = [];
    public List<Ticket> Tickets = [];
    public List<Ad> Ads = [];
    public List<Notification> Notifications = [];
    [JsonIgnore] public ConcurrentDictionary<string, User> Sessions = new();
    [JsonIgnore] public HashSet<(string User, int Id)> Delivered = [];
    [JsonIgnore] public int NextOrder, NextTicket;

    public static State Load(string path)
    {
        var options = new JsonSerializerOptions { PropertyNameCaseInsensitive = true, IncludeFields = true, ReadCommentHandling = JsonCommentHandling.Skip };
        var s = JsonSerializer.Deserialize<State>(File.ReadAllText(path), options)!;
        var today = DateTime.SpecifyKind(DateTime.Today, DateTimeKind.Unspecified); // ISO dates without an offset
        foreach (var i in s.Items) (i.VendorName, i.Created) = (s.VendorName(i.PartnerCode), today.AddDays(-i.CreatedDaysAgo));
        foreach (var o in s.Orders)
        {
            var p = s.Users.First(u => u.Profile.Username == o.Username).Profile;
            var time = TimeSpan.TryParse(o.Time, CultureInfo.InvariantCulture, out var t) ? t : TimeSpan.Zero;
            (o.OrderDate, o.VendorName, o.CustomerId, o.CustomerName) = (today.AddDays(-o.DaysAgo) + time, s.VendorName(o.PartnerCode), p.CustCode, p.CustName);
        }
        foreach (var b in s.Bills) (b.VendorName, b.BillDate, b.DueDate) = (s.VendorName(b.PartnerCode), today.AddDays(-b.BillDaysAgo), today.AddDays(-b.DueDaysAgo));
        foreach (var t in s.Tickets) (t.CreatedDate, t.UpdatedDate) = (today.AddDays(-t.CreatedDaysAgo), today.AddDays(-t.UpdatedDaysAgo));
        foreach (var n in s.Notifications) n.CreatedDate = today.AddDays(-n.CreatedDaysAgo);
        s.NextOrder = s.Orders.Select(o => Number(o.OrderId)).DefaultIfEmpty(1000).Max() + 1;
        s.NextTicket = s.Tickets.Select(t => Number(t.TicketNo)).DefaultIfEmpty(1000).Max() + 1;
        return s;
    }

    static int Number(string id) => int.TryParse(new string(id.Where(char.IsDigit).ToArray()), out var n) ? n : 0;
    string VendorName(string code) => Vendors.FirstOrDefault(v => v.Code == code)?.Name ?? code;

    public Item? Find(string cartKey) => Items.FirstOrDefault(i => i.Key == cartKey);
    public Dictionary<string, int> CartOf(User u) =>
        Carts.TryGetValue(u.Profile.Username, out var c) ? c : Carts[u.Profile.Username] = [];
    public HashSet<string> SavedOf(User u) =>
        Saved.TryGetValue(u.Profile.Username, out var c) ? c : Saved[u.Profile.Username] = [];
    public IEnumerable<Order> OrdersOf(User u) => Orders.Where(o => o.Username == u.Profile.Username);

    /// <summary>This user's bills, of one vendor when vendor (code or name) is given.</summary>
    public List<Bill> BillsOf(User u, string vendor)
    {
        lock (this)
            return Bills.Where(b => b.Username == u.Profile.Username
                && (vendor == "" || StubServer.Same(b.PartnerCode, vendor) || StubServer.Same(b.VendorName, vendor))).ToList();
    }

    /// <summary>The app's ItemDto: camelCase keys, with this user's cart quantity and saved flag.</summary>
    public Dictionary<string, object?> ItemJson(Item i, User u) => new()
    {
        ["name"] = i.Name, ["packSize"] = i.PackSize, ["boxSize"] = i.BoxSize, ["price"] = i.Price, ["ptr"] = i.Ptr, ["pts"] = i.Pts,
        ["stock"] = i.Stock, ["manufacturer"] = i.Manufacturer, ["partnerCode"] = i.PartnerCode, ["vendorName"] = i.VendorName,
        ["itemCode"] = i.ItemCode, ["itemAlterCode"] = i.ItemAlterCode, ["scheme"] = i.Scheme,
        ["cartQty"] = CartOf(u).GetValueOrDefault(i.Key), ["isSaved"] = SavedOf(u).Contains(i.Key), ["otc"] = i.Otc,
        ["customerId"] = u.Profile.CustCode, ["creationdate"] = i.Created.ToString("yyyy-MM-dd", CultureInfo.InvariantCulture),
    };
}
