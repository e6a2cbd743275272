/*
 * Parses a command-line string array against a set of registered options. Callers fill Args with
 * ArgumentOption entries keyed by their short name, call Load, then read the results through the
 * indexer and ParameterCount. Each Load rebuilds the value table from scratch. Long options are
 * stored under the long name and short options under the short name. The indexer maps a long name
 * to its short name when the long name itself has no entry.
 */
using System;
using System.Collections.Generic;

namespace FENRATRA.Utils
{
    public class Arguments
    {
        /// <summary>
        /// Created by each Load; until the first Load it is null, so the indexer then throws
        /// NullReferenceException.
        /// </summary>
        private Dictionary<string, List<string>> values;
        /// <summary>
        /// Counts every value stored, given or default; Load never resets it, so a second Load adds
        /// to the first count.
        /// </summary>
        private int parameters = 0;
        private ArgumentCollection argoptions = new ArgumentCollection();
        /// <summary>
        /// Long name to short name, filled from Args at the start of each Load.
        /// </summary>
        private Dictionary<string, string> words = new Dictionary<string, string>();

        public Arguments()
        {
        }

        /// <summary>
        /// Returns the values stored under key, else those under the short name that key maps to as
        /// a long name, else null. A short name does not reach values given in long form, since no
        /// short-to-long map is kept.
        /// </summary>
        public List<String> this[string key]
        {
            get
            {
                if (values.ContainsKey(key)) { return values[key]; }
                else if (words.ContainsKey(key)) { if (values.ContainsKey(words[key])) { return values[words[key]]; } }
                return null;
            }
        }

        public ArgumentCollection Args
        {
            get { return argoptions; }
            set { argoptions = value; }
        }

        public int ParameterCount
        {
            get { return parameters; }
        }

        public string GetUsage()
        {
            return string.Empty;
        }

        public void Load(string[] args)
        {
            parseArgs(args);
        }

        private void parseArgs(string[] args)
        {
            values = new Dictionary<string, List<string>>();
            // The map is built before any argument is read, because long options without following
            // values look up their default through it.
            foreach (ArgumentOption option in argoptions.Values)
                if (option.Long != null) words[option.Long] = option.Short;
            // Arguments not starting with a dash are skipped here; they are only read as values of
            // the option before them. An empty argument, or a lone "-", raises
            // IndexOutOfRangeException at the character checks.
            for (int i = -1; ++i < args.Length;)
            {
                if (args[i][0] == '-')
                {
                    if (args[i][1] == '-')
                    {
                        string key = args[i].Substring(2);
                        if (args.Length > i + 1)
                        {
                            // A value follows, so every argument up to the next dash-prefixed one
                            // is collected. For {"--file","a","b","-v"} the key "file" gets
                            // {"a","b"} and the count rises by 2.
                            if (args[i + 1][0] != '-')
                            {
                                values.Add(key, new List<string>());
                                for (int j = i; ++j < args.Length;)
                                {
                                    if(args[j][0] == '-') { break; }
                                    values[key].Add(args[j]);
                                    parameters++;
                                }
                            }
                            else
                            {
                                // No values follow, so the registered default is stored if it is
                                // not empty. A long name never registered makes words[key] throw
                                // KeyNotFoundException, and a repeated option makes values.Add
                                // throw ArgumentException.
                                values.Add(key, new List<string>());
                                if (argoptions[words[key]].Default != string.Empty)
                                {
                                    values[key].Add(argoptions[words[key]].Default); parameters++;
                                }
                            }
                        }
                        else
                        {
                            // Same default handling when the long option is the last argument.
                            values.Add(key, new List<string>());
                            if (argoptions[words[key]].Default != string.Empty)
                            {
                                values[key].Add(argoptions[words[key]].Default); parameters++;
                            }
                        }
                    }
                    else
                    {
                        // Several short options may be packed into one argument. Characters gather
                        // in store until they match a registered short name, then store restarts.
                        // With options "a" and "b", "-ab x" gives "a" its default and "b" the list
                        // {"x"}. Trailing characters that never match are dropped.
                        string shortKeys = args[i].Substring(1);
                        string store = string.Empty;
                        for (int j = -1; ++j < shortKeys.Length;)
                        {
                            store += shortKeys[j];
                            if (argoptions.ContainsKey(store))
                            {
                                values.Add(store, new List<string>());
                                // Only a match ending at the last character takes the following
                                // arguments, and it gets no default even when nothing follows.
                                if (j == shortKeys.Length - 1)
                                {
                                    for (int k = i; ++k < args.Length;)
                                    {
                                        if (args[k][0] == '-') { break; }
                                        values[store].Add(args[k]);
                                        parameters++;
                                    }
                                }
                                else if (argoptions[store].Default != string.Empty)
                                {
                                    values[store].Add(argoptions[store].Default);
                                    parameters++;
                                }
                                store = string.Empty;
                            }
                        }
                    }
                }
            }
        }
    }

    /// <summary>
    /// One option's short name, optional long name, description and default value.
    /// </summary>
    public class ArgumentOption
    {
        private string _short = null;
        private string _long = null;
        private string _description = null;
        /// <summary>
        /// An empty default means none; parseArgs stores a default only when it differs from
        /// string.Empty.
        /// </summary>
        private string _default = string.Empty;

        public ArgumentOption(string shortarg, string longarg)
        {
            _short = shortarg;
            _long = longarg;
        }

        public ArgumentOption(string shortarg, string longarg, string description)
        {
            _short = shortarg;
            _long = longarg;
            _description = description;
        }

        public ArgumentOption(string shortarg, string longarg, string description, string defaultValue)
        {
            _short = shortarg;
            _long = longarg;
            _description = description;
            _default = defaultValue;
        }

        public string Short
        {
            get { return _short; }
            set { _short = value; }
        }

        public string Long
        {
            get { return _long; }
            set { _long = value; }
        }

        public string Description
        {
            get { return _description; }
            set { _description = value; }
        }

        public string Default
        {
            get { return _default; }
            set { _default = value; }
        }
    }

    public class ArgumentCollection : Dictionary<string, ArgumentOption>
    {
        /// <summary>
        /// Keys the option by its short name, so a duplicate short name throws ArgumentException.
        /// </summary>
        public void Add(ArgumentOption arg)
        {
            base.Add(arg.Short, arg);
        }
    }
}
