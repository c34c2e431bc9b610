using System;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using LanleTroAPI.Web;
using rensaRen.Utils;
using Xunit;

namespace Tests.Api
{
    [Collection(nameof(StandIn))]
    public class ApiClientTests
    {
        private readonly StandIn _standIn;

        public ApiClientTests(StandIn standIn) => _standIn = standIn;

        [Fact]
        public async Task UserFileIsUploadedListedDownloadedAndCleared()
        {
            // Each value is i * 7 cut to a byte, so it wraps: for example, i = 37 gives 259,
            // stored as 3. A download must reproduce this varied pattern byte for byte.
            var bytes = Enumerable.Range(0, 3000).Select(i => (byte)(i * 7)).ToArray();
            var file = Path.Combine(_standIn.Data, "upload-source.bin");
            File.WriteAllBytes(file, bytes);
            var pathTree = new[] { "Revit", "Favorites" };

            using (var client = await ApiClient.CreateClientAsync())
            {
                Assert.True(await client.UploadUserFile(pathTree, file, true, false));
                Assert.Equal(new[] { "upload-source.bin" }, (await client.GetUserFileInfos(pathTree)).Select(f => f.FileName));

                using (var stream = await client.DownloadUserFile(pathTree, "upload-source.bin"))
                using (var memory = new MemoryStream())
                {
                    await stream.CopyToAsync(memory);
                    Assert.Equal(bytes, memory.ToArray());
                }

                await client.ClearUserPath(pathTree);
                Assert.Empty(await client.GetUserFileInfos(pathTree));
            }
        }

        [Fact]
        public async Task PingIsFalseWhenNothingListens()
        {
            RegistryUtils.SetValue("ServerUrl", $"http://127.0.0.1:{StandIn.FreePort()}");
            try
            {
                using (var client = await ApiClient.CreateClientAsync())
                    Assert.False(await client.Ping());
            }
            finally
            {
                RegistryUtils.SetValue("ServerUrl", $"http://127.0.0.1:{_standIn.Port}");
            }
        }
    }
}
