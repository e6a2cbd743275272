using System;
using System.Runtime.InteropServices;

namespace FENRATRA.Options
{
    [ComVisible(true)]
    public enum StockOptionType
    {
        Call,
        Put,
        Both
    }

    /// <summary>
    /// What the theoretical calculator shows for each price: per cent gain with money lost
    /// (PercentGainProfitLoss, the default, picks by the sign of the result), the option's value,
    /// or the profit in money or per cent.
    /// </summary>
    [ComVisible(true)]
    public enum ShowTheorheticalType
    {
        PercentGainProfitLoss,
        Value,
        Profit,
        ProfitPercent
    }

    /// <summary>
    /// A source of quotes and option chains that the real-time options window reads.
    /// </summary>
    internal interface IOptionProvider
    {
        bool LoggedIn { get; }
        int Frequency { get; }
        string LastUsername { get; }
        string LastPassword { get; }
        bool Login(string user, string password);
        StockOptionChainCollection GetChains(string stockSymbol);
        Stock GetStock(string symbol);
        Stock GetStock(Stock stock);
        StockOptionQuotes GetQuotes(StockOptionChain chain);
        StockOptionQuotes GetQuotes(StockOptionChain chain, bool updates);
        StockOptionQuotes GetQuotes(StockOptionChain chain, bool updates, StockOptionType type);
    }

    /// <summary>
    /// The options provider could not be reached or answered out of turn; the cause is the inner
    /// exception.
    /// </summary>
    [ComVisible(true)]
    public class CommunicationException : Exception
    {
        public CommunicationException(string message, Exception inner) : base(message, inner) { }
    }

    /// <summary>
    /// The provider's session has ended, so the user must log in again.
    /// </summary>
    public class SessionTimeoutException : CommunicationException
    {
        public SessionTimeoutException(string message, Exception inner) : base(message, inner) { }
    }

    /// <summary>
    /// The provider's user has no trading account yet.
    /// </summary>
    public class NoAccountException : Exception
    {
        public NoAccountException() : base("The user has no eligible account.") { }
    }

    /// <summary>
    /// BC4Helper's COM default interface.
    /// </summary>
    [ComVisible(true)]
    [Guid("5F0C7B52-8D3A-4A61-9C1E-2B7D4E6F8A90")]
    public interface IBCHelper
    {
        String GetOptionSymbol(String securitySymbol, Int32 daysLeft, StockOptionType type, Single strike);
        void SetW7Properties(IntPtr hwnd);
        void SetChangeStockMethod(IntPtr address);
        void ShowProviderError(String caption, CommunicationException cex);
        void ShowProviderError(String instruction, String caption, CommunicationException cex);
        Int32 GetBestStartIndex(IntPtr owner, String stock, Int32 numPrices, IntPtr prices, Utils.Settings userSettings);
        void ShowPriceDistributionVersusOptionPrices(IntPtr owner, String stock, int numPrices, IntPtr prices, Utils.Settings userSettings);
        void ShowRealtimeOptions(IntPtr owner, String stock, Utils.Settings userSettings);
        void CloseRealtimeOptions();
        void ShowTheorheticalCalculator(IntPtr owner, Stock stock, StockOptionChain chain, StockOptionQuotes quotes, StockOptionType type);
        void CloseTheorheticalCalculator();
    }

    [ComVisible(true)]
    [Guid("3A9E51C4-7B2D-4F08-A6C3-91D5E2F47B18")]
    public interface IStockOption
    {
        String Symbol { get; set; }
        float Strike { get; set; }
        StockOptionType Type { get; set; }
        bool InTheMoney(float last);
        bool OutOfTheMoney(float last);
    }

    [ComVisible(true)]
    [Guid("B7C2D8E1-4F6A-4B39-8E05-C3A1F9D62E74")]
    public interface IStockOptionCollection
    {
        void Add(StockOption option);
    }

    [ComVisible(true)]
    [Guid("E4A8F2B6-1C7D-4E93-B5A0-6D2C8F1E3B57")]
    public interface IStockOptionQuotes
    {
        void Add(StockOptionQuote quote);
        bool Contains(StockOption option);
    }
}

namespace FENRATRA.QualaLin
{
    [ComVisible(true)]
    [Guid("C1D5E9F3-2A6B-4C80-9D17-E4F8A2B6C3D9")]
    public interface IRecentSymbols
    {
        FENRATRA.Data.IDBAdapter UserAdapter { set; }
        void RecordSymbol(String symbol);
        String[] GetSymbolHistory(Int32 length);
        void TrimSymbolHistory(Int32 length);
    }
}
