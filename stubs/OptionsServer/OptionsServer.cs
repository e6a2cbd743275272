// Stand-in for the options provider's web server (the broker's site that TOSOptions logs in to and
// reads quotes and option chains from). A small HttpListener server on 127.0.0.1 that answers the
// same URLs, form fields and JSON shapes, computing chains and quotes (Black-Scholes) from the
// market data file it ships. Usage: OptionsServer.exe PORT [market.txt]
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Web;

static class OptionsServer
{
    class Stock { public double Last, Open, High, Low, Vol; public List<double> Strikes = new List<double>(); }
    class Session { public string User; public Dictionary<string, string> Sent = new Dictionary<string, string>(); }

    static readonly Dictionary<string, Stock> stocks = new Dictionary<string, Stock>();
    static readonly Dictionary<string, string[]> users = new Dictionary<string, string[]>();
    static readonly Dictionary<string, Session> sessions = new Dictionary<string, Session>();
    static readonly List<int> expiries = new List<int>();
    static readonly DateTime started = DateTime.Now;
    const double Rate = 0.03;

    static void Main(string[] args)
    {
        string file = args.Length > 1 ? args[1] : Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "market.txt");
        foreach (string line in File.ReadAllLines(file))
        {
            string[] w = line.Split(new[] { ' ', '\t' }, StringSplitOptions.RemoveEmptyEntries);
            if (w.Length == 0 || w[0].StartsWith("#")) continue;
            Func<int, double> d = i => double.Parse(w[i], CultureInfo.InvariantCulture);
            switch (w[0])
            {
                case "stock": stocks[w[1]] = new Stock { Last = d(2), Open = d(3), High = d(4), Low = d(5), Vol = d(6) }; break;
                case "strikes": for (double k = d(2); k <= d(3) + 1e-9; k += d(4)) stocks[w[1]].Strikes.Add(k); break;
                case "expiries": expiries.AddRange(w.Skip(1).Select(int.Parse)); break;
                case "user": users[w[1]] = new[] { w[2], w[3] }; break;
            }
        }
        HttpListener listener = new HttpListener();
        listener.Prefixes.Add("http://127.0.0.1:" + args[0] + "/");
        listener.Start();
        Console.WriteLine("Options provider stand-in on http://127.0.0.1:" + args[0] + "/");
        while (true)
        {
            HttpListenerContext c = listener.GetContext();
            try { Answer(c); }
            catch (Exception ex) { Console.WriteLine(ex); c.Response.StatusCode = 500; }
            c.Response.Close();
        }
    }

    static void Answer(HttpListenerContext c)
    {
        string path = c.Request.Url.AbsolutePath;
        var form = HttpUtility.ParseQueryString(c.Request.HasEntityBody ? new StreamReader(c.Request.InputStream).ReadToEnd() : "");
        string cookie = (c.Request.Headers["Cookie"] ?? "").Split(';').Select(s => s.Trim()).FirstOrDefault(s => s.StartsWith("JSESSIONID=")) ?? "";
        Session session;
        sessions.TryGetValue(cookie, out session);
        Console.WriteLine(c.Request.HttpMethod + " " + path + " " + string.Join("&", form.AllKeys.Select(k => k + "=" + (k == "loginPassword" ? "***" : form[k]))));

        if (path == "/tos/displayWbtLogin.tos")
        {
            string id = "JSESSIONID=" + Guid.NewGuid().ToString("N");
            sessions[id] = new Session();
            c.Response.Headers.Add("Set-Cookie", id + "; Path=/");
            Write(c, "text/html", "<html><body>Login</body></html>");
        }
        else if (path == "/tos/wbt/wbtLoginVerification.tos")
        {
            string[] user;
            if (session != null && users.TryGetValue(form["loginName"] ?? "", out user) && user[0] == form["loginPassword"])
            {
                session.User = form["loginName"];
                c.Response.StatusCode = 302;
                c.Response.RedirectLocation = "/tos/wbt/WBT.tos";
            }
            else
                Write(c, "text/html", "<html><body>Login failed</body></html>");
        }
        else if (session == null || session.User == null)
            c.Response.StatusCode = 401;
        else if (path == "/tos/wbt/userPropertiesJSON.jsp")
        {
            string account = users[session.User][1];
            Write(c, "text/javascript", "{ user: '" + session.User + "', accounts: [" + (account == "-" ? "" : "{code: '" + account + "', name: 'Individual'}") + "], prefs: {} }");
        }
        else if (path == "/tos/json/option-chain")
            Write(c, "application/json", Chain(form["symbol"]));
        else if (path == "/tos/json/quote")
            Write(c, "application/json", Quotes(session, form.GetValues("symbol") ?? new string[0], form.GetValues("field") ?? new string[0], form["updatesOnly"] == "true"));
        else
            c.Response.StatusCode = 404;
    }

    static void Write(HttpListenerContext c, string type, string text)
    {
        byte[] body = Encoding.UTF8.GetBytes(text);
        c.Response.ContentType = type;
        c.Response.ContentLength64 = body.Length;
        c.Response.OutputStream.Write(body, 0, body.Length);
    }

    static string F(double v) { return v.ToString("0.00##", CultureInfo.InvariantCulture); }

    static string OptionSymbol(string symbol, int days, char type, double strike)
    {
        return symbol + DateTime.Today.AddDays(days).ToString("yyMMdd") + type + ((long)Math.Round(strike * 1000)).ToString("00000000");
    }

    static string Chain(string symbol)
    {
        Stock s;
        if (!stocks.TryGetValue(symbol ?? "", out s) || s.Strikes.Count == 0)
            return "{\"underlying\":\"" + symbol + "\",\"error\":\"No options for this symbol\"}";
        var series = expiries.Select(days => "{\"daysToExpire\":" + days + ",\"strikeCount\":" + s.Strikes.Count + ",\"midStrike\":" + (int)s.Strikes[s.Strikes.Count / 2] + ",\"optionPairs\":[" +
            string.Join(",", s.Strikes.Select(k => "{\"callOpra\":\"" + OptionSymbol(symbol, days, 'C', k) + "\",\"putOpra\":\"" + OptionSymbol(symbol, days, 'P', k) + "\",\"strike\":" + F(k) + "}")) + "]}");
        return "{\"underlying\":\"" + symbol + "\",\"baseType\":\"EQUITY\",\"optionSeries\":[" + string.Join(",", series) + "]}";
    }

    /// <summary>The last price drifts slowly around the file's, so quotes change while a window watches.</summary>
    static double Last(Stock s)
    {
        return Math.Round(s.Last * (1 + 0.004 * Math.Sin(2 * Math.PI * (DateTime.Now - started).TotalSeconds / 60)), 2);
    }

    static string Quotes(Session session, string[] symbols, string[] fields, bool updatesOnly)
    {
        var quotes = new List<string>();
        foreach (string requested in symbols)
        {
            string symbol = requested.TrimStart('.');
            Dictionary<string, double> values = Values(symbol);
            if (values == null) continue;
            var sent = new List<string>();
            foreach (string field in fields.Where(values.ContainsKey))
            {
                string value = field == "Volume" || field == "OpenInterest" ? values[field].ToString("0", CultureInfo.InvariantCulture) : F(values[field]), key = symbol + "/" + field, before;
                if (updatesOnly && session.Sent.TryGetValue(key, out before) && before == value) continue;
                session.Sent[key] = value;
                sent.Add("\"field_" + field + "\":[\"" + value + "\"]");
            }
            if (sent.Count > 0 || !updatesOnly)
                quotes.Add("{\"symbol\":\"" + symbol + "\"" + string.Concat(sent.Select(f => "," + f)) + "}");
        }
        return "{\"quotelist\":[" + string.Join(",", quotes) + "]}";
    }

    /// <summary>A stock's prices, or an option's from Black-Scholes on the stock's last price.</summary>
    static Dictionary<string, double> Values(string symbol)
    {
        Stock s;
        if (stocks.TryGetValue(symbol, out s))
        {
            double last = Last(s);
            return new Dictionary<string, double> { { "LastX", last }, { "Open", s.Open }, { "HighPrice", Math.Max(s.High, last) }, { "LowPrice", Math.Min(s.Low, last) } };
        }
        foreach (var pair in stocks)
            foreach (int days in expiries)
                foreach (double k in pair.Value.Strikes)
                    foreach (char type in "CP")
                        if (OptionSymbol(pair.Key, days, type, k) == symbol)
                            return Option(pair.Value, days / 365.0, k, type == 'C');
        return null;
    }

    static double N(double x) { return 0.5 * (1 + Erf(x / Math.Sqrt(2))); }
    static double Pdf(double x) { return Math.Exp(-x * x / 2) / Math.Sqrt(2 * Math.PI); }
    static double Erf(double x)
    {
        double t = 1 / (1 + 0.3275911 * Math.Abs(x));
        double y = 1 - ((((1.061405429 * t - 1.453152027) * t + 1.421413741) * t - 0.284496736) * t + 0.254829592) * t * Math.Exp(-x * x);
        return x >= 0 ? y : -y;
    }

    static Dictionary<string, double> Option(Stock stock, double t, double k, bool call)
    {
        double s = Last(stock), v = stock.Vol, sq = Math.Sqrt(t), disc = Math.Exp(-Rate * t);
        double d1 = (Math.Log(s / k) + (Rate + v * v / 2) * t) / (v * sq), d2 = d1 - v * sq;
        double theo = call ? s * N(d1) - k * disc * N(d2) : k * disc * N(-d2) - s * N(-d1);
        double spread = 0.05 + 0.02 * theo;
        double decay = -s * Pdf(d1) * v / (2 * sq);
        return new Dictionary<string, double>
        {
            { "TheoPrice", theo }, { "BidX", Math.Max(0, theo - spread) }, { "AskX", theo + spread },
            { "Intrinsic", call ? Math.Max(0, s - k) : Math.Max(0, k - s) }, { "ImpVolatility", v * 100 },
            { "Volume", Math.Round(2000 * Math.Exp(-Math.Abs(s - k) / 4)) }, { "OpenInterest", Math.Round(15000 * Math.Exp(-Math.Abs(s - k) / 8)) },
            { "Delta", call ? N(d1) : N(d1) - 1 }, { "Gamma", Pdf(d1) / (s * v * sq) }, { "Vega", s * Pdf(d1) * sq / 100 },
            { "Theta", (call ? decay - Rate * k * disc * N(d2) : decay + Rate * k * disc * N(-d2)) / 365 },
            { "Rho", (call ? k * t * disc * N(d2) : -k * t * disc * N(-d2)) / 100 }
        };
    }
}
