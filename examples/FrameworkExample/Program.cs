// Does the host program's part for FENRATRA.Framework: a prompt, a progress dialog, two downloads
// and a setting kept in the (stand-in) host database.
// Usage: FrameworkExample.exe BASEURL FOLDER   (BASEURL serves a.txt and b.txt)
using System;
using System.IO;
using FENRATRA.Net;
using FENRATRA.Utils;
using FENRATRA.UX;

static class Program
{
    [STAThread]
    static void Main(string[] args)
    {
        // Both arguments are required; CreateDirectory does nothing if the folder already exists.
        string baseUrl = args[0], folder = args[1];
        Directory.CreateDirectory(folder);

        // ShowCancel on a prompt with no standard buttons leaves Cancel as the only one, and with
        // two custom buttons present, Show adds no OK.
        Prompt prompt = new Prompt("Framework example", "Pick a fruit") { ShowCancel = true, ShowCheckbox = true, CheckboxText = "Remember my choice" };
        prompt.Content = "Each choice is a command button.";
        prompt.ExpandedContent = "Both are in season.";
        prompt.Buttons.Add(new PromptButton("apple", "Apple", "Crisp and sweet"));
        prompt.Buttons.Add(new PromptButton("pear", "Pear", "Soft and juicy"));
        PromptResult choice = prompt.Show();
        // A custom button prints its name (apple or pear); Cancel prints the standard button's
        // name instead.
        Console.WriteLine("Prompt: " + (choice.CustomButtonClicked ?? choice.StandardButton.ToString()) + ", remember: " + choice.CheckboxChecked);

        ProgressDialog progress = new ProgressDialog("Framework example", "Counting to 20") { Bytes = false, Rate = "Steps" };
        // Each tick turns the marquee off and moves Done one step toward a Total of 20.
        progress.Tick += (s, e) => { e.Marquee = false; e.Total = 20; e.Done++; };
        progress.Show();
        Console.WriteLine("Progress closed by itself: " + progress.AutoClosed);

        Downloader downloader = new Downloader { ProgressTitle = "Framework example", ProgressInstruction = "Downloading two files" };
        downloader.Downloads.Add(baseUrl + "/a.txt", Path.Combine(folder, "a.txt"));
        downloader.Downloads.Add(baseUrl + "/b.txt", Path.Combine(folder, "b.txt"));
        Console.WriteLine("Downloaded: " + downloader.Download());

        string file = Path.Combine(folder, "host.db");
        // This is checked before the adapter opens the file, so the settings schema runs only for
        // a new database.
        bool fresh = !File.Exists(file);
        using (Stubs.Data.SqliteAdapter db = new Stubs.Data.SqliteAdapter(file))
        {
            db.Open();
            if (fresh)
                db.Execute(File.ReadAllText(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "settings.sql")));
            Settings settings = new VB6Helper().GetSettings(db);
            object last = settings["lastFruit"];
            // Cancel leaves CustomButtonClicked null, which is stored here as "none".
            settings["lastFruit"] = choice.CustomButtonClicked ?? "none";
            // The new value is read through a second Settings on the same adapter, not through the
            // object just written.
            Console.WriteLine("Setting lastFruit was '" + last + "', now '" + new Settings(db)["lastFruit"] + "'");
        }
    }
}
