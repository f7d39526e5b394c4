/*
 * Stand-in support: where the stand-in hosts keep their files. Each host name has one folder under
 * the folder that the setting STUB_HOSTS_DIR (an environment variable) names, by default "hosts"
 * under the temporary folder. The SSH, SOAP and agent stand-ins all serve a host from that folder,
 * so /vmfs/volumes/ds1/vm/a.vmx on host esx1 is <root>/esx1/vmfs/volumes/ds1/vm/a.vmx.
 */
using System;
using System.IO;

namespace Stubs
{
    public static class StubHosts
    {
        public static string Root
        {
            get
            {
                string root = Environment.GetEnvironmentVariable("STUB_HOSTS_DIR");
                return string.IsNullOrEmpty(root) ? Path.Combine(Path.GetTempPath(), "hosts") : root;
            }
        }

        /// <summary>
        /// The local path of a host's path: hostPath is taken from the host's root ("/" or "\").
        /// </summary>
        public static string LocalPath(string hostName, string hostPath)
        {
            string rel = (hostPath ?? "").Replace('\\', '/').TrimStart('/');
            return Path.Combine(Path.Combine(Root, hostName), rel.Replace('/', Path.DirectorySeparatorChar));
        }

        /// <summary>
        /// The host's path of a local path under the host's folder, with "/" separators.
        /// </summary>
        public static string HostPath(string hostName, string localPath)
        {
            string hostRoot = Path.GetFullPath(Path.Combine(Root, hostName)).TrimEnd(Path.DirectorySeparatorChar);
            string full = Path.GetFullPath(localPath).TrimEnd(Path.DirectorySeparatorChar);
            if (!full.StartsWith(hostRoot, StringComparison.Ordinal))
            {
                throw new ArgumentException("Not a path of host " + hostName + ": " + localPath);
            }
            return "/" + full.Substring(hostRoot.Length).Replace(Path.DirectorySeparatorChar, '/').TrimStart('/');
        }
    }
}
