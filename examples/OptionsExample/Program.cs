// Does the Windows host program's part for FENRATRA.Options: its settings in the (stand-in) host
// database, the ChangeStock callback, the 32-bit price block, and one job from the command line:
//   realtime SYMBOL | calculator | pricedist SYMBOL | beststart | symbol | recent SYMBOL...
// The options provider's address is the "Provider Root" value of the library's Options settings.
using System;
using System.IO;
using System.Runtime.InteropServices;
using FENRATRA.Options;
using FENRATRA.QualaLin;
using FENRATRA.Utils;

static class Program
{
    static bool ChangeStock(IntPtr symbol)
    {
        Console.WriteLine("ChangeStock " + Marshal.PtrToStringBSTR(symbol));
        return true;
    }

    // Mono turns a pointer made from a managed delegate back into that same delegate, so the
    // callback is made of the delegate type the library casts to (a VB6 host passes AddressOf).
    static readonly Delegate changeStock = Delegate.CreateDelegate(
        typeof(BC4Helper).GetNestedType("ChangeStockDelegate", System.Reflection.BindingFlags.NonPublic), typeof(Program).GetMethod("ChangeStock", System.Reflection.BindingFlags.Static | System.Reflection.BindingFlags.NonPublic));

    [STAThread]
    static void Main(string[] args)
    {
        string file = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "OptionsExample", "host.db");
        Directory.CreateDirectory(Path.GetDirectoryName(file));
        bool fresh = !File.Exists(file);
        var db = new Stubs.Data.SqliteAdapter(file);
        db.Open();
        if (fresh)
            foreach (string schema in new[] { "settings.sql", "symbolhistory.sql" })
                db.Execute(File.ReadAllText(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, schema)));
        Settings settings = new VB6Helper().GetSettings(db);

        var helper = new BC4Helper();
        IBCHelper com = helper;
        com.SetChangeStockMethod(Marshal.GetFunctionPointerForDelegate(changeStock));
        switch (args[0])
        {
            case "realtime":
                helper.ShowRealtimeOptions(IntPtr.Zero, args[1], settings);
                break;
            case "calculator":
                var stock = new Stock { Symbol = "XYZ", Last = 52.3f, Open = 51.1f, High = 53f, Low = 50.8f };
                var chain = new StockOptionChain(46);
                var quotes = new StockOptionQuotes();
                foreach (float strike in new[] { 45f, 47.5f, 50f, 52.5f, 55f, 57.5f, 60f })
                {
                    var option = new StockOption("XYZ" + strike, strike, StockOptionType.Call);
                    chain.Calls.Add(option);
                    float theo = Math.Max(52.3f - strike, 0) + 2.2f * (float)Math.Exp(-Math.Abs(52.3 - strike) / 6);
                    quotes.Add(new StockOptionQuote(option) { Bid = theo - 0.1f, Ask = theo + 0.1f, TheoVal = theo, Intrinsic = Math.Max(52.3f - strike, 0) });
                    var put = new StockOption("XYZ" + strike + "P", strike, StockOptionType.Put);
                    chain.Puts.Add(put);
                    theo = Math.Max(strike - 52.3f, 0) + 2.2f * (float)Math.Exp(-Math.Abs(52.3 - strike) / 6);
                    quotes.Add(new StockOptionQuote(put) { Bid = theo - 0.1f, Ask = theo + 0.1f, TheoVal = theo, Intrinsic = Math.Max(strike - 52.3f, 0) });
                }
                helper.ShowTheorheticalCalculator(IntPtr.Zero, stock, chain, quotes, StockOptionType.Call);
                break;
            case "pricedist":
                com.ShowPriceDistributionVersusOptionPrices(IntPtr.Zero, args[1], 250, PriceBlock(250), settings);
                break;
            case "beststart":
                Console.WriteLine("Best start index: " + com.GetBestStartIndex(IntPtr.Zero, "XYZ", 250, PriceBlock(250), settings));
                break;
            case "symbol":
                Console.WriteLine(BC4Helper.GetOptionSymbol("XYZ", new DateTime(2012, 1, 21), StockOptionType.Call, 42.5f) + " / " + com.GetOptionSymbol("XYZ", 30, StockOptionType.Put, 50f));
                break;
            case "recent":
                var recent = new RecentSymbols { UserAdapter = db };
                for (int i = 1; i < args.Length; i++)
                {
                    recent.RecordSymbol(args[i]);
                    System.Threading.Thread.Sleep(1100);
                }
                recent.TrimSymbolHistory(5);
                Console.WriteLine("Recent: " + string.Join(", ", recent.GetSymbolHistory(10)));
                break;
        }
    }

    /// <summary>
    /// The price block as the 32-bit host lays it out, below 2 GB: a pointer to a block whose +12
    /// is the data pointer and +16 the count, then 48-byte records (date as an OLE date, open, high,
    /// low, close, volume, split...).
    /// </summary>
    [DllImport("libc")]
    static extern IntPtr mmap(IntPtr address, UIntPtr length, int protection, int flags, int fd, IntPtr offset);

    static IntPtr PriceBlock(int count)
    {
        // PROT_READ | PROT_WRITE, MAP_PRIVATE | MAP_ANONYMOUS | MAP_32BIT
        IntPtr mem = mmap(IntPtr.Zero, (UIntPtr)(64 + count * 48 + 64), 0x3, 0x02 | 0x20 | 0x40, -1, IntPtr.Zero);
        IntPtr strct = mem + 8, data = mem + 64;
        Marshal.WriteInt32(mem, strct.ToInt32());
        Marshal.WriteInt32(strct + 12, data.ToInt32());
        Marshal.WriteInt32(strct + 16, count);
        var random = new Random(7);
        double close = 50;
        for (int i = 0; i < count; i++)
        {
            IntPtr r = data + i * 48;
            close *= 1 + (random.NextDouble() - 0.48) * 0.03;
            Marshal.WriteInt64(r, BitConverter.DoubleToInt64Bits(DateTime.Today.AddDays(i - count).ToOADate()));
            foreach (var f in new[] { new { At = 8, V = close * 0.99 }, new { At = 12, V = close * 1.01 }, new { At = 16, V = close * 0.98 }, new { At = 20, V = close } })
                Marshal.WriteInt32(r + f.At, BitConverter.ToInt32(BitConverter.GetBytes((float)f.V), 0));
            Marshal.WriteInt64(r + 24, 1500000000L + random.Next(100000000));
            Marshal.WriteInt32(r + 32, BitConverter.ToInt32(BitConverter.GetBytes(1f), 0));
        }
        return mem;
    }
}
