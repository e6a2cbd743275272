/*
 * Drives the library's option windows from start to finish against an options server process. The
 * constructor starts that process on a random port and points the library's "Provider Root"
 * registry value at it, and Dispose kills it. Each test queues handlers with Helpers.OnDialog and
 * then calls a BC4Helper method that blocks in a modal loop. Each handler queues the handler for
 * the next dialog before clicking the button that opens it, and stores what it reads in locals
 * that the asserts check once the call returns. Settings and Prices build the database and
 * unmanaged price memory that those calls take.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Windows.Forms;
using FENRATRA.Options;
using FENRATRA.QualaLin;
using FENRATRA.Utils;
using Microsoft.Win32;
using Xunit;

namespace FENRATRA.Tests
{
    /// <summary>
    /// The library's jobs as the host calls them, against the provider stand-in started for each
    /// test class; the library finds it through its "Provider Root" setting.
    /// </summary>
    public class OptionsTests : IDisposable
    {
        /// <summary>
        /// The options server process for this test class, started in the constructor and killed in
        /// Dispose.
        /// </summary>
        readonly Process server;

        public OptionsTests()
        {
            // The port comes from 40000 to 50000, apart from the 20000 to 40000 range that
            // Helpers.Serve draws from.
            int port = new Random().Next(40000, 50000);
            server = Process.Start(new ProcessStartInfo("mono", "\"" + Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "OptionsServer.exe") + "\" " + port) { UseShellExecute = false, RedirectStandardOutput = true });
            // Blocks until the server writes its first line, so no test starts before the process
            // has got that far.
            server.StandardOutput.ReadLine();
            // The library reads the server's address from this registry value, so it must be set
            // before any BC4Helper call.
            Registry.SetValue(@"HKEY_CURRENT_USER\Software\VB and VBA Program Settings\QualaLin4\Options", "Provider Root", "http://127.0.0.1:" + port);
        }

        public void Dispose()
        {
            // One test kills the server itself, and Kill on a process that has already exited
            // throws, so the process is checked first.
            if (!server.HasExited)
                server.Kill();
        }

        /// <summary>
        /// Each call makes a new database with the settings schema. A null user leaves both
        /// credentials unset, which the realtime test relies on to get the failed-login prompt.
        /// </summary>
        static Settings Settings(string user, string password)
        {
            Settings settings = new Settings(Helpers.Database("settings.sql"));
            if (user != null)
            {
                settings["optionsUser"] = user;
                settings["optionsPassword"] = password;
            }
            return settings;
        }

        /// <summary>Runs act with culture on this thread and on the threads started meanwhile.</summary>
        static void InCulture(System.Globalization.CultureInfo culture, Action act)
        {
            // The previous culture is saved so it can be restored afterwards.
            // DefaultThreadCurrentCulture is reset to null, not to its old value.
            var before = System.Threading.Thread.CurrentThread.CurrentCulture;
            // Threads created while act runs take DefaultThreadCurrentCulture, so both settings
            // are needed for the library's worker threads to see the culture too.
            System.Threading.Thread.CurrentThread.CurrentCulture = System.Globalization.CultureInfo.DefaultThreadCurrentCulture = culture;
            try
            {
                act();
            }
            finally
            {
                System.Threading.Thread.CurrentThread.CurrentCulture = before;
                System.Globalization.CultureInfo.DefaultThreadCurrentCulture = null;
            }
        }

        [DllImport("libc")]
        static extern IntPtr mmap(IntPtr address, UIntPtr length, int protection, int flags, int fd, IntPtr offset);

        /// <summary>The 32-bit host's price block, below 2 GB: +12 the data, +16 the count, 48-byte records.</summary>
        static IntPtr Prices(int count)
        {
            // Allocates count * 48 + 128 bytes. For 200 records that is 9728 bytes, with the
            // records running from offset 64 to 9664.
            IntPtr mem = mmap(IntPtr.Zero, (UIntPtr)(count * 48 + 128), 0x3, 0x02 | 0x20 | 0x40, -1, IntPtr.Zero);
            // The block is a pointer at offset 0 to a structure at offset 8, whose data pointer
            // points to offset 64. IntPtr.ToInt32 throws OverflowException in a 64-bit process
            // when an address does not fit in 32 bits.
            IntPtr strct = mem + 8, data = mem + 64;
            Marshal.WriteInt32(mem, strct.ToInt32());
            Marshal.WriteInt32(strct + 12, data.ToInt32());
            Marshal.WriteInt32(strct + 16, count);
            for (int i = 0; i < count; i++)
            {
                // The close is a sine swing of ±5 around 50 plus a 0.01 rise a day. For example, i
                // = 0 gives exactly 50.
                float close = (float)(50 + 5 * Math.Sin(i / 9.0) + i * 0.01);
                // Dates run from count days before today up to yesterday: i = 0 is today minus
                // count and i = count - 1 is today minus 1.
                Marshal.WriteInt64(data + i * 48, BitConverter.DoubleToInt64Bits(DateTime.Today.AddDays(i - count).ToOADate()));
                // Marshal has no float writer, so the float's bits go in as an Int32, once at each
                // of the four offsets.
                foreach (int at in new[] { 8, 12, 16, 20 })
                    Marshal.WriteInt32(data + i * 48 + at, BitConverter.ToInt32(BitConverter.GetBytes(close), 0));
                Marshal.WriteInt64(data + i * 48 + 24, 2000000000L);
            }
            return mem;
        }

        [Fact]
        public void RealtimeWindowFillsAndRefreshesAfterAFailedLoginAndTheLoginDialog()
        {
            Settings settings = Settings(null, null);
            string[] row = null;
            string highlighted = null, title = null;
            bool timeValueFollowsAsk = false;
            StockOptionType[] shown = null, switched = null;
            long switching = 0;
            // No credentials are stored, so the first dialog is the failed-login prompt. Retry
            // leads to the login dialog and OK to the realtime window, and each handler registers
            // the next one before its click.
            Helpers.OnDialog("Retry", failed =>
            {
                Helpers.OnDialog("OK", login =>
                {
                    // The user box is the text box without a password mask, and the password box
                    // is the one with it.
                    Helpers.Find<TextBox>(login, t => !t.UseSystemPasswordChar).Text = "demo";
                    Helpers.Find<TextBox>(login, t => t.UseSystemPasswordChar).Text = "secret";
                    Helpers.OnDialog("What If?", window =>
                    {
                        var list = Helpers.Find<ListView>(window, l => l.Name == "list");
                        var timer = new Timer { Interval = 500 };
                        int ticks = 0;
                        timer.Tick += (s, e) =>
                        {
                            // A few refreshes after the list filled, the window is read and closed.
                            if (list.Items.Count == 0 || ++ticks < 8) return;
                            timer.Stop();
                            row = list.Items.Cast<ListViewItem>().First().SubItems.Cast<ListViewItem.ListViewSubItem>().Select(i => i.Text).ToArray();
                            highlighted = list.Items.Cast<ListViewItem>().Where(i => i.SubItems[5].Font.Bold).Select(i => i.SubItems[5].Text).FirstOrDefault();
                            title = window.Text;
                            // Out of the money, a call's time value is its whole ask.
                            timeValueFollowsAsk = list.Items.Cast<ListViewItem>().Where(i => float.Parse(i.SubItems[5].Text) > 55).All(i => i.SubItems[7].Text == i.SubItems[2].Text);

                            // Puts at once; then a click on Puts that lands while Calls is still loading.
                            Func<StockOptionType[]> types = () => list.Items.Cast<ListViewItem>().Select(i => ((StockOptionQuote)i.Tag).Option.Type).Distinct().ToArray();
                            var watch = Stopwatch.StartNew();
                            // Setting Checked runs the change handler at once, and the stopwatch
                            // measures how long the switch to Puts blocks the UI thread.
                            Helpers.Find<RadioButton>(window, r => r.Name == "inPuts").Checked = true;
                            switching = watch.ElapsedMilliseconds;
                            shown = types();
                            // This one-millisecond timer can only fire while the DoEvents loop
                            // below pumps messages, so Puts is checked again just after Calls,
                            // while Calls is still loading.
                            var second = new Timer { Interval = 1 };
                            second.Tick += (s2, e2) => { second.Stop(); Helpers.Find<RadioButton>(window, r => r.Name == "inPuts").Checked = true; };
                            second.Start();
                            Helpers.Find<RadioButton>(window, r => r.Name == "inCalls").Checked = true;
                            // About 200 ms of pumping, enough for the second timer and any pending
                            // list updates to run before the types are read again.
                            for (int i = 0; i < 10; i++) { Application.DoEvents(); System.Threading.Thread.Sleep(20); }
                            switched = types();
                            window.Close();
                        };
                        timer.Start();
                    });
                    Helpers.Click(login, "OK");
                });
                Helpers.Click(failed, "Retry");
            });
            // On a machine whose decimal separator is a comma; the feed's numbers have a dot.
            var german = new System.Globalization.CultureInfo("de-DE");
            InCulture(german, () => new BC4Helper().ShowRealtimeOptions(IntPtr.Zero, "XYZ", settings));

            // A new Settings over the same database reads "demo", which shows that the user typed
            // in the login dialog was stored.
            Assert.Equal("demo", new Settings(settings.Database)["optionsUser"]);
            Assert.NotNull(row);
            Assert.NotEqual("?", row[0]);
            Assert.Equal("40", row[5]);
            // The German culture is passed explicitly because the cell uses a comma as its decimal
            // separator.
            Assert.InRange(double.Parse(row[6], german), 11.9, 12.7);
            Assert.Equal("52,5", highlighted);
            // The title's "51,10" shows the open price formatted under the culture set by
            // InCulture.
            Assert.StartsWith("XYZ - Open: 51,10", title);
            Assert.True(timeValueFollowsAsk);
            Assert.InRange(switching, 0, 5000);
            Assert.Equal(new[] { StockOptionType.Put }, shown);
            Assert.Equal(new[] { StockOptionType.Put }, switched);
        }

        [Fact]
        public void TheRealtimeWindowClosesAfterItsCommunicationErrorIsCancelled()
        {
            bool forced = false;
            // The guard is created here but only started once the window is up. Its tick disposes
            // the window and sets forced.
            Timer guard = new Timer { Interval = 20000 };
            Helpers.OnDialog("What If?", window =>
            {
                // A window still open after twenty seconds is closed by force.
                guard.Tick += (s, e) => { guard.Stop(); forced = true; window.Dispose(); };
                guard.Start();
                var list = Helpers.Find<ListView>(window, l => l.Name == "list");
                var filled = new Timer { Interval = 200 };
                filled.Tick += (s, e) =>
                {
                    if (list.Items.Count == 0) return;
                    filled.Stop();
                    // The provider goes away; after the retries the error prompt is cancelled,
                    // and a moment later the user closes the window.
                    server.Kill();
                    Helpers.OnDialog("Retry", error =>
                    {
                        Helpers.Click(error, "Cancel");
                        var close = new Timer { Interval = 1000 };
                        close.Tick += (s2, e2) => { close.Stop(); window.Close(); };
                        close.Start();
                    });
                };
                filled.Start();
            });
            new BC4Helper().ShowRealtimeOptions(IntPtr.Zero, "XYZ", Settings("demo", "secret"));
            guard.Stop();
            // forced stays false only if the window closed after the Cancel click without the
            // guard timer having to dispose it.
            Assert.False(forced);
        }

        [Fact]
        public void AnUnknownSymbolHasNoOptions()
        {
            string said = null;
            // FOO is a symbol with no options, so only a message dialog with an OK button comes
            // up.
            Helpers.OnDialog("OK", f => { said = Helpers.Text(f); Helpers.Click(f, "OK"); });
            new BC4Helper().ShowRealtimeOptions(IntPtr.Zero, "FOO", Settings("demo", "secret"));
            Assert.Contains("Options are not available for this symbol.", said);

            // A user whose account list is empty.
            Helpers.OnDialog(f => { said = Helpers.Text(f); f.Close(); });
            new BC4Helper().ShowRealtimeOptions(IntPtr.Zero, "XYZ", Settings("newbie", "newbie"));
            Assert.Contains("No eligible accounts found", said);
        }

        [Fact]
        public void CalculatorShowsGainsInPerCentAndLossesInMoney()
        {
            var stock = new Stock { Symbol = "XYZ", Last = 52.3f, Open = 51f, High = 53f, Low = 50f };
            var chain = new StockOptionChain(46);
            var quotes = new StockOptionQuotes();
            foreach (float strike in new[] { 47.5f, 50f, 52.5f, 55f, 57.5f })
            {
                var option = new StockOption("XYZ" + strike, strike, StockOptionType.Call);
                chain.Calls.Add(option);
                // Each quote's theoretical value is intrinsic plus 2. For example, the 47.5 call
                // has intrinsic 4.8, theo 6.8, bid 6.7 and ask 6.9.
                float theo = Math.Max(52.3f - strike, 0) + 2f;
                quotes.Add(new StockOptionQuote(option) { Bid = theo - 0.1f, Ask = theo + 0.1f, TheoVal = theo, Intrinsic = Math.Max(52.3f - strike, 0) });
                var put = new StockOption("XYZ" + strike + "P", strike, StockOptionType.Put);
                chain.Puts.Add(put);
                theo = Math.Max(strike - 52.3f, 0) + 2f;
                quotes.Add(new StockOptionQuote(put) { Bid = theo - 0.1f, Ask = theo + 0.1f, TheoVal = theo, Intrinsic = Math.Max(strike - 52.3f, 0) });
            }
            string[] cells = null, putRows = null;
            Helpers.OnDialog("Show PT Chart", f =>
            {
                // The first ListView with items is the option list. The same control is read again
                // after the switch to Puts, so it must be refilled in place.
                var list = Helpers.Find<ListView>(f, l => l.Items.Count > 0);
                cells = list.Items.Cast<ListViewItem>().SelectMany(i => i.SubItems.Cast<ListViewItem.ListViewSubItem>()).Select(i => i.Text).ToArray();
                Helpers.Find<RadioButton>(f, r => r.Name == "inPuts").Checked = true;
                putRows = list.Items.Cast<ListViewItem>().Select(i => i.Text).ToArray();
                f.Close();
            });
            new BC4Helper().ShowTheorheticalCalculator(IntPtr.Zero, stock, chain, quotes, StockOptionType.Call);
            Assert.Contains(cells, c => c.EndsWith("%"));
            Assert.Contains(cells, c => c.StartsWith("-$"));
            // The switch to Puts must fill the list with the five put strikes.
            Assert.Equal(5, putRows.Length);
        }

        [Fact]
        public void CalculatorChartsAPutOfAChainExpiringToday()
        {
            var stock = new Stock { Symbol = "XYZ", Last = 52.3f, Open = 51f, High = 53f, Low = 50f };
            var chain = new StockOptionChain(0);
            var quotes = new StockOptionQuotes();
            foreach (float strike in new[] { 47.5f, 50f, 52.5f, 55f, 57.5f })
            {
                var put = new StockOption("XYZ" + strike + "P", strike, StockOptionType.Put);
                // Only puts in this chain; the two highest have no quote.
                chain.Puts.Add(put);
                float theo = Math.Max(strike - 52.3f, 0) + 2f;
                // Only strikes 47.5, 50 and 52.5 get quotes, so the chart has to cope with puts
                // that have none.
                if (strike < 55f)
                    quotes.Add(new StockOptionQuote(put) { Bid = theo - 0.1f, Ask = theo + 0.1f, TheoVal = theo, Intrinsic = Math.Max(strike - 52.3f, 0) });
            }
            Exception activating = null, drawing = null;
            Helpers.OnDialog("Show PT Chart", f =>
            {
                var list = Helpers.Find<ListView>(f, l => l.Items.Count > 0);
                // Several rows activated at once chart nothing.
                list.Items[0].Selected = list.Items[1].Selected = true;
                // OnItemActivate is protected, so it is called through reflection. Any exception
                // it throws arrives wrapped in a TargetInvocationException, which Record.Exception
                // still catches.
                activating = Record.Exception(() => typeof(ListView).GetMethod("OnItemActivate", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance).Invoke(list, new object[] { EventArgs.Empty }));
                // Deselecting the first row leaves one row selected before the chart button is
                // clicked.
                list.Items[0].Selected = false;
                Helpers.Click(f, "Show PT Chart");
                var graph = Helpers.Find<Control>(f, c => c.GetType().Name == "PLGraph");
                // Drawing to a bitmap makes the graph paint, so a failure in its drawing code
                // shows up here.
                drawing = Record.Exception(() => graph.DrawToBitmap(new System.Drawing.Bitmap(graph.Width, graph.Height), new System.Drawing.Rectangle(0, 0, graph.Width, graph.Height)));
                f.Close();
            });
            new BC4Helper().ShowTheorheticalCalculator(IntPtr.Zero, stock, chain, quotes, StockOptionType.Put);
            Assert.Null(activating);
            Assert.Null(drawing);
        }

        [Fact]
        public void PriceDistributionOpensAfterLoggingInWithTheDialogsCredentials()
        {
            // The stored password is wrong, so the login fails and the Retry prompt comes first.
            Settings settings = Settings("demo", "wrong");
            string chain = null;
            bool lowLabel = false;
            Exception cleared = null;
            // Cancel in the login dialog goes back to the failed-login prompt.
            Helpers.OnDialog("Retry", failed =>
            {
                // The first login dialog is cancelled, which must bring back the Retry prompt.
                // Retry then opens a second login dialog, where only the password is entered.
                Helpers.OnDialog("OK", cancelled =>
                {
                    Helpers.OnDialog("Retry", again =>
                    {
                        Helpers.OnDialog("OK", login =>
                        {
                            Helpers.Find<TextBox>(login, t => t.UseSystemPasswordChar).Text = "secret";
                            Helpers.OnDialog("Refresh", window =>
                            {
                                // The combo's selected item must be the expiration date as text,
                                // checked below against today plus 18 days.
                                chain = Helpers.Find<ComboBox>(window, c => true).SelectedItem as string;
                                var graph = Helpers.Find<PictureBox>(window, p => true);
                                // A cleared day box, then the days back in.
                                var maxDays = Helpers.Find<MaskedTextBox>(window, m => m.Name == "maskedTextBoxMaxDays");
                                string days = maxDays.Text;
                                maxDays.Text = string.Empty;
                                // Refresh with the day box empty must not throw. The old text is
                                // then put back and Refresh is clicked again, so the graph is
                                // drawn with a day count.
                                cleared = Record.Exception(() => Helpers.Click(window, "Refresh"));
                                maxDays.Text = days;
                                Helpers.Click(window, "Refresh");
                                // The price axis' low label, drawn at its left end only while the axis starts above 0.
                                var bitmap = new System.Drawing.Bitmap(graph.Width, graph.Height);
                                graph.DrawToBitmap(bitmap, new System.Drawing.Rectangle(0, 0, graph.Width, graph.Height));
                                // Checks a strip 25 pixels wide and 14 high, starting at 80% of
                                // the graph's height. Any pixel brighter than 0.8 counts as the
                                // label.
                                for (int x = 0; x < 25; x++)
                                    for (int y = (int)(graph.Height * 0.8); y < graph.Height * 0.8 + 14; y++)
                                        lowLabel |= bitmap.GetPixel(x, y).GetBrightness() > 0.8;
                                window.Close();
                            });
                            Helpers.Click(login, "OK");
                        });
                        Helpers.Click(again, "Retry");
                    });
                    Helpers.Click(cancelled, "Cancel");
                });
                Helpers.Click(failed, "Retry");
            });
            ((IBCHelper)new BC4Helper()).ShowPriceDistributionVersusOptionPrices(IntPtr.Zero, "XYZ", 200, Prices(200), settings);
            Assert.Equal(DateTime.Today.AddDays(18).ToString(), chain);
            Assert.Null(cleared);
            Assert.True(lowLabel);
        }

        [Fact]
        public void BestStartIndexAndOptionSymbols()
        {
            int best = ((IBCHelper)new BC4Helper()).GetBestStartIndex(IntPtr.Zero, "XYZ", 200, Prices(200), Settings(null, null));
            // Over 200 bars, the start index must be between 110 and 156, that is, 44 to 90 bars
            // back from the end.
            Assert.InRange(best, 200 - 90, 200 - 44);
            // The expected symbol shows the format: 2012-01-21 becomes 120121, a call becomes C,
            // and the strike 42.5 becomes 00042500, the strike times 1000 in eight digits.
            Assert.Equal("XYZ  120121C00042500", BC4Helper.GetOptionSymbol("XYZ", new DateTime(2012, 1, 21), StockOptionType.Call, 42.5f));
            // Both is not a single option type, so no symbol can be built for it.
            Assert.Throws<ArgumentException>(() => BC4Helper.GetOptionSymbol("XYZ", DateTime.Today, StockOptionType.Both, 1f));
        }

        [Fact]
        public void AChainReadAgainHasTheSameExpiration()
        {
            // A chain given only DaysToExpire must work out the same expiration, today plus 18
            // days, that the price-distribution test expects in its combo.
            Assert.Equal(DateTime.Today.AddDays(18), new StockOptionChain { DaysToExpire = 18 }.Expiration);
        }

        [Fact]
        public void RecentSymbolsAreListedNewestFirstAndTrimmed()
        {
            var db = Helpers.Database("symbolhistory.sql");
            var recent = new RecentSymbols { UserAdapter = db };
            // en-GB puts the day before the month, so the stored dates are written under a culture
            // other than the invariant one used to read them back below.
            InCulture(new System.Globalization.CultureInfo("en-GB"), () =>
            {
                foreach (string symbol in new[] { "XYZ", "ABC", "DEF", "XYZ" })
                {
                    recent.RecordSymbol(symbol);
                    // The pause keeps each recorded time at least a second after the one before.
                    System.Threading.Thread.Sleep(1100);
                }
            });
            // XYZ was recorded twice but is listed once, first, as the newest. DEF and ABC follow
            // in reverse order of recording.
            Assert.Equal(new[] { "XYZ", "DEF", "ABC" }, recent.GetSymbolHistory(5));
            // The newest stored date must read back under the invariant culture and fall within
            // the last minute.
            Assert.InRange(Convert.ToDateTime(db.ExecuteScalar("SELECT MAX(historyDate) FROM symbolhistory"), System.Globalization.CultureInfo.InvariantCulture), DateTime.Now.AddMinutes(-1), DateTime.Now);
            // Trimming to two keeps only the two newest symbols.
            recent.TrimSymbolHistory(2);
            Assert.Equal(new[] { "XYZ", "DEF" }, recent.GetSymbolHistory(5));
        }
    }
}
