using System.IO;
using ProtoBuf;
using UpdateManager;
using Xunit;

namespace GameUpdateService.Tests
{
    public class ContractTests
    {
        private static T RoundTrip<T>(T message)
        {
            using (var stream = new MemoryStream())
            {
                Serializer.Serialize(stream, message);
                stream.Position = 0;
                return Serializer.Deserialize<T>(stream);
            }
        }

        [Fact]
        public void UpdateManagerContractsReadBackWhatTheyWrite()
        {
            var info = RoundTrip(new GetGameInfoAcknowledgement
            {
                GlobalVersion = 7,
                LevelUpdate = "<game_level_update use=\"on\"/>",
                UpdateCurrentStatus = GetGameInfoAcknowledgement.UpdateStatus.StatusForwarding
            });
            Assert.Equal(7, info.GlobalVersion);
            Assert.Equal("<game_level_update use=\"on\"/>", info.LevelUpdate);
            Assert.Equal(GetGameInfoAcknowledgement.UpdateStatus.StatusForwarding, info.UpdateCurrentStatus);

            var request = RoundTrip(new SetGameUpdateInfoRequest { GameId = "G1", GameName = "Game" });
            Assert.Equal("G1", request.GameId);
            Assert.Equal("Game", request.GameName);
        }
    }
}
