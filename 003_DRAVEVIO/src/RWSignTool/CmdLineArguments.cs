using System;
using System.Collections;
using System.Collections.Specialized;
using System.Text.RegularExpressions;

namespace RWSignTool
{
    /// <summary>
    /// Implements simple command-line argument parsing supporting name/value parameters, loose values, and switches.
    /// </summary>
    class CmdLineArguments
    {
        /// <summary>
        /// Keys are switch or parameter names without their prefix; a later occurrence of the same
        /// name overwrites the earlier value.
        /// </summary>
        private StringDictionary _Parameters;
        private Hashtable _Switches;
        private System.Collections.ArrayList _RemainingArgs;

        /// <summary>
        /// Default constructor.
        /// </summary>
        public CmdLineArguments()
        {
            _Parameters = new StringDictionary();
            _Switches = new Hashtable();
            _RemainingArgs = new System.Collections.ArrayList();
        }

        /// <summary>
        /// Adds switch specifiers understood by the parser.  These are normally specified by including a colon at the
        /// end of the switch name.
        /// </summary>
        public void AddSwitches(string[] Switches)
        {
            // A duplicate switch name makes Hashtable.Add throw, so each name may be registered
            // only once.
            foreach (string s in Switches)
            {
                AddSwitch(s);
            }
        }
        public void AddSwitch(string Switch)
        {
            // A trailing colon marks a switch that takes the next argument as its value. For
            // example "out:" is stored as "out" mapped to true, and "v" is stored as "v" mapped to
            // false.
            if (Switch.EndsWith(":"))
            {
                // Replace removes every colon in the name, not only the trailing one, so "a:b:" is
                // registered as "ab".
                _Switches.Add(Switch.Replace(":", ""), true);
            }
            else
            {
                _Switches.Add(Switch, false);
            }
            
        }

        /// <summary>
        /// Processes a collection of command-line arguments (normally taken from the environment), separating them into
        /// parameters, switches, and loose values.
        /// </summary>
        public void Parse(string[] args)
        {
            // One or two dashes, or a slash, make the prefix. For example "--x" and "-x" both capture "x".
            Regex parameterSpecifier = new Regex("^(?:-{1,2}|/)(.*)");
            // At most one leading and one trailing quote is removed, and the two need not match.
            // For example "'abc\"" becomes "abc".
            Regex quotationRemover = new Regex (@"^['""]?(.*?)['""]?$");
            Match match;
            // ExpectLoose together with CurSwitch tells the loop to take the next argument as a
            // value and to skip prefix matching for it.
            bool ExpectLoose = false;
            string CurSwitch = null;

            for (int i = 0; i < args.Length; i++)
            {
                // If we're expecting a loose parameter, this argument is its value
                if ((CurSwitch != null) && (ExpectLoose))
                {
                    // The value is taken as it stands, even when it starts with a prefix
                    // character, so "-out -x" stores "-x" as the value of "out".
                    _Parameters[CurSwitch] = quotationRemover.Replace(args[i], "$1");

                    CurSwitch = null;
                    ExpectLoose = false;
                    continue;
                }

                // Look for new parameters (- or /)
                match = parameterSpecifier.Match(args[i]);
                if (match.Success)
                {
                    // The name keeps any colon or value after the prefix, so "-out:file" does not
                    // match a registered "out" and goes to the remaining arguments.
                    CurSwitch = match.Groups[1].Value;
                    if (_Switches.Contains(CurSwitch))
                    {
                        // If a value switch is the last argument, nothing is stored for it, and
                        // ParameterIsSet returns false.
                        ExpectLoose = (bool)_Switches[CurSwitch];

                        // Store a default value.
                        if (!ExpectLoose)
                        {
                            _Parameters[CurSwitch] = "true";
                        }
                    }
                    else
                    {
                        ExpectLoose = false;
                        // An unknown prefixed argument is kept whole, prefix included, so callers
                        // see exactly what was typed.
                        _RemainingArgs.Add(quotationRemover.Replace(args[i], "$1"));
                    }
                }
                else
                {
                    _RemainingArgs.Add(quotationRemover.Replace(args[i], "$1"));
                }
            }
        }

        /// <summary>
        /// Flexible accessor for counted paramters.
        /// </summary>
        public string this[string Param]
        {
            get
            {
                if (_Parameters.ContainsKey(Param))
                {
                    return (_Parameters[Param]);
                }

                // A missing parameter and one stored as empty read the same here.
                return string.Empty;
            }
        }

        /// <summary>
        /// Returns the number of counted paramters found in the parsed command-line arguments.
        /// </summary>
        public int Length
        {
            get
            {
                return (_Parameters.Count);
            }
        }

        /// <summary>
        /// The remaining arguments (after parsing is done)
        /// </summary>
        public string[] RemainingArgs
        {
            get
            {
                return (string[])(_RemainingArgs.ToArray(typeof(string)));
            }
        }

        /// <summary>
        /// Check whether a named command-line parameter was passed, or not.
        /// </summary>
        /// <param name="name">The name of the parameter, without the switch prefix.</param>
        /// <returns>
        /// <see langword="True"/> if the parameter was specified on the command-line; 
        /// otherwise <see langword="False"/>.
        /// </returns>
        public bool ParameterIsSet(string name)
        {
            // A parameter passed with an empty value counts as not set.
            return !string.IsNullOrEmpty(this[name]);
        }

        /// <summary>
        /// Parse a multi-value command-line parameter into an array.
        /// </summary>
        /// <param name="param">The string to parse.</param>
        /// <returns>An array of strings.</returns>
        /// <remarks>
        /// Command-line parameters that accept multiple values carry the argument values as a
        /// semi-colon separated list. This method parses that list.
        /// </remarks>
        public string[] ParseListParameter(string param)
        {
            var values = new System.Collections.Generic.List<string>();

            // Empty entries are dropped, so "a;;b;" yields two items and an empty string yields an
            // empty array.
            foreach (var s in param.Split(new char[] { ';' }, StringSplitOptions.RemoveEmptyEntries))
            {
                // An "@path" entry is replaced by every line of that file, blank lines included. A
                // missing file throws here.
                if (s.StartsWith("@"))
                {
                    values.AddRange(System.IO.File.ReadAllLines(s.Substring(1)));
                }
                else
                {
                    values.Add(s);
                }
            }

            return values.ToArray();
        }


    }
}
