using Xunit;

namespace Tests
{
    public class SmokeTest : Play
    {
        [Fact]
        public void PlayStartsTheFirstStage()
        {
            StartPlaying();
            Assert.Equal("1", Text("StageValue"));
            Assert.Equal("1 / 2", Text("WaveValue"));
            Assert.NotNull(Mother);
        }
    }
}
