using System;
using System.Diagnostics;
using System.Drawing;
using System.IO;
using System.Reflection;
using System.Windows.Forms;

namespace Splash {
	/// <summary>
	/// The splash: the product, its version and whether this copy is a demo or licensed, then it
	/// starts the main program and closes. With -sp it starts the program without showing itself.
	/// </summary>
	public class frmSplash : Form {
		private readonly Timer timer = new Timer { Interval = 2500 };

		public frmSplash() {
			this.Text = "QualaLin";
			this.FormBorderStyle = FormBorderStyle.None;
			this.StartPosition = FormStartPosition.CenterScreen;
			this.Size = new Size( 420, 200 );
			this.BackColor = Color.White;
			this.ShowInTaskbar = false;

			Label product = new Label { Text = "QualaLin 4", Font = new Font( FontFamily.GenericSansSerif, 24f, FontStyle.Bold ), ForeColor = Color.Navy, AutoSize = true, Location = new Point( 24, 30 ) };
			Label version = new Label { Text = "Version " + Assembly.GetExecutingAssembly().GetName().Version, AutoSize = true, Location = new Point( 28, 90 ) };
			Label edition = new Label { Text = Program.Lic == null || Program.Lic.Demo ? "Demo version" : "Licensed version", AutoSize = true, Location = new Point( 28, 115 ), Font = new Font( FontFamily.GenericSansSerif, 10f, FontStyle.Bold ) };
			Label status = new Label { Text = "Starting...", AutoSize = true, Location = new Point( 28, 160 ) };
			this.Controls.AddRange( new Control[] { product, version, edition, status } );

			this.timer.Tick += delegate { this.timer.Stop(); this.Close(); };
		}

		protected override void OnLoad( EventArgs e ) {
			base.OnLoad( e );
			// The main program is the first requirement.
			Process.Start( new ProcessStartInfo( Path.Combine( Program.ProgramPath, "bcprog4.exe" ) ) { WorkingDirectory = Program.ProgramPath } );
			if ( Program.ShowSplash )
				this.timer.Start();
			else
				this.Close();
		}
	}
}
