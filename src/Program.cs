using System;
using System.Security;
using System.Windows.Forms;

namespace AutoLogon
{
	/// <summary>
	/// Class with program entry point.
	/// </summary>
	internal static class Program
	{
		/// <summary>
		/// Delegate that works on a subkey of HKEY_LOCAL_MACHINE.
		/// </summary>
		/// <param name="sSubKey">The subkey, SOFTWARE included.</param>
		/// <param name="oParameters">The caller's parameters.</param>
		public delegate void DelegateUseSoftwareSubKey(string sSubKey,Object oParameters);
		
		/// <summary>
		/// Program entry point.
		/// </summary>
		/// <param name="args">"/clearLastLoggedOnUserInfos" when started by the logon task.</param>
		[STAThread]
		private static void Main(string[] args)
		{
			// logon task: clear last logged on user infos, no window
			if(args.Length>0 && args[0]=="/clearLastLoggedOnUserInfos")
			{
				new ClearLastLoggedOnUserInfos().run();
				return;
			}
			
			Application.EnableVisualStyles();
			Application.SetCompatibleTextRenderingDefault(false);
			Application.Run(new MainForm());
		}
		
		/// <summary>
		/// Calls a delegate on a subkey of SOFTWARE, then on the same subkey of the 32-bit view SOFTWARE\Wow6432Node.
		/// </summary>
		/// <param name="sSubKey">The subkey below SOFTWARE.</param>
		/// <param name="dUseSoftwareSubKey">The delegate.</param>
		/// <param name="oParameters">The delegate's parameters.</param>
		public static void UseSoftwareSubKey(string sSubKey,DelegateUseSoftwareSubKey dUseSoftwareSubKey,Object oParameters)
		{
			dUseSoftwareSubKey("SOFTWARE\\"+sSubKey,oParameters);
			dUseSoftwareSubKey("SOFTWARE\\Wow6432Node\\"+sSubKey,oParameters);
		}
		
		/// <summary>
		/// Tells that the action is done.
		/// </summary>
		public static void MsgDone()
		{
			MessageBox.Show("Done.",Application.ProductName,MessageBoxButtons.OK,MessageBoxIcon.Information);
		}
		
		/// <summary>
		/// Tells that the action is not allowed.
		/// </summary>
		/// <param name="se">The security exception.</param>
		public static void MsgSecurityException(SecurityException se)
		{
			MessageBox.Show(se.Message,Application.ProductName,MessageBoxButtons.OK,MessageBoxIcon.Error);
		}
	}
}
