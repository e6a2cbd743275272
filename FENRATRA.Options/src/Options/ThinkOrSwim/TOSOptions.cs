/*
 * Talks to the thinkorswim web server over HTTP to log in and to fetch stock quotes, option chains
 * and option quotes, turning the JSON replies into the library's Stock and option types. Login
 * must run first: it stores a session cookie and the account's UserProperties. Every later request
 * built by the PrepareRequest overloads carries that cookie, and form posts also carry an
 * accountCode field taken from those properties. The public getters pass symbols through
 * TranslateSymbol, post form fields to the JSON endpoints and deserialize the replies with
 * Json.NET. Web failures surface as CommunicationException wrapping the WebException.
 */
using System;
using System.Collections;
using System.IO;
using System.Net;
using System.Text;
using System.Web;
using Newtonsoft.Json;
using System.Collections.Generic;

namespace FENRATRA.Options.ThinkOrSwim {
    class TOSOptions : IOptionProvider {
        #region Properties

        /// <summary>
        /// True once Login has stored any cookie from its first response, even if the credential
        /// check that follows fails.
        /// </summary>
        public bool LoggedIn {
            get { return cookie != String.Empty; }
        }

        public bool Updateable {
            get { return true; }
        }

        public int Frequency {
            get { return 1250; }
        }

        public string LastUsername { get; private set; }

        public string LastPassword { get; private set; }

        /// <summary>
        /// The provider's web server, a setting like the library's others.
        /// </summary>
        internal static string Root {
            // Read on every access, and falls back to the public site when the setting is absent.
            get { return BC4Helper.GetBC4Setting("Options", "Provider Root", "https://www.thinkorswim.com"); }
        }

        #endregion

        #region IOptionProvider Members

        /// <summary>
        /// Makes three requests in order: a GET of the login page for session cookies, a form POST
        /// of the credentials sent with those cookies, and a GET of the user properties JSON, whose
        /// account code is then added to later posts. Returns false when the first reply sets no
        /// cookie or when the credentials post answers 200.
        /// </summary>
        public virtual bool Login(string user, string password) {
            try {
                // Stored before any request, so they hold the last attempt even when it fails.
                LastUsername = user;
                LastPassword = password;

                // Get the initial cookie
                HttpWebRequest req = PrepareRequest(Root + "/tos/displayWbtLogin.tos?loginTarget=/wbt/WBT.tos");

                // Pull the cookie from the initial request.
                HttpWebResponse resp = (HttpWebResponse)req.GetResponse();
                if(resp.Headers[HttpResponseHeader.SetCookie] == null)
                    return false;

                StringBuilder sb = new StringBuilder();
                // Each comma-separated cookie keeps only its name=value part before the first ';',
                // so "A=1; path=/, B=2; path=/" becomes "A=1; B=2; ".
                foreach(string s in resp.Headers[HttpResponseHeader.SetCookie].Split(new char[] { (',') })) {
                    sb.Append(s.Split(new char[] { ';' })[0]);
                    sb.Append("; ");
                }

                // Close that response
                cookie = sb.ToString();
                resp.Close();

                // Prepare the actual login request, POST values here.
                StringBuilder post = new StringBuilder();

                post.Append("loginName=");
                post.Append(HttpUtility.UrlEncode(user));
                post.Append("&domainName=tos&loginPassword=");
                post.Append(HttpUtility.UrlEncode(password));
                post.Append("&server_submit.x=49&server_submit.y=7&server_submit=Login");

                // PrepareRequest writes the post body here. properties is still null on a first
                // login, so no accountCode is prepended unless an earlier login set it.
                req = PrepareRequest(Root + "/tos/wbt/wbtLoginVerification.tos?loginTarget=/wbt/WBT.tos", post.ToString(), false, Root + "/tos/displayWbtLogin.tos?loginTarget=/wbt/WBT.tos");
                req.Headers.Add(HttpRequestHeader.Cookie, cookie);
                req.Headers.Add(HttpRequestHeader.AcceptLanguage, "en-us");
                // With redirects off, the status seen is that of the verification reply itself,
                // not of the page it points to.
                req.AllowAutoRedirect = false;

                resp = (HttpWebResponse)req.GetResponse();
                HttpStatusCode status = resp.StatusCode;
                resp.Close();

                // Only a status other than 200 counts as success, so a redirect reply lands past
                // this check. Error statuses never reach here because GetResponse throws a
                // WebException for them.
                if(status == HttpStatusCode.OK)
                    return false;

                // Built directly rather than through PrepareRequest, so it is a plain GET without
                // the Accept-Language or AJAX headers.
                HttpWebRequest propertiesRequest = (HttpWebRequest)WebRequest.Create(Root + "/tos/wbt/userPropertiesJSON.jsp");
                propertiesRequest.Referer = Root + "/tos/wbt/WBT.tos";
                propertiesRequest.Headers.Add(HttpRequestHeader.Cookie, cookie);
                propertiesRequest.Method = "GET";

                HttpWebResponse propertiesResponse = (HttpWebResponse)propertiesRequest.GetResponse();
                string text = new StreamReader(propertiesResponse.GetResponseStream()).ReadToEnd();
                propertiesResponse.Close();

                // Throws NoAccountException or FormatException when the text holds no usable
                // account. Unlike WebException, these are not caught here.
                properties = new UserProperties(text);
            } catch(WebException ex) {
                throw new CommunicationException("Provider communication error.", ex);
            }

            return true;
        }

        public Stock GetStock(Stock stock) {
            // Passing an existing Stock asks only for updated fields.
            return GetStock(stock.Symbol, true);
        }

        public Stock GetStock(string symbol) {
            return GetStock(symbol, false);
        }

        public Stock GetStock(string symbol, bool updates) {
            symbol = TranslateSymbol(symbol);
            // The symbol is inserted as given after translation; for example "*SPX" posts
            // "symbol=SPX&field=LastX&field=Open&field=HighPrice&field=LowPrice".
            string post = "symbol="+symbol+"&field=LastX&field=Open&field=HighPrice&field=LowPrice";

            if(updates)
                post = "updatesOnly=true&" + post;

            try {
                HttpWebRequest req = PrepareRequest(Root + "/tos/json/quote",
                                                    post);

                StreamReader reader = new StreamReader(req.GetResponse().GetResponseStream());

                // The reply is URL-decoded as UTF-8 before it is parsed as JSON.
                string text = HttpUtility.UrlDecode(reader.ReadToEnd(), Encoding.UTF8);
                reader.Close();

                TosQuoteList tosList = JsonConvert.DeserializeObject<TosQuoteList>(text);

                // Returns null rather than throwing when the reply holds no quotes.
                if(tosList.Quotes == null || tosList.Quotes.Length == 0)
                    return null;

                return tosList.Quotes[0];
            } catch(WebException ex) {
                throw new CommunicationException("Provider communication error.", ex);
            }
        }

        public StockOptionChainCollection GetChains(string stockSymbol) {
            stockSymbol = TranslateSymbol(stockSymbol);
            StockOptionChainCollection chains = new StockOptionChainCollection();
            try {
                HttpWebRequest req = PrepareRequest(Root + "/tos/json/option-chain",
                                                    "symbol=" + stockSymbol);

                StreamReader reader = new StreamReader(req.GetResponse().GetResponseStream());

                string text = reader.ReadToEnd();
                reader.Close();

                TosChain tosChain = JsonConvert.DeserializeObject<TosChain>(text);
                // A symbol without options comes back with an error and no series.
                if(tosChain.Series == null)
                    return null;

                // Each series becomes one chain holding its days to expiry, with calls and puts
                // keyed by strike. Each pair adds one call and one put at the same strike.
                foreach(TosChainSeries series in tosChain.Series) {
                    StockOptionChain chain = new StockOptionChain();
                    chain.DaysToExpire = series.DaysToExpire;

                    foreach(TosOptionPair pair in series.Pairs) {
                        chain.Calls.Add(pair.Strike, new StockOption(pair.CallOpra, pair.Strike, StockOptionType.Call));
                        chain.Puts.Add(pair.Strike, new StockOption(pair.PutOpra, pair.Strike, StockOptionType.Put));
                    }

                    chains.Add(chain);
                }
            } catch(WebException ex) {
                throw new CommunicationException("Provider communication error.", ex);
            }

            return chains;
        }

        public StockOptionChainCollection GetChains(Stock stock) {
            return GetChains(stock.Symbol);
        }

        public StockOptionChain GetChain(DateTime expiration, string stockSymbol) {
            StockOptionChainCollection chains = GetChains(stockSymbol);

            // Compares expirations with exact DateTime equality, so any time-of-day difference
            // gives no match and null.
            foreach(StockOptionChain chain in chains)
                if(chain.Expiration == expiration)
                    return chain;

            return null;
        }

        /// <summary>
        /// Same search as the symbol overload, reached through GetChains(Stock).
        /// </summary>
        public StockOptionChain GetChain(DateTime expiration, Stock stock) {
            StockOptionChainCollection chains = GetChains(stock);

            foreach(StockOptionChain chain in chains)
                if(chain.Expiration == expiration)
                    return chain;

            return null;
        }

        public StockOptionQuotes GetQuotes(StockOptionChain chain) {
            return GetQuotes(chain, false, StockOptionType.Both);
        }

        public StockOptionQuotes GetQuotes(StockOptionChain chain, bool updates) {
            return GetQuotes(chain, updates, StockOptionType.Both);
        }

        /// <summary>
        /// Posts every call and put symbol of the chain in one request. It then matches each
        /// returned quote back to its option by symbol and files it under Call or Put by strike.
        /// </summary>
        public StockOptionQuotes GetQuotes(StockOptionChain chain, bool updates, StockOptionType type) {
            StockOptionQuotes quotes = new StockOptionQuotes();
            quotes.Add(StockOptionType.Call, new SortedList<float, StockOptionQuote>());
            quotes.Add(StockOptionType.Put, new SortedList<float, StockOptionQuote>());

            // Maps the symbols sent to their options so the replies can be paired. A symbol
            // present twice in the chain throws ArgumentException from Dictionary.Add.
            Dictionary<string, StockOption> options = new Dictionary<string, StockOption>();

            StringBuilder post = new StringBuilder("notouch=true");
            if(updates)
                post.Append("&updatesOnly=true");

            // Record and build post string
            foreach(StockOption option in chain.Calls.Values) {
                options.Add(option.Symbol, option);
                // Each symbol is sent with a leading '.' but stored in the map without it.
                post.Append("&symbol=.");
                post.Append(option.Symbol);
            }

            foreach(StockOption option in chain.Puts.Values) {
                options.Add(option.Symbol, option);
                post.Append("&symbol=.");
                post.Append(option.Symbol);
            }

            post.Append("&field=BidX&field=AskX&field=Volume&field=Intrinsic&field=ImpVolatility&field=OpenInterest&field=TheoPrice");
            post.Append("&field=Delta&field=Gamma&field=Theta&field=Rho&field=Vega");

            {
                HttpWebRequest req = PrepareRequest(Root + "/tos/json/quote",
                                                    post.ToString());

                try {
                    StreamReader reader = new StreamReader(req.GetResponse().GetResponseStream());

                    string text = reader.ReadToEnd();
                    reader.Close();

                    TosQuoteList quoteList = JsonConvert.DeserializeObject<TosQuoteList>(text);

                    // A reply symbol missing from the map throws KeyNotFoundException, and two
                    // quotes at one strike throw from SortedList.Add; neither exception is
                    // wrapped.
                    foreach(TosQuote quote in quoteList.Quotes) {
                        StockOption option = options[quote.Symbol];
                        StockOptionQuote newQuote = quote;
                        newQuote.Option = option;

                        if(option.Type == StockOptionType.Call)
                            quotes[StockOptionType.Call].Add(option.Strike, newQuote);
                        else if(option.Type == StockOptionType.Put)
                            quotes[StockOptionType.Put].Add(option.Strike, newQuote);
                    }
                } catch(WebException ex) {
                    throw new CommunicationException("Provider communication error.", ex);
                } catch(IOException ex) {
                    throw new CommunicationException("Provider communication error.", ex);
                }

                return quotes;
            }
        }

        #endregion

        /// <summary>
        /// Empty until Login reads a Set-Cookie header; PrepareRequest sends it whenever it is
        /// non-empty.
        /// </summary>
        internal string cookie = String.Empty;
        internal UserProperties properties;

        /// <summary>
        /// Builds a GET with no body and no AJAX headers.
        /// </summary>
        internal virtual HttpWebRequest PrepareRequest(string url) {
            return PrepareRequest(url, false);
        }

        /// <summary>
        /// Builds a form POST with AJAX headers and no referer, as the JSON endpoints use.
        /// </summary>
        internal virtual HttpWebRequest PrepareRequest(string url, string post) {
            return PrepareRequest(url, post, true);
        }

        internal virtual HttpWebRequest PrepareRequest(string url, string post, bool ajax) {
            return PrepareRequest(url, post, ajax, null);
        }

        /// <summary>
        /// Writes the body immediately, so the returned request is ready for GetResponse.
        /// </summary>
        internal virtual HttpWebRequest PrepareRequest(string url, string post, bool ajax, string referer) {
            HttpWebRequest req = PrepareRequest(url, ajax);
            req.Method = "POST";
            req.ContentType = "application/x-www-form-urlencoded";

            // After login, every post gets the account code first, so "symbol=SPX" becomes
            // "accountCode=123&symbol=SPX". A post that already contains the text accountCode
            // anywhere is left as it is.
            if(!post.Contains("accountCode") && properties != null)
                post = "accountCode=" + properties.AccountCode.ToString() + "&" + post;

            // Code page 28591 is ISO-8859-1, which uses one byte per character, so ContentLength
            // equals the post string's length.
            byte[] buffer = Encoding.GetEncoding(28591).GetBytes(post);

            req.ContentLength = buffer.Length;
            req.Method = "POST";

            req.Headers.Add(HttpRequestHeader.CacheControl, "no-cache");
            req.Headers.Add("UA-CPU", "x86");
            req.KeepAlive = true;

            if(!String.IsNullOrEmpty(referer))
                req.Referer = referer;

            try {
                req.GetRequestStream().Write(buffer, 0, buffer.Length);
            } catch(WebException ex) {
                throw new CommunicationException("Provider communication error", ex);
            }

            return req;
        }

        /// <summary>
        /// Base request for every overload: a 15 second timeout, Accept-Language, the session
        /// cookie when present, and the AJAX headers only when asked for.
        /// </summary>
        internal virtual HttpWebRequest PrepareRequest(string url, bool ajax) {
            // Set up request
            HttpWebRequest req = (HttpWebRequest)WebRequest.Create(url);
            // In milliseconds, as HttpWebRequest.Timeout expects.
            req.Timeout = 15000;

            req.Headers.Add(HttpRequestHeader.AcceptLanguage, "en-us");
            if(cookie != String.Empty)
                req.Headers.Add(HttpRequestHeader.Cookie, cookie);

            // TOS pretends that all requests are AJAX even when they're not.
            // Most providers check for AJAX requests so to be safe, we'll include
            // the headers for AJAX requests.
            if(ajax) {
                req.Headers.Add(HttpRequestHeader.Pragma, "no-cache");
                req.Headers.Add(HttpRequestHeader.CacheControl, "no-cache");
                req.Headers.Add("X-Requested-With", "XMLHttpRequest");
                req.Headers.Add("X-Prototype-Version", "1.6.0");
            }

            req.Accept = "text/javascript, text/html, application/xml, text/xml, */*";
            return req;
        }

        internal virtual string TranslateSymbol(string symbol) {
            // Drops a leading '*', so "*SPX" becomes "SPX"; an empty string throws
            // IndexOutOfRangeException.
            if(symbol[0] == '*')
                symbol = symbol.Substring(1, symbol.Length - 1);

            return symbol;
        }
    }
}
