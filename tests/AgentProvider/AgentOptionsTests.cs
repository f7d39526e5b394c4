/*
 * Checks how TransferOpts fills in its defaults, and how CLocalAgentOptions shortens its log name
 * while keeping the options object it was given.
 */
using AgentProvider;
using Xunit;

namespace Tests.AgentProvider
{
    public class AgentOptionsTests
    {
        [Fact]
        public void TransferOptsFillsDefaultsAndKeepsCustomValues()
        {
            TransferOpts def = new TransferOpts();
            Assert.Equal(new object[] { 2500, 2600, 30000, false, 65536, true },
                new object[] { def.StartPort, def.EndPort, def.ConnectTimeout, def.ServerSide, def.BufferSize, def.AdjustFirewall });

            // Zeros for both ports and for the buffer size fall back to defaults. A zero connect
            // timeout stays 0, and both flags are kept as passed.
            TransferOpts zero = new TransferOpts(0, 0, 0, true, 0, false);
            Assert.Equal(new object[] { 2500, 2600, 0, true, 65536, false },
                new object[] { zero.StartPort, zero.EndPort, zero.ConnectTimeout, zero.ServerSide, zero.BufferSize, zero.AdjustFirewall });

            // A zero start port is kept when the end port is given, so the start-port default
            // isn't applied in that case.
            TransferOpts custom = new TransferOpts(0, 3000, 5000, false, 1024, true);
            Assert.Equal(new object[] { 0, 3000, 5000, 1024 },
                new object[] { custom.StartPort, custom.EndPort, custom.ConnectTimeout, custom.BufferSize });
        }

        [Fact]
        public void LocalAgentLogNameIsCutAtFiftyCharacters()
        {
            TransferOpts opts = new TransferOpts();
            // The name is 50 letters plus a tail, and GetLogName keeps only the first 50. A
            // shorter name comes back whole.
            string longName = new string('a', 50) + "tail";
            CLocalAgentOptions agent = new CLocalAgentOptions(opts, longName);
            Assert.Equal(new string('a', 50), agent.GetLogName());
            Assert.Same(opts, agent.TransferOptions);
            Assert.Equal("RestoreAgent", new CLocalAgentOptions(opts, "RestoreAgent").GetLogName());
        }
    }
}
