/*
 * Builds an SSH connection from the host's stored SSH credentials, passing port, user, password,
 * root elevation and auto-sudo settings through. It throws a CommonException when the credentials
 * are disabled or no password was saved.
 */
using DBManager;
using CommonTools;
using CylenoSSH;

namespace SyraVo
{
	public static class SSshConnection
	{
		public static CSshConnection Create(CDBHost host)
		{
			CDBSshCreds sshCreds = host.SshCreds;

			if (!sshCreds.Enabled)
			{
				throw new CommonException("SSH credentials are not enabled for the host \"{0}\"", host.Name);
			}

			// This check comes after Enabled, so disabled credentials are reported first.
			if (!sshCreds.IsPasswordSet())
			{
				throw new CommonException("Host SSH credentials are not available." + 
					" Please open \"{0}\" host properties, enter credentials and make sure that the" + 
					" \"Save password\" checkbox is selected.", host.Name);
			}

			return new CSshConnection(host.Name, sshCreds.Port, sshCreds.User, sshCreds.Password, 
				sshCreds.ElevateRoot, sshCreds.RootPassword, sshCreds.AutoSudo);
		}
	}
}
