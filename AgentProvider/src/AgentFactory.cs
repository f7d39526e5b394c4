/*
 * Declares how the host side obtains agent protocols. IAgentFactory starts a remote client
 * protocol, reporting an outgoing port for a given server port, and a local server protocol. It
 * also takes a client protocol through Init. IWinRcmdFactory separately starts a WinRcmdProtocol
 * for a named service.
 */

namespace AgentProvider
{
    /// <summary>
    /// Provides means for creating new guest agents on the application server side.
    /// </summary>
    /// <remarks>
    /// Agent - set of processes running on different machines. The tree contains:
    /// 1. Host - originator machine, is holding a server-side AgentProvider
    /// 2. Hypervisor - target machine, running a client-side protocol
    /// 3. Endpoint - machines requiring guest agent support.
    /// There is always only one host.
    /// There is one hypervisor per multiple endpoints on the same IP-address
    /// Hypervisor connection is via SSH.
    /// The agent itself can be run through an existing RCMD endpoint or by the means
    /// of the hypervisor.
    /// </remarks>
    public interface IAgentFactory
    {
        /// <summary>
        /// Provides remote agent running on the correct hypervisor.
        /// </summary>
        AgentClientProtocol StartClient(out int outgoingPort, int serverPort);

        /// <summary>
        /// Provides local server protocol (set of callback interfaces)
        /// </summary>
        AgentServerProtocol StartServer();

        /// <summary>
        /// Receives an AgentClientProtocol, the same type StartClient returns.
        /// </summary>
        void Init(AgentClientProtocol client);
    }

    /// <summary>
    /// Kept apart from IAgentFactory, so a type can start Rcmd protocols without implementing the
    /// client and server methods.
    /// </summary>
    public interface IWinRcmdFactory {
        WinRcmdProtocol StartRcmd(string svcName);
    }
}
