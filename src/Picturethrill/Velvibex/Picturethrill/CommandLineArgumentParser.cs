/*
 * Matches each command-line argument against a list of flags written with a leading slash or dash,
 * and runs the matching flag's callback, passing the following argument when the flag takes data.
 */
namespace Velvibex.Picturethrill
{
	using System;
	using System.Collections.Generic;
	using CommandLineArgumentFlag = Ralvalin.Picturethrill.CommandLineArgumentFlag;

	public class CommandLineArgumentParser
	{
		public static void Parse (string[] args, IList<CommandLineArgumentFlag> flags)
		{
			Parse (new List<string>(args), flags);
		}

		public static void Parse (IList<string> args, IList<CommandLineArgumentFlag> flags)
		{
			// Process flags
			for (int i = 0; i < args.Count; i++)
			{
				foreach (CommandLineArgumentFlag flag in flags)
				{
					// The comparison is exact and case-sensitive: for flag run, /run and -run
					// match but /Run does not. A data flag consumes the next argument, so that
					// value is never tested as a flag, and break stops at the first matching flag.
					if ("/" + flag.flag == args[i] || "-" + flag.flag == args[i])
					{
						if (flag.extraDataPresent)
						{
							if (i + 1 >= args.Count)
							{
								break;
							}

							i++;
							flag.data = args[i];
							if (flag.ActionT != null)
							{
								flag.ActionT.Invoke(args[i]);
							}
						}
						else
						{
							if (flag.Action != null)
							{
								flag.Action.Invoke ();
							}
						}

						break;
					}
				}
			}
		}
	}
}
