using System;
using System.Diagnostics;
using System.Windows.Forms;
using Microsoft.Win32;

namespace AutoLogon
{
	/// <summary>
	/// Class to clear last logged on user infos.
	/// </summary>
	public class ClearLastLoggedOnUserInfos
	{
		private const string gsTaskName="ClearLastLoggedOnUserInfos";
		
		/// <summary>
		/// Constructor.
		/// </summary>
		public ClearLastLoggedOnUserInfos()
		{
		}
		
		/// <summary>
		/// Action: clean - clears last logged on user info.
		/// </summary>
		public void run()
		{
			const string _SUBKEY="Microsoft\\Windows\\CurrentVersion\\Authentication\\LogonUI";

			Program.UseSoftwareSubKey(_SUBKEY,new Program.DelegateUseSoftwareSubKey(ClearLastLoggedOnUserInfos_run),null);
		}
		
		/// <summary>
		/// Action: clean - clears last logged on user info.
		/// </summary>
		/// <param name="sSubKey"></param>
		/// <param name="oParameters"></param>
		private void ClearLastLoggedOnUserInfos_run(string sSubKey,Object oParameters)
		{
			// get registry key
			RegistryKey rkLogonUI=Registry.LocalMachine.OpenSubKey(sSubKey,true);
			if(rkLogonUI==null) return;
			
			// change the key
			try
			{
				// the last logged on user
				rkLogonUI.DeleteValue("LastLoggedOnSAMUser",false);
				rkLogonUI.DeleteValue("LastLoggedOnUser",false);
				rkLogonUI.DeleteValue("LastLoggedOnDisplayName",false);
				rkLogonUI.DeleteValue("LastLoggedOnProvider",false);
				rkLogonUI.DeleteValue("LastLoggedOnUserSID",false);
				// the selected user at logon
				rkLogonUI.DeleteValue("SelectedUserSID",false);
				// the user's specific session data
				rkLogonUI.DeleteSubKeyTree("SessionData",false);
			}
			finally
			{
				rkLogonUI.Close();
			}
		}
		
		/// <summary>
		/// Creates the system task that clears last logged on user infos.
		/// </summary>
		public void TaskCreate()
		{
			const string _OPTIONS="/Create /RU system /SC ONLOGON /TN \""+gsTaskName+"\" /F";
			string sArguments=_OPTIONS+" /TR \"\\\""+Application.ExecutablePath+"\\\" /clearLastLoggedOnUserInfos\"";
			sArguments=sArguments+" /RL HIGHEST";
			ProcessStartInfo psiSchtasks=new ProcessStartInfo("schtasks.exe",sArguments);
			psiSchtasks.WindowStyle=ProcessWindowStyle.Minimized;
			Process.Start(psiSchtasks)?.Dispose();
		}
		
		/// <summary>
		/// Deletes the system task that clears last logged on user infos.
		/// </summary>
		public void TaskDelete()
		{
			const string _OPTIONS="/Delete /TN \""+gsTaskName+"\" /F";
			ProcessStartInfo psiSchtasks=new ProcessStartInfo("schtasks.exe",_OPTIONS);
			psiSchtasks.WindowStyle=ProcessWindowStyle.Minimized;
			Process.Start(psiSchtasks)?.Dispose();
		}
	}
}
