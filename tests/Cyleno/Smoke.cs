using Xunit;
namespace Tests.Cyleno { public class Smoke { [Fact] public void Runs() { Assert.True(true); } } }
