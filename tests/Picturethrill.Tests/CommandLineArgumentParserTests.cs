/*
 * Checks CommandLineArgumentParser.Parse against the flag sets the two windows build. Plain flags
 * run an action, data flags take the next argument as their value, and anything else is skipped.
 */
using System.Collections.Generic;
using Velvibex.Picturethrill;
using Xunit;
using CommandLineArgumentFlag = Ralvalin.Picturethrill.CommandLineArgumentFlag;

namespace Picturethrill.Tests
{
    public class CommandLineArgumentParserTests
    {
        [Fact]
        public void ParsesTheFlagsAsMainWindowAndTheUpdateWindowBuildThem()
        {
            string directory = null;
            bool quiet = false, network = false, install = false, help = false;
            var flags = new List<CommandLineArgumentFlag>
            {
                new CommandLineArgumentFlag("d", val => { directory = val; }),
                new CommandLineArgumentFlag("q", () => { quiet = true; }),
                new CommandLineArgumentFlag("n", () => { network = true; }),
                new CommandLineArgumentFlag("i", () => { install = true; }),
                new CommandLineArgumentFlag("?", () => { help = true; }),
            };

            CommandLineArgumentParser.Parse(new[] { "-q", "/d", "-n", "/n", "-x", "I", "-I", "/i2", "?" }, flags);

            Assert.True(quiet);
            Assert.Equal("-n", directory);
            Assert.True(network);
            Assert.False(install);
            Assert.False(help);

            // A data flag with nothing after it is passed over.
            CommandLineArgumentParser.Parse(new[] { "-i", "-d" }, flags);
            Assert.True(install);
            Assert.Equal("-n", directory);

            bool runUpdate = false;
            int updateWaitTime = 120000;
            string providedUrl = null;
            var updateFlags = new List<CommandLineArgumentFlag>
            {
                new CommandLineArgumentFlag("r", () => runUpdate = true),
                new CommandLineArgumentFlag("w", true, data => updateWaitTime = int.Parse(data)),
                new CommandLineArgumentFlag("url", s => providedUrl = s),
            };

            // /w and -url take 500 and the address, which shows that a name can be longer than one
            // letter. /R, like -I above, sets nothing.
            CommandLineArgumentParser.Parse(new List<string> { "/w", "500", "-url", "http://updates.example/Setup.exe", "/R" }, updateFlags);

            Assert.Equal(500, updateWaitTime);
            Assert.Equal("http://updates.example/Setup.exe", providedUrl);
            Assert.False(runUpdate);
        }
    }
}
