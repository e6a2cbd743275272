/*
 * Keeps a history of looked-up symbols in a symbolhistory table, reached through an IDBAdapter
 * that the host must set first. Every public method calls EnsureActive, which throws when no
 * adapter is set and opens it when it is not already open.
 */
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;

namespace FENRATRA.QualaLin {
	[ComVisible(true)]
	[Guid("9BC43568-3F81-44D2-924E-00B9FB1965C5")]
    [ComDefaultInterface(typeof(IRecentSymbols))]
	public class RecentSymbols : IRecentSymbols {
        private FENRATRA.Data.IDBAdapter userAdapter;
        public FENRATRA.Data.IDBAdapter UserAdapter { set { userAdapter = value; } }

        /// <summary>
        /// Deleting the symbol's earlier rows before the insert leaves a single row for it, so a
        /// repeated symbol moves to the top of the history.
        /// </summary>
        public void RecordSymbol(String symbol) {
            EnsureActive();
            symbol = userAdapter.Escape(symbol);
            userAdapter.Execute("DELETE FROM symbolhistory WHERE (symbol='" + symbol + "')");
            // The date is written between # marks in the month-first form that the database reads
            // whatever the culture.
            userAdapter.Execute("INSERT INTO symbolhistory (symbol,historyDate) VALUES ('" + symbol + "',#" + DateTime.Now.ToString(System.Globalization.CultureInfo.InvariantCulture) + "#)");
        }

        public String[] GetSymbolHistory(Int32 length) {
            EnsureActive();
            var symbols = new List<String>(length > 0 ? length : 20);
            var reader = userAdapter.Query("SELECT symbol FROM symbolhistory ORDER BY historyDate DESC");
            // Rows arrive newest first, and a symbol already collected is skipped.
            while(reader.Read() && symbols.Count <= length) {
				String symbol = (String)reader["symbol"];
				if(!symbols.Contains(symbol)) {
					symbols.Add(symbol);
				}
            }
            userAdapter.Free(reader);
            return symbols.ToArray();
        }

        public void TrimSymbolHistory(Int32 length) {
            EnsureActive();
            // Keeps every row at least as new as the oldest of the newest length rows; for
            // example, length 3 over dates D5>D4>D3>D2 keeps D5 through D3 and deletes D2.
            userAdapter.Execute("DELETE FROM symbolhistory WHERE (historyDate < (SELECT MIN(historyDate) FROM (SELECT TOP " + length + " historyDate FROM symbolhistory ORDER BY historyDate DESC)))");
        }

        private void EnsureActive() {
            if(userAdapter == null) throw new InvalidOperationException("User Adapter not set");
            if(userAdapter.State != FENRATRA.Data.DbState.Open) userAdapter.Open();
        }
    }
}
