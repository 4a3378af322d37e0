/*
 * Checks that both update service clients read a setups list from the local proxy, one version and
 * setup address per line. The latest version is compared as a Version, so 2.10.1 beats 2.9.0
 * though it sorts lower as text, and GetSetupUrl returns the address on the line for the given
 * version.
 */
using System;
using Xunit;

namespace Picturethrill.Tests
{
    public class PicturethrillUpdateTests
    {
        [Fact]
        public void UpdateServicesAnswerTheLatestVersionAndItsSetup()
        {
            using (var web = new Web())
            {
                web.Put("http://picturethrill.azure.example/UpdateServiceAzure.svc/setups.txt", "2.9.0 http://dl.example/a290.exe\n2.10.1 http://dl.example/a2101.exe\n");
                web.Put("http://updates.example/UpdateService.svc/setups.txt", "3.0 http://dl.example/u30.exe\n");

                using (var client = new UpdateServiceAzureClient())
                {
                    Assert.Equal(new Version(2, 10, 1), client.GetLatestVersion());
                    Assert.Equal("http://dl.example/a2101.exe", client.GetSetupUrl(new Version(2, 10, 1)));
                }

                using (var client = new UpdateServiceClient())
                {
                    Assert.Equal(new Version(3, 0), client.GetLatestVersion());
                    Assert.Equal("http://dl.example/u30.exe", client.GetSetupUrl(new Version(3, 0)));
                }
            }
        }
    }
}
