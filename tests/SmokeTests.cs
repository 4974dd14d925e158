using Xunit;

public class SmokeTests {
	[Fact]
	public void Loads() {
		Scene.Load();
		Program.Wait(1f);
		Assert.Contains("P", Program.Board());
	}
}
