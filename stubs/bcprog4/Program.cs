// Stand-in for bcprog4.exe, the product's main program (a Windows program that is not in this code),
// which the launcher starts from the program folder. It shows a window saying it was started, with
// its arguments, and notes the start in bcprog4.log in its working folder.
using System;
using System.Drawing;
using System.IO;
using System.Windows.Forms;

static class Program
{
    [STAThread]
    static void Main(string[] args)
    {
        string said = "bcprog4 started" + (args.Length > 0 ? " with: " + string.Join(" ", args) : " with no arguments");
        File.AppendAllText("bcprog4.log", said + Environment.NewLine);
        Form form = new Form { Text = "bcprog4", ClientSize = new Size(360, 80) };
        form.Controls.Add(new Label { Text = said, Dock = DockStyle.Fill, TextAlign = ContentAlignment.MiddleCenter });
        Application.Run(form);
    }
}
