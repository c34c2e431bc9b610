using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using LanleTroAPI.Web;
using Newtonsoft.Json;
using rensaRen.Web.Dto;
using rensaRen.Web.Dto.Enums;
using rensaRen.Web.Models.Exceptions;
using Xunit;

namespace Tests.Api
{
    [Collection(nameof(StandIn))]
    public class ApiClientTests
    {
        private readonly StandIn _standIn;

        public ApiClientTests(StandIn standIn) => _standIn = standIn;

        [Fact]
        public async Task BaseAddressIsReadFromTheUrlFile()
        {
            _standIn.Write(StandIn.ApiHost + "/home/envname", "test-env");
            using (var client = await ApiClient.CreateClientAsync())
                Assert.Equal("test-env", await client.GetEnvName());
        }

        [Fact]
        public async Task NewsSinceADateLeavesOutEndedItems()
        {
            var news = new[]
            {
                new NewsItemDto { Id = 1, NameEn = "old", StartDate = DateTime.Today.AddDays(-30), EndDate = DateTime.Today.AddDays(-10), Scope = NewsItemScope.Platform },
                new NewsItemDto { Id = 2, NameEn = "new", StartDate = DateTime.Today.AddDays(-1), EndDate = DateTime.Today.AddDays(10), Scope = NewsItemScope.Platform }
            };
            _standIn.Write(StandIn.ApiHost + "/lanletroplatform/news.json", JsonConvert.SerializeObject(news));

            using (var client = await ApiClient.CreateClientAsync())
            {
                var result = await client.GetNews(DateTime.Today.AddDays(-5));
                Assert.Equal(new long[] { 2 }, result.Select(n => n.Id));
            }
        }

        [Fact]
        public async Task UserFileIsUploadedListedDownloadedAndCleared()
        {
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
        public async Task StatisticIsRecorded()
        {
            using (var client = await ApiClient.CreateClientAsync())
                await client.AddStatistic(new StatisticItemDto { ComponentName = "TestComponent", Event = Event.ComponentStart });

            var lines = File.ReadAllLines(Path.Combine(_standIn.Data, StandIn.ApiHost, "statistic", "statistics.jsonl"));
            Assert.Contains(lines, l => JsonConvert.DeserializeObject<StatisticItemDto>(l).ComponentName == "TestComponent");
        }

        [Fact]
        public async Task FeedbackEmailSettingsAreRead()
        {
            _standIn.Write(StandIn.ApiHost + "/home/feedbackEmailSettings", "{\"Address\":\"errors@test.example\",\"Host\":\"127.0.0.1\",\"Port\":2525}");
            using (var client = await ApiClient.CreateClientAsync())
            {
                var settings = await client.GetFeedbackEmailSettings();
                Assert.Equal("errors@test.example", settings.Address);
                Assert.Equal(2525, settings.Port);
            }
        }

        [Fact]
        public async Task UserInfoRequestIsRefusedWithTheServersMessage()
        {
            using (var client = await ApiClient.CreateClientAsync())
            {
                var exception = await Assert.ThrowsAsync<ClientException>(() =>
                    client.GetUserInfoAsync(new UserInfoRequestDto { UserId = 5, Token = "token" }));
                Assert.Equal("403", exception.StatusCode);
                Assert.Equal("User information, sign-in and licences are not served here", exception.Message);
            }
        }

        [Fact]
        public async Task PingIsFalseWhenNothingListens()
        {
            StandIn.SetSetting("ServerUrl", $"http://127.0.0.1:{StandIn.FreePort()}");
            try
            {
                using (var client = await ApiClient.CreateClientAsync())
                    Assert.False(await client.Ping());
            }
            finally
            {
                StandIn.SetSetting("ServerUrl", $"http://127.0.0.1:{_standIn.Port}");
            }
        }
    }
}
