/*
 * Reads the account code out of the user properties text fetched at login, keeping only the first
 * account listed.
 */
using System;
using System.Text.RegularExpressions;

namespace FENRATRA.Options.ThinkOrSwim {
	internal class UserProperties {
		public UserProperties() { }

		public UserProperties(string contents) {
            if (contents == null)
                throw new ArgumentNullException("contents");

            // Lazily captures up to the first closing quote and skips an optional leading D and
            // dash, so "accounts: [{ code: 'D-12345'" yields "12345".
            Match m = Regex.Match(contents, @"accounts\s*:\s*\[\{\s*code\s*:\s*'D?-?(?<code>.+?)'", RegexOptions.IgnoreCase | RegexOptions.Compiled);
            if (!m.Success) {
                // An empty accounts array means the user has no account, which is reported apart
                // from text that is not recognised at all.
                Match noAccounts = Regex.Match(contents, @"accounts\s*:\s*\[\s*],", RegexOptions.IgnoreCase | RegexOptions.Compiled);

                if (noAccounts.Success)
                    throw new NoAccountException();

                throw new FormatException("Contents is in an invalid format.");
            }
            AccountCode = m.Groups["code"].Value;
		}

		public string AccountCode { get; set; }
	}
}
