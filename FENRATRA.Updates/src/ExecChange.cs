/*
 * Runs an external program as one update step: Execute starts Content with Arguments, waits for it
 * to finish and reports success only on exit code zero, storing any thrown exception in
 * ExecuteException. Rollback does nothing and reports success, so a program that ran is not undone
 * here.
 */
using System;
using System.Diagnostics;
using System.Runtime.InteropServices;
using System.Xml.XPath;

namespace FENRATRA.Updates
{
    [ClassInterface(ClassInterfaceType.None), Guid("D5FAFAC1-E7EC-4d42-8EEC-73D187D1B5DC"), ComDefaultInterface(typeof(IAction))]
    public class ExecChange : Change, IAction
    {
        string arguments;

        public ExecChange(string path, string arguments)
            : base(path)
        {
            this.arguments = arguments;
        }

        internal ExecChange(XPathNavigator nav)
            : base(nav)
        {
            // A missing arguments attribute reads as an empty string, so the program starts with
            // no arguments.
            arguments = nav.GetAttribute("arguments", string.Empty);
        }

        public string Arguments { get { return arguments; } }

        public Exception ExecuteException { get; private set; }

        public Exception RollbackException { get; private set; }

        public bool Execute(object extra)
        {
            Process p = new Process();
            try
            {
                p.StartInfo.FileName = Content;
                p.StartInfo.Arguments = Arguments;
                p.Start();
                p.WaitForExit();

                return p.ExitCode == 0;
            }
            catch(Exception ex)
            {
                ExecuteException = ex;
                return false;
            }
            finally
            {
                p.Dispose();
            }
        }

        public bool Rollback() { return true; }
    }
}
