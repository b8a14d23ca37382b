using Xunit;
public class SmokeTest
{
    [Fact]
    public void Tutorial()
    {
        Play.Host host = TestGame.Start();
        TestGame.PlayTutorial(host);
        TestGame.NoExceptions();
    }
}
