using System;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using Stubs.Data;

// The dialogs are found through Application.OpenForms, so tests run one at a time.
[assembly: Xunit.CollectionBehavior(DisableTestParallelization = true)]

namespace FENRATRA.Tests
{
    /// <summary>Scratch folders, a stand-in database with a schema, and a hand on the open dialog.</summary>
    static class Helpers
    {
        public static string TempDir()
        {
            string dir = Path.Combine(Path.GetTempPath(), "fenratra-tests", Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(dir);
            return dir;
        }

        public static SqliteAdapter Database(params string[] schemas)
        {
            SqliteAdapter db = new SqliteAdapter(Path.Combine(TempDir(), "host.db"));
            db.Open();
            foreach (string schema in schemas)
                db.Execute(File.ReadAllText(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "schema", schema)));
            return db;
        }

        /// <summary>
        /// Runs act on the first dialog that opens on this thread (a modal loop pumps the timer),
        /// then stops.
        /// </summary>
        public static void OnDialog(Action<Form> act)
        {
            OnDialog(null, act);
        }

        /// <summary>
        /// The same, for the first dialog that has a button starting with the given text.
        /// </summary>
        public static void OnDialog(string button, Action<Form> act)
        {
            Timer timer = new Timer { Interval = 100 };
            timer.Tick += (s, e) =>
            {
                Form form = Application.OpenForms.Cast<Form>().LastOrDefault(f => f.Modal && f.Visible && (button == null || Find<Button>(f, b => b.Text.StartsWith(button)) != null));
                if (form == null) return;
                timer.Stop();
                timer.Dispose();
                act(form);
            };
            timer.Start();
        }

        public static T Find<T>(Control parent, Func<T, bool> match) where T : Control
        {
            foreach (Control c in parent.Controls)
            {
                T t = c as T;
                if (t != null && match(t)) return t;
                T inner = Find(c, match);
                if (inner != null) return inner;
            }
            return null;
        }

        /// <summary>
        /// A web server on 127.0.0.1 that serves the given files (GET and HEAD) from root; a
        /// missing name answers 404.
        /// </summary>
        public static System.Net.HttpListener Serve(System.Collections.Generic.IDictionary<string, byte[]> files, out string root)
        {
            int port = new Random().Next(20000, 40000);
            System.Net.HttpListener listener = new System.Net.HttpListener();
            root = "http://127.0.0.1:" + port + "/";
            listener.Prefixes.Add(root);
            listener.Start();
            new System.Threading.Thread(() =>
            {
                while (listener.IsListening)
                {
                    System.Net.HttpListenerContext c;
                    try { c = listener.GetContext(); } catch { return; }
                    byte[] body;
                    if (files.TryGetValue(c.Request.Url.AbsolutePath.TrimStart('/'), out body))
                    {
                        c.Response.ContentLength64 = body.Length;
                        if (c.Request.HttpMethod != "HEAD") c.Response.OutputStream.Write(body, 0, body.Length);
                    }
                    else
                        c.Response.StatusCode = 404;
                    c.Response.Close();
                }
            }) { IsBackground = true }.Start();
            return listener;
        }

        /// <summary>Waits (up to ten seconds) for a file that another process writes, and reads it.</summary>
        public static string WaitForText(string file)
        {
            for (int i = 0; i < 100 && !(File.Exists(file) && new FileInfo(file).Length > 0); i++) System.Threading.Thread.Sleep(100);
            System.Threading.Thread.Sleep(100);
            return File.ReadAllText(file).Trim();
        }

        public static void Click(Form form, string text)
        {
            Find<Button>(form, b => b.Text.StartsWith(text)).PerformClick();
        }

        /// <summary>All the label text of a dialog, one label a line.</summary>
        public static string Text(Control parent)
        {
            return string.Join("\n", parent.Controls.Cast<Control>().Select(c => (c is Label ? c.Text + "\n" : "") + Text(c)).Where(t => t.Length > 0));
        }
    }
}
