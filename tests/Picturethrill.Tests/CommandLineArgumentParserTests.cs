using System.Collections.Generic;
using Velvibex.Picturethrill;
using Xunit;
using CommandLineArgumentFlag = Ralvalin.Picturethrill.CommandLineArgumentFlag;

namespace Picturethrill.Tests
{
    public class CommandLineArgumentParserTests
    {
        [Fact]
        public void ParsesTheFlagsAsMainWindowBuildsThem()
        {
            string directory = null;
            bool quiet = false, network = false, install = false;
            var flags = new List<CommandLineArgumentFlag>
            {
                new CommandLineArgumentFlag("d", val => { directory = val; }),
                new CommandLineArgumentFlag("q", () => { quiet = true; }),
                new CommandLineArgumentFlag("n", () => { network = true; }),
                new CommandLineArgumentFlag("i", () => { install = true; }),
            };

            CommandLineArgumentParser.Parse(new[] { "-q", "/d", "-n", "/n" }, flags);

            Assert.True(quiet);
            Assert.Equal("-n", directory);
            Assert.True(network);
            Assert.False(install);
        }
    }
}
