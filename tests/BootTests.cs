using Xunit;

public class BootTests
{
    [Fact]
    public void Starts() => Assert.Equal(0, Program.Main(new string[0]));
}
