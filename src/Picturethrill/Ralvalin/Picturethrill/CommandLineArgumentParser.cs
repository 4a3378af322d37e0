/*
 * Scans command-line arguments against a list of flag descriptors, storing a flag's following
 * value or running its callback on each match. Every flag is tried against each argument in order;
 * the first matching flag wins, and arguments that match no flag are skipped.
 * CommandLineArgumentFlag holds both configuration and result, so callers can read data after
 * Parse returns.
 */
using System.Linq;
using System.Collections.Generic;
using System;

namespace Ralvalin.Picturethrill
{
    public class CommandLineArgumentParser
    {
        public static void Parse(string[] args, IList<CommandLineArgumentFlag> flags)
        {
            Parse(new List<string>(args), flags);
        }

        public static void Parse(IList<string> args, IList<CommandLineArgumentFlag> flags)
        {
            for (int i = 0; i < args.Count; ++i)
            {
                foreach (var flag in flags)
                {
                    // Matching is exact and case-sensitive, with either a slash or a dash prefix:
                    // flag "v" matches "/v" and "-v" but not "/V" or "--v".
                    if (("/" + flag.flag == args[i]) ||
                        ("-" + flag.flag == args[i]))
                    {
                        if (flag.extraDataPresent == true)
                        {
                            // A value-taking flag given as the last argument has no value to
                            // consume, so it is ignored entirely.
                            if (i + 1 >= args.Count)
                            {
                                break;
                            }

                            // Advancing i here consumes the value, so the outer loop never tests
                            // it as a flag; with args {"-o", "x.txt"}, i goes from 0 to 1 here and
                            // the loop ends at 2.
                            ++i;
                            flag.data = args[i];

                            if (flag.ActionT == null)
                            {
                                break;
                            }

                            flag.ActionT(args[i]);
                            break;
                        }
                        else
                        {
                            if (flag.Action == null)
                            {
                                break;
                            }

                            flag.Action();
                            break;
                        }
                    }
                }
            }
        }
    }

    public class CommandLineArgumentFlag
    {
        public bool Exists = false;
        public string flag;
        public Action Action;
        public Action<string> ActionT;
        public string data;
        public bool extraDataPresent;

        public CommandLineArgumentFlag(string flag, Action action)
            : this(flag, false, action)
        {
        }

        public CommandLineArgumentFlag(string flag, bool extraDataPresent)
            : this(flag, extraDataPresent, (Action)null)
        {
        }

        private CommandLineArgumentFlag(string flag, bool extraDataPresent, Action action)
        {
            this.flag = flag;
            this.extraDataPresent = extraDataPresent;
            Action = action;
        }

        public CommandLineArgumentFlag(string flag, Action<string> action)
        {
            this.flag = flag;
            this.extraDataPresent = true;
            ActionT = action;
        }

        public CommandLineArgumentFlag(string flag, bool extraDataPresent, Action<string> action)
        {
            this.flag = flag;
            this.extraDataPresent = extraDataPresent;
            ActionT = action;
        }
    }
}
