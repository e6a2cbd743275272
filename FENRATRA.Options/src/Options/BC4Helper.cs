/*
 * Acts as a COM-visible bridge between a host application and the options features. The host
 * registers a native callback for switching the active stock, and calls in to open the real-time
 * options, price-distribution and theoretical-return windows, to pick a start index for a price
 * range, and to format option symbols. Price data arrives as a raw pointer, which is read with
 * Marshal into StockPrice records. The windows live in static fields, so each Show method first
 * closes the window of its kind that is already open. Colors and other preferences are string
 * values under the QualaLin4 registry key, read by GetBC4Setting and written by SetBC4Setting.
 */
using System;
using System.Runtime.InteropServices;
using System.Windows.Forms;

namespace FENRATRA.Options {
    [ComVisible(true)]
	[Guid("D399832D-F77E-4699-B89A-03CE494A81BF")]
    [ComDefaultInterface(typeof(IBCHelper))]
	public class BC4Helper : IBCHelper {
		/// <summary>
		/// Matches a native function that takes a pointer to the symbol string and returns a
		/// Boolean; SetChangeStockMethod binds it.
		/// </summary>
		private delegate Boolean ChangeStockDelegate(IntPtr symbol);

		/// <summary>
		/// Static, so a callback registered through any instance serves ChangeActiveStock for every
		/// caller; it stays null until SetChangeStockMethod runs.
		/// </summary>
		private static ChangeStockDelegate changeStock;
		/// <summary>
		/// Holds the open real-time options window so that CloseRealtimeOptions can reach it;
		/// shared by all instances.
		/// </summary>
		private static frmOptions optionsForm;
		private static frmTheoReturnCalc returncalcForm;

		/// <summary>
		/// Converts the symbol to a BSTR and passes the pointer to the registered native callback,
		/// returning the callback's result. It throws if the symbol is null or if no callback has
		/// been registered yet.
		/// </summary>
		public static Boolean ChangeActiveStock(String symbol) {
			if(symbol == null) {
				throw new ArgumentNullException("symbol");
			} else if(changeStock == null) {
				throw new InvalidOperationException("ChangeStock address not set");
			} else {
				return changeStock(Marshal.StringToBSTR(symbol));
			}
		}

		public static String GetOptionSymbol(String securitySymbol, DateTime expiration, StockOptionType type, Single strike) {
			if(securitySymbol == null) {
				throw new ArgumentNullException("securitySymbol");
			} else if(type == StockOptionType.Both) {
				throw new ArgumentException("Can not have type 'both'", "type");
			} else {
				// The symbol is the root, two spaces, a two-digit year, month, day, C or P, five
				// digits of whole strike and three digits for the fraction times 1000; e.g. strike
				// 42.5 expiring 2012-01-21 as a call gives "XYZ  120121C00042500". Years before
				// 2000 give a negative year field.
				return String.Format("{0}  {1:00}{2:00}{3:00}{4}{5:00000}{6:000}", securitySymbol, (expiration.Year - 2000), expiration.Month, expiration.Day, (type == StockOptionType.Call ? 'C' : 'P'), Math.Floor(strike), (strike-Math.Floor(strike))*1000);
			}
		}

		/// <summary>
		/// Turns a day count into a date by adding it to the current local time. Only the year,
		/// month and day reach the symbol, so daysLeft 0 gives today's date and a negative count
		/// gives a past date.
		/// </summary>
		String IBCHelper.GetOptionSymbol(String securitySymbol, Int32 daysLeft, StockOptionType type, Single strike) {
			return GetOptionSymbol(securitySymbol, DateTime.Now.AddDays(daysLeft), type, strike);
		}

		/// <summary>
		/// Returns without any change unless the Code Pack reports Windows 7. Otherwise it sets the
		/// window's AppUserModel ID, relaunch display name and relaunch command; the command points
		/// at qualalin4.exe in the directory of the running process's main module.
		/// </summary>
		public void SetW7Properties(IntPtr hwnd) {
			if(!MS.WindowsAPICodePack.Internal.CoreHelpers.RunningOnWin7) return;

			Microsoft.WindowsAPICodePack.Shell.PropertySystem.WindowProperties.SetWindowProperty(hwnd, Microsoft.WindowsAPICodePack.Shell.PropertySystem.SystemProperties.System.AppUserModel.ID, "QualaLin4");
			Microsoft.WindowsAPICodePack.Shell.PropertySystem.WindowProperties.SetWindowProperty(hwnd, Microsoft.WindowsAPICodePack.Shell.PropertySystem.SystemProperties.System.AppUserModel.RelaunchDisplayNameResource, "QualaLin 4");
			Microsoft.WindowsAPICodePack.Shell.PropertySystem.WindowProperties.SetWindowProperty(hwnd, Microsoft.WindowsAPICodePack.Shell.PropertySystem.SystemProperties.System.AppUserModel.RelaunchCommand, System.IO.Path.Combine((new System.IO.FileInfo(System.Diagnostics.Process.GetCurrentProcess().MainModule.FileName)).Directory.FullName,"qualalin4.exe"));
		}

		/// <summary>
		/// Uses "Communication error" as the instruction text.
		/// </summary>
		public static void ShowProviderError(String caption, Exception cex) {
			ShowProviderError("Communication error", caption, cex);
		}
		/// <summary>
		/// The expandable detail shows the full text of the inner exception when there is one, and
		/// otherwise that of the exception itself; the prompt has no owner window.
		/// </summary>
		public static void ShowProviderError(String instruction, String caption, Exception cex) {
			UX.Prompt.Show(instruction, "Real-time options", UX.PromptStandardButtons.OK, UX.PromptStandardIcon.Error, IntPtr.Zero, UX.PromptDefaultStandardButton.Default, "There was a communication error with the options provider. Please check your internet connection and try again.", UX.PromptStandardIcon.Information, cex.InnerException != null ? Utils.Extensions.ToCompleteString(cex.InnerException) : Utils.Extensions.ToCompleteString(cex));
		}

		/// <summary>
		/// Rejects a zero pointer. Any other address is wrapped as a delegate with no further
		/// checks and replaces the previous callback.
		/// </summary>
		void IBCHelper.SetChangeStockMethod(IntPtr address) {
			if(address == IntPtr.Zero) {
				throw new ArgumentException("Invalid ChangeStock address", "address");
			}
			changeStock = (ChangeStockDelegate)Marshal.GetDelegateForFunctionPointer(address, typeof(ChangeStockDelegate));
		}
		/// <summary>
		/// Forwards to the static overloads, which accept any Exception.
		/// </summary>
		void IBCHelper.ShowProviderError(String caption, CommunicationException cex) {
			ShowProviderError(caption, cex);
		}
		void IBCHelper.ShowProviderError(String instruction, String caption, CommunicationException cex) {
			ShowProviderError(instruction, caption, cex);
		}
		/// <summary>
		/// Reads a pointer stored at prices, then reads from that block a second pointer at offset
		/// 12 and an Int32 at offset 16. When that Int32 is under 30, the method returns 0 without
		/// reading any records. Otherwise it copies numPrices StockPrice records from 48-byte slots
		/// starting at the second pointer.
		/// </summary>
		Int32 IBCHelper.GetBestStartIndex(IntPtr owner, String stock, Int32 numPrices, IntPtr prices, Utils.Settings userSettings) {
			var block = new IntPtr(Marshal.ReadInt32(prices));
			var data = new IntPtr(Marshal.ReadInt32(new IntPtr(block.ToInt32() + 12)));
			var count = Marshal.ReadInt32(new IntPtr(block.ToInt32() + 16));
            
			if(count < 30) return 0;
			var priceList = new Utils.Statistics.StockPrice[numPrices];
			for(Int32 i = 0; i < numPrices; i++) {
				priceList[i] = (Utils.Statistics.StockPrice)Marshal.PtrToStructure(new IntPtr(data.ToInt32() + (i * 48)), typeof(Utils.Statistics.StockPrice));
				// The Volume of each copied record is divided by 10000 before the search.
				priceList[i].Volume /= 10000;
			}
			// The range defaults to 44..90. The registry values replace it only when neither is
			// DBNull, and each value that is null or not an integer falls back to its own default.
			Int32 min = 44, max = 90;
			if((userSettings["autoDateRangeMin"] is DBNull == false) && (userSettings["autoDateRangeMax"] is DBNull == false)) {
				if(Int32.TryParse((String)(userSettings["autoDateRangeMin"] ?? ""), out min) == false) {
					min = 44;
				}
				if(Int32.TryParse((String)(userSettings["autoDateRangeMax"] ?? ""), out max) == false) {
					max = 90;
				}
			}
			// A maximum below the minimum is raised to match it; for example, min 120 and max 60
			// become 120..120.
			if(max < min) {
				max = min;
			}
			return Utils.Statistics.GetBestStartIndex(min, max, priceList);
		}
		/// <summary>
		/// Closes any open real-time options window and logs in to the provider. It then reads the
		/// price block the same way GetBestStartIndex does and shows the distribution window
		/// modally with the logged-in provider. Any exception that escapes these steps ends in the
		/// generic error prompt.
		/// </summary>
		void IBCHelper.ShowPriceDistributionVersusOptionPrices(IntPtr owner, String stock, int numPrices, IntPtr prices, Utils.Settings userSettings) {
            try
            {
                CloseRealtimeOptions();
                var tosProvider = new FENRATRA.Options.ThinkOrSwim.TOSOptions();
                try
                {
                    // The loop retries login with the credentials the login dialog saved until it
                    // succeeds or the user declines Retry; a cancelled dialog leads back to Retry.
                    while (!tosProvider.Login(userSettings["optionsUser"] as String, userSettings["optionsPassword"] as String))
                    {
                        if (UX.Prompt.Show("Login to Think Or Swim failed.", "Think Or Swim Login", UX.PromptStandardButtons.Cancel | UX.PromptStandardButtons.Retry, UX.PromptStandardIcon.Error, owner, UX.PromptDefaultStandardButton.Default, "Please check your username and password and try again.").StandardButton != UX.PromptStandardButton.Retry) return;
                        frmOptionsLogin optionsLogin = new frmOptionsLogin();
                        optionsLogin.ShowDialog(owner, userSettings);
                    }
                }
                catch (CommunicationException ex)
                {
                    UX.Prompt.Show("Connecting to Think Or Swim failed.", "Think Or Swim Login", UX.PromptStandardButtons.OK, UX.PromptStandardIcon.Error, owner, UX.PromptDefaultStandardButton.Default, "Check your internet connection and try again." + Environment.NewLine + "Provider said: " + ex.InnerException.Message);
                    return;
                }
                catch (NoAccountException)
                {
                    UX.Prompt.Show("No eligible accounts found", "Real time options", UX.PromptStandardButtons.Help, UX.PromptStandardIcon.Advisory, owner, UX.PromptDefaultStandardButton.Default, "You have not gone far enough in the registration process for ThinkOrSwim. Please visit ThinkOrSwim.com, login to your account and complete at least step 2.");
                    return;
                }
                var block = new IntPtr(Marshal.ReadInt32(prices));
                var data = new IntPtr(Marshal.ReadInt32(new IntPtr(block.ToInt32() + 12)));
                var count = Marshal.ReadInt32(new IntPtr(block.ToInt32() + 16));

                // Unlike GetBestStartIndex, which quietly returns 0, this method reports a short
                // block to the user.
                if (count < 30)
                {
                    MessageBox.Show("Not enough data to accurately deal with.");
                    return;
                }
                var priceList = new Utils.Statistics.StockPrice[numPrices];
                for (Int32 i = 0; i < numPrices; i++)
                {
                    priceList[i] = (Utils.Statistics.StockPrice)Marshal.PtrToStructure(new IntPtr(data.ToInt32() + (i * 48)), typeof(Utils.Statistics.StockPrice));
                    priceList[i].Volume /= 10000;
                }
                
                frmPriceDistributionVsOptionPrices priceDistributionForm = new frmPriceDistributionVsOptionPrices(stock, priceList, tosProvider);
                priceDistributionForm.ShowDialog();
            }
            catch (Exception ex)
            {
                UX.Prompt.Show("Exception Occured.", "Price Distribution Vs Option Price Distribution", UX.PromptStandardButtons.OK, UX.PromptStandardIcon.Error, owner, UX.PromptDefaultStandardButton.Default, "Try again." + Environment.NewLine + "Error Message: " + ex.Message);
            }
            
		}

		/// <summary>
		/// Tries one login with the saved credentials. On failure, choosing Retry opens the login
		/// dialog; if that dialog ends with OK, the method calls itself to start over with a fresh
		/// provider, and any other choice returns. On success, the options window is stored in the
		/// static field and shown modally over the host window.
		/// </summary>
		public void ShowRealtimeOptions(IntPtr owner, String stock, Utils.Settings userSettings) {
			CloseRealtimeOptions();
			var tosProvider = new FENRATRA.Options.ThinkOrSwim.TOSOptions();
			try {
				if(tosProvider.Login(userSettings["optionsUser"] as String, userSettings["optionsPassword"] as String) == false) {
					if(UX.Prompt.Show("Login to Think Or Swim failed.", "Think Or Swim Login", UX.PromptStandardButtons.Cancel | UX.PromptStandardButtons.Retry, UX.PromptStandardIcon.Error, owner, UX.PromptDefaultStandardButton.Default, "Please check your username and password and try again.").StandardButton == UX.PromptStandardButton.Retry) {
						frmOptionsLogin optionsLogin = new frmOptionsLogin();
						if(optionsLogin.ShowDialog(owner, userSettings) == DialogResult.OK) {
							ShowRealtimeOptions(owner, stock, userSettings);
						}
					}
					return;
				}
				// Stored before ShowDialog so that CloseRealtimeOptions can close the window while
				// it is open.
				optionsForm = new frmOptions(tosProvider, stock);
				optionsForm.ShowDialog(new UX.WindowHandle(owner));
			} catch(CommunicationException ex) {
				UX.Prompt.Show("Connecting to Think Or Swim failed.", "Think Or Swim Login", UX.PromptStandardButtons.OK, UX.PromptStandardIcon.Error, owner, UX.PromptDefaultStandardButton.Default, "Check your internet connection and try again." + Environment.NewLine + "Provider said: " + ex.InnerException.Message);
			} catch(NoAccountException) {
				UX.Prompt.Show("No eligible accounts found", "Real time options", UX.PromptStandardButtons.Help, UX.PromptStandardIcon.Advisory, owner, UX.PromptDefaultStandardButton.Default, "You have not gone far enough in the registration process for ThinkOrSwim. Please visit ThinkOrSwim.com, login to your account and complete at least step 2.");
			}
		}

		/// <summary>
		/// Only closes the window. Clearing the field either way lets the next ShowRealtimeOptions
		/// create a new one.
		/// </summary>
		public void CloseRealtimeOptions() {
			if(optionsForm != null) {
				optionsForm.Close();
			}
			optionsForm = null;
		}

		/// <summary>
		/// Replaces any open calculator, then builds a new one whose decay-chart colors come from
		/// the registry-backed properties below, read once at creation.
		/// </summary>
		public void ShowTheorheticalCalculator(IntPtr owner, Stock stock, StockOptionChain chain, StockOptionQuotes quotes, StockOptionType type) {
			CloseTheorheticalCalculator();
			returncalcForm = new frmTheoReturnCalc(type, stock, chain, quotes) {
				DecayChartBackColor = LogChartBackgroundColor,
				DecayChartLineColor = DecayLineColor,
				DecayChartLossLineColor = LossLineColor,
				DecayChartLabelColor = ChartTextColor,
				DecayChartGridColor = GridColor
			};
			returncalcForm.ShowDialog(new UX.WindowHandle(owner));
		}

		/// <summary>
		/// Closes and disposes the calculator and clears the field; a second call finds null and
		/// does nothing.
		/// </summary>
		public void CloseTheorheticalCalculator() {
			if(returncalcForm == null) {
				return;
			}
			returncalcForm.Close();
			returncalcForm.Dispose();
			returncalcForm = null;
		}

		/// <summary>
		/// Maps the stored "Color Scheme" number to the registry section that holds that scheme's
		/// colors: 2 is Printer Colors, 3 is User Colors, and anything else, including the default
		/// 1, is Default Colors. A stored value that is not an integer makes Int32.Parse throw.
		/// </summary>
		internal static String ColorKey {
			get {
				switch(Int32.Parse(GetBC4Setting("Options", "Color Scheme", 1))) {
					default:
						return "Default Colors";
					case 2:
						return "Printer Colors";
					case 3:
						return "User Colors";
				}
			}
		}
		/// <summary>
		/// Each color property reads an OLE color integer from the current scheme's section, falls
		/// back to its given default, and converts it with ColorTranslator.FromOle.
		/// </summary>
		internal static System.Drawing.Color LogChartBackgroundColor {
			get {
				return System.Drawing.ColorTranslator.FromOle(Int32.Parse(GetBC4Setting(ColorKey, "LogChartBackgroundColor", 0)));
			}
		}
		internal static System.Drawing.Color ChartTextColor {
			get {
				return System.Drawing.ColorTranslator.FromOle(Int32.Parse(GetBC4Setting(ColorKey, "Chart Text Color", 16777215)));
			}
		}
		internal static System.Drawing.Color ClosingPriceColor {
			get {
				return System.Drawing.ColorTranslator.FromOle(Int32.Parse(GetBC4Setting(ColorKey, "ClosingPriceColor", 0xFF))); // 0xFF (VBA red) == 255
			}
		}
		internal static System.Drawing.Color PriceBarsColor {
			get {
				return System.Drawing.ColorTranslator.FromOle(Int32.Parse(GetBC4Setting(ColorKey, "PriceBarsColor", 16777215)));
			}
		}
		internal static System.Drawing.Color DecayLineColor {
			get {
				return System.Drawing.ColorTranslator.FromOle(Int32.Parse(GetBC4Setting(ColorKey, "DecayLineColor", 16776960)));
			}
		}
		internal static System.Drawing.Color LossLineColor {
			get {
				return System.Drawing.ColorTranslator.FromOle(Int32.Parse(GetBC4Setting(ColorKey, "LossLineColor", 0xFF)));
			}
		}
		/// <summary>
		/// Grid Value from Program Options becomes the alpha of pure white, with a default of 75; a
		/// value outside 0..255 makes FromArgb throw.
		/// </summary>
		internal static System.Drawing.Color GridColor {
			get {
				Int32 trans = Int32.Parse(GetBC4Setting("Program Options", "Grid Value", 75));
				return System.Drawing.Color.FromArgb(trans, 255, 255, 255);
			}
		}
		/// <summary>
		/// Retrieves QualaLin's preferences via the Windows Registry.
		/// </summary>
		/// <param name="key">The section to retrieve the information from. (ie: 'Options')</param>
		/// <param name="name">The key to retrieve the information from. (ie: 'BackColor')</param>
		/// <param name="defaultValue">The value returned when nothing is saved.</param>
		/// <returns>The saved value corresponding to that section and key.</returns>
		/// 
		/// <example>
		/// // Retrieves the 'Auto Load Setup File' value from the 'Program options' section.
		/// String file = GetBC4Setting("Program options", "Auto Load Setup File", "");
		/// </example>
		/// 
		/// <remarks>
		/// To view all QualaLin settings navigate to RegEdt32.exe {Alt + R, RUN}
		/// and then goto HKEY_CURRENT_USER -> Software -> VB and VBA Program Settings -> QualaLin4.
		/// Under that group will be all the different QualaLin settings.
		/// </remarks>
		internal static String GetBC4Setting(String key, String name, Object defaultValue) {
			// Registry.GetValue returns null when the section key does not exist, and returns the
			// default when only the value is missing. Both cases end as the default's text.
			Object ret = Microsoft.Win32.Registry.GetValue("HKEY_CURRENT_USER\\Software\\VB and VBA Program Settings"
				+ "\\QualaLin4\\" + key, name, defaultValue);
			return (ret ?? defaultValue).ToString();
		}

		/// <summary>
		/// Saves QualaLin's preferences via the Windows Registry.
		/// </summary>
		/// <param name="key">The section to save the information to. (ie: 'Options')</param>
		/// <param name="name">The location within the section to save the information. (ie: 'BackColor')</param>
		/// <param name="value">The information to save in this section and key.</param>
		internal static void SetBC4Setting(String key, String name, Object value) {
			// Values are written as registry strings, which GetBC4Setting reads back as text for
			// the integer parsing in the properties above. Registry.SetValue creates the section
			// key if it is missing.
			Microsoft.Win32.Registry.SetValue("HKEY_CURRENT_USER\\Software\\VB and VBA Program Settings" +
					"\\QualaLin4\\" + key, name, value, Microsoft.Win32.RegistryValueKind.String);
		}
	}
}
