/*
 * Holds network transfer settings, log-name and host details for a local agent, and the roles,
 * channel states, completion reasons and callback signatures the agent code shares. TransferOpts
 * is immutable once built: either constructor fills every field, substituting defaults for the
 * port range and buffer size. CLocalAgentOptions supplies a TransferOpts, a log name and the fixed
 * host name through IAgentOptions. The delegates and event arguments carry channel state changes,
 * process output and errors, and agent completion with a CompletionReason.
 */
using System;

using CommonTools;

namespace AgentProvider {
    /// <summary>
    /// Options specifying how data should be transferred over a network connection.
    /// </summary>
    public class TransferOpts {
        public const int DEFAULT_START_PORT = 2500;
        public const int DEFAULT_END_PORT = 2600;
        /// <summary>
        /// 64 * 0x400 = 64 * 1024 = 65536 bytes.
        /// </summary>
        public const int DEFAULT_BUFFER_SIZE = 64 * 0x400; // 64 KB
        /// <summary>
        /// 30 * 1000 = 30000 milliseconds.
        /// </summary>
        public const int DEFAULT_TIMEOUT = 30 * 1000; // 30 seconds

        /// <summary>
        /// Starting port to try connecting
        /// </summary>
        public readonly int StartPort;

        /// <summary>
        /// Maximum of ports to try listening on
        /// </summary>
        public readonly int EndPort;

        /// <summary>
        /// Maximum amount of time to wait for connecting clients.
        /// </summary>
        /// <remarks>
        /// In milliseconds.
        /// </remarks>
        public readonly int ConnectTimeout;

        /// <summary>
        /// Should the other agent run connect to this.
        /// </summary>
        /// <remarks>
        /// There are cases where we don't want the remote agent to listen to incoming connections.
        /// </remarks>
        public readonly bool ServerSide;

        /// <summary>
        /// Size of buffer for reading outgoing file data.
        /// </summary>
        public readonly int BufferSize;

        /// <summary>
        /// Set to true by the default constructor; otherwise taken as passed to the custom
        /// constructor.
        /// </summary>
        public readonly bool AdjustFirewall;

        /// <summary>
        /// Creates default TransferOpts object.
        /// </summary>
        public TransferOpts()
        {
            // Defaults give ports 2500 to 2600, a 30000 ms timeout, a 65536-byte buffer,
            // ServerSide false and AdjustFirewall true.
            StartPort = DEFAULT_START_PORT;
            EndPort = DEFAULT_END_PORT;
            ConnectTimeout = DEFAULT_TIMEOUT;
            ServerSide = false;
            BufferSize = DEFAULT_BUFFER_SIZE;
            AdjustFirewall = true;
        }

        /// <summary>
        /// Creates a custom transfer options object.
        /// </summary>
        public TransferOpts(int startPort, int endPort, int connectTimeout, bool runServerHere,
                            int bufferSize, bool adjustFirewall)
        {
            StartPort = startPort;
            EndPort = endPort;
            // Defaults replace the range only when both ports are zero. For example, (0, 0)
            // becomes 2500 to 2600, while (0, 3000) is kept as given.
            if (StartPort == 0 && EndPort == 0) {
                StartPort = DEFAULT_START_PORT;
                EndPort = DEFAULT_END_PORT;
            }
            // ConnectTimeout, ServerSide and AdjustFirewall are stored as passed, with no default
            // substituted for zero.
            ConnectTimeout = connectTimeout;
            ServerSide = runServerHere;
            BufferSize = bufferSize;
            // A zero buffer size becomes 65536, and any other value is kept unchanged.
            if (BufferSize == 0) {
                BufferSize = DEFAULT_BUFFER_SIZE;
            }
            AdjustFirewall = adjustFirewall;
        }
    }

    /// <summary>
    /// Options describing how to create the remote agent.
    /// </summary>
    public interface IAgentOptions {
        /// <summary>
        /// Gets the target hostname for the remote agent.
        /// </summary>
        string GetHostName();

        string GetLogName();

        /// <summary>
        /// Gets transfer options if Network mode is used.
        /// </summary>
        TransferOpts TransferOptions { get; }
    }

    /// <summary>
    /// Describes an agent on this machine by pairing caller-supplied transfer options with a log
    /// name.
    /// </summary>
    public class CLocalAgentOptions : IAgentOptions
    {
        private TransferOpts _options;
        public TransferOpts TransferOptions { get { return _options; } }

        public string GetLogName()
        {
            // Returns the stored name passed through StringEx.Substring with 50 as its second
            // argument, so callers get that helper's result rather than the raw field.
            return StringEx.Substring(_logName, 50);
        }
        /// <summary>
        /// The only constructor always overwrites this initial value, even when the passed name is
        /// null.
        /// </summary>
        private string _logName = "CylenoAgent";

        public CLocalAgentOptions(TransferOpts options, string logName)
        {
            _options = options;
            _logName = logName;
        }

        public string GetHostName()
        {
            // Always returns "localhost", whatever transfer options are held.
            return "localhost";
        }
    }

    public enum CompletionReason { Closed, Error, Optional }

    /// <summary>
    /// Carries a CompletionReason to handlers of type OnAgentErrorDelegate.
    /// </summary>
    public class AgentErrorEventArgs : EventArgs
    {
        public readonly CompletionReason Reason;

        public AgentErrorEventArgs(CompletionReason r)
        {
            Reason = r;
        }
    }

    public enum EAgentRole { Server, Client, Rcmd }
    public enum EChannelState { Ready, Error, Closed }

    /// <summary>
    /// Reports a new EChannelState for the named source, with an extra string in opt.
    /// </summary>
    public delegate void ChannelStateChangedDelegate(string source, EChannelState state,
                                                     string opt);

    public delegate void OnAgentErrorDelegate(object sender, AgentErrorEventArgs arg);

    public delegate void OnAgentClosedDelegate(object sender, EventArgs arg);

    public delegate void ProcessErrorDelegate(string source, string error);
    public delegate void ProcessOutputDelegate(string source, string output);

}
