using Xunit;

namespace AppTrainer.Tests
{
    public class FrameTests
    {
        [Fact]
        public void ConfigurationModelLoads()
        {
            var config = Newtonsoft.Json.JsonConvert.DeserializeObject<AppTrainer.Configuration.AppConfiguration>("{\"AppEnvironment\":{\"Server\":\"https://x\"}}");
            Assert.Equal("https://x", config.AppEnvironment.Server);
        }
    }
}
