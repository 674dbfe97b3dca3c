using System;
using System.IO;
using System.Linq;
using System.Threading;
using System.Windows.Forms;
using Microsoft.Win32;
using Xunit;

namespace AutoLogon.Tests
{
	/// <summary>
	/// The jobs of shared/JOBS.md, through the program's own code, on Mono's registry in a temporary folder and the stand-ins of stubs/bin (on PATH, as the README's test command sets it).
	/// </summary>
	public class JobsTests : IDisposable
	{
		private const string _WINLOGON="SOFTWARE\\Microsoft\\Windows NT\\CurrentVersion\\Winlogon";
		private const string _LOGONUI="SOFTWARE\\Microsoft\\Windows\\CurrentVersion\\Authentication\\LogonUI";
		private const string _WINLOGON_WOW="SOFTWARE\\Wow6432Node\\Microsoft\\Windows NT\\CurrentVersion\\Winlogon";
		private const string _LOGONUI_WOW="SOFTWARE\\Wow6432Node\\Microsoft\\Windows\\CurrentVersion\\Authentication\\LogonUI";
		private static readonly string[] gasWinlogonValues={"DefaultUserName","LastUsedUsername","DefaultPassword","DefaultDomainName","AutoAdminLogon","ForceAutoLogon"};
		private static readonly string[] gasLogonUIValues={"LastLoggedOnSAMUser","LastLoggedOnUser","LastLoggedOnDisplayName","LastLoggedOnProvider","LastLoggedOnUserSID","SelectedUserSID"};
		private static readonly string gsTemp=Path.Combine(Path.GetTempPath(),"autologon-tests-"+Guid.NewGuid().ToString("N"));
		private static readonly string gsTasks=Path.Combine(gsTemp,"tasks");
		private static readonly string gsTask=Path.Combine(gsTasks,"ClearLastLoggedOnUserInfos");
		private static readonly string gsStubsLog=Path.Combine(gsTemp,"stubs.log");
		
		private MainForm form;
		
		/// <summary>
		/// Points the registry, the user's home and the stand-ins' records at the temporary folder, before any registry access.
		/// </summary>
		static JobsTests()
		{
			Environment.SetEnvironmentVariable("MONO_REGISTRY_PATH",Path.Combine(gsTemp,"registry"));
			Environment.SetEnvironmentVariable("HOME",gsTemp);
			Environment.SetEnvironmentVariable("SCHTASKS_DIR",gsTasks);
			Environment.SetEnvironmentVariable("STUBS_LOG",gsStubsLog);
		}
		
		/// <summary>
		/// Empties the registry and the stand-ins' records; Winlogon exists, as on Windows.
		/// </summary>
		public JobsTests()
		{
			Registry.LocalMachine.DeleteSubKeyTree("SOFTWARE",false);
			Registry.LocalMachine.CreateSubKey(_WINLOGON).Close();
			if(Directory.Exists(gsTasks)) Directory.Delete(gsTasks,true);
			Directory.CreateDirectory(gsTasks);
			File.Delete(gsStubsLog);
		}
		
		/// <summary>
		/// Closes the form if a test opened one.
		/// </summary>
		public void Dispose()
		{
			if(form!=null) form.Dispose();
		}
		
		/// <summary>
		/// Opens the main window, as the program's start does.
		/// </summary>
		private void Open()
		{
			form=new MainForm();
			form.Show();
		}
		
		/// <summary>
		/// Finds a control of the main window by its designer name.
		/// </summary>
		private T Find<T>(string sName) where T : Control
		{
			return (T)form.Controls.Find(sName,true).Single();
		}
		
		/// <summary>
		/// Clicks a button and closes the "done" box it shows; fails if none is shown.
		/// </summary>
		private void ClickDone(string sButton)
		{
			bool bClosed=false;
			using(System.Windows.Forms.Timer tmClose=new System.Windows.Forms.Timer())
			{
				tmClose.Interval=100;
				tmClose.Tick+=delegate
				{
					foreach(Form fBox in Application.OpenForms.Cast<Form>().Where(f => f!=form).ToArray())
					{
						fBox.Close();
						bClosed=true;
					}
				};
				tmClose.Start();
				Find<Button>(sButton).PerformClick();
			}
			Assert.True(bClosed,sButton+" showed no message");
		}
		
		/// <summary>
		/// Waits for what a stand-in started by Process.Start does.
		/// </summary>
		private static void WaitFor(Func<bool> fDone)
		{
			for(int i=0;i<100 && !fDone();i++) Thread.Sleep(100);
			Assert.True(fDone());
		}
		
		/// <summary>
		/// Reads a value of HKEY_LOCAL_MACHINE, null if it or its key is absent.
		/// </summary>
		private static object Value(string sSubKey,string sName)
		{
			using(RegistryKey rkKey=Registry.LocalMachine.OpenSubKey(sSubKey))
			{
				return rkKey==null ? null : rkKey.GetValue(sName);
			}
		}
		
		/// <summary>
		/// Job 1: the enabled accounts are listed, Winlogon's default user selected.
		/// </summary>
		[Fact]
		public void OpenListsEnabledAccountsWithDefaultUserSelected()
		{
			Registry.LocalMachine.OpenSubKey(_WINLOGON,true).SetValue("DefaultUserName","root");
			Open();
			ComboBox cbxUser=Find<ComboBox>("cbxUser");
			Assert.Equal("root",cbxUser.SelectedItem);
			Assert.DoesNotContain("daemon",cbxUser.Items.Cast<string>());
		}
		
		/// <summary>
		/// Job 2: activation writes the six Winlogon values and deletes the logon task.
		/// </summary>
		[Fact]
		public void ActivateWritesWinlogonAndDeletesTask()
		{
			File.WriteAllText(gsTask,"");
			Open();
			Find<ComboBox>("cbxUser").SelectedItem="root";
			Find<TextBox>("tbxPassword").Text="secret";
			Find<CheckBox>("cbxForceAutoLogon").Checked=true;
			ClickDone("btnActivate");
			Assert.Equal("root",Value(_WINLOGON,"DefaultUserName"));
			Assert.Equal("root",Value(_WINLOGON,"LastUsedUsername"));
			Assert.Equal("secret",Value(_WINLOGON,"DefaultPassword"));
			Assert.Equal(Environment.MachineName,Value(_WINLOGON,"DefaultDomainName"));
			Assert.Equal("1",Value(_WINLOGON,"AutoAdminLogon"));
			Assert.Equal("1",Value(_WINLOGON,"ForceAutoLogon"));
			WaitFor(() => !File.Exists(gsTask));
		}
		
		/// <summary>
		/// Job 3: disabling deletes the six values in both views, creates the logon task and clears LogonUI now.
		/// </summary>
		[Fact]
		public void DisableCleansBothViewsCreatesTaskAndClearsLogonUI()
		{
			Open();
			ClickDone("btnActivate");
			using(RegistryKey rkWow=Registry.LocalMachine.CreateSubKey(_WINLOGON_WOW))
			{
				foreach(string sName in gasWinlogonValues) rkWow.SetValue(sName,"x");
			}
			Registry.LocalMachine.CreateSubKey(_LOGONUI).SetValue("LastLoggedOnUser","root");
			ClickDone("btnDisable");
			foreach(string sName in gasWinlogonValues)
			{
				Assert.Null(Value(_WINLOGON,sName));
				Assert.Null(Value(_WINLOGON_WOW,sName));
			}
			Assert.Null(Value(_LOGONUI,"LastLoggedOnUser"));
			WaitFor(() => File.Exists(gsTask) && File.ReadAllText(gsTask).Contains("/clearLastLoggedOnUserInfos"));
		}
		
		/// <summary>
		/// Job 4: reset deletes the six values and the logon task.
		/// </summary>
		[Fact]
		public void ResetDeletesWinlogonValuesAndTask()
		{
			Open();
			ClickDone("btnActivate");
			File.WriteAllText(gsTask,"");
			ClickDone("btnDefault");
			foreach(string sName in gasWinlogonValues) Assert.Null(Value(_WINLOGON,sName));
			WaitFor(() => !File.Exists(gsTask));
		}
		
		/// <summary>
		/// Job 5: the logon task's start clears LogonUI in both views, and ends quietly where LogonUI is absent.
		/// </summary>
		[Fact]
		public void ClearLastLoggedOnUserInfosStartClearsLogonUI()
		{
			string[] asArgs={"/clearLastLoggedOnUserInfos"};
			typeof(MainForm).Assembly.EntryPoint.Invoke(null,new object[]{asArgs});
			foreach(string sSubKey in new[]{_LOGONUI,_LOGONUI_WOW})
			{
				using(RegistryKey rkLogonUI=Registry.LocalMachine.CreateSubKey(sSubKey))
				{
					foreach(string sName in gasLogonUIValues) rkLogonUI.SetValue(sName,"x");
					rkLogonUI.CreateSubKey("SessionData\\1").Close();
				}
			}
			typeof(MainForm).Assembly.EntryPoint.Invoke(null,new object[]{asArgs});
			foreach(string sSubKey in new[]{_LOGONUI,_LOGONUI_WOW})
			{
				using(RegistryKey rkLogonUI=Registry.LocalMachine.OpenSubKey(sSubKey))
				{
					Assert.Empty(rkLogonUI.GetValueNames());
					Assert.Empty(rkLogonUI.GetSubKeyNames());
				}
			}
		}
		
		/// <summary>
		/// Job 6: choosing a user clears the typed password.
		/// </summary>
		[Fact]
		public void ChoosingUserClearsPassword()
		{
			Open();
			ComboBox cbxUser=Find<ComboBox>("cbxUser");
			TextBox tbxPassword=Find<TextBox>("tbxPassword");
			tbxPassword.Text="secret";
			cbxUser.Items.Add("other");
			cbxUser.SelectedItem="other";
			Assert.Equal("",tbxPassword.Text);
			Assert.True(tbxPassword.Enabled);
		}
		
		/// <summary>
		/// Job 7: User Accounts starts the control panel's userpasswords2.
		/// </summary>
		[Fact]
		public void UserAccountsStartsControlPanel()
		{
			Open();
			Find<Button>("btnCplUserAccounts").PerformClick();
			WaitFor(() => File.Exists(gsStubsLog) && File.ReadAllText(gsStubsLog).Contains("control userpasswords2"));
		}
		
		/// <summary>
		/// Job 8: RegEdit: LogonUI points the registry editor at LogonUI and starts it.
		/// </summary>
		[Fact]
		public void RegeditLogonUIPointsRegeditAtLogonUIAndStartsIt()
		{
			Open();
			Find<Button>("btnRegeditLogonUI").PerformClick();
			using(RegistryKey rkRegedit=Registry.CurrentUser.OpenSubKey("Software\\Microsoft\\Windows\\CurrentVersion\\Applets\\Regedit"))
			{
				Assert.Equal(".\\HKEY_LOCAL_MACHINE\\"+_LOGONUI,rkRegedit.GetValue("LastKey"));
			}
			WaitFor(() => File.Exists(gsStubsLog) && File.ReadAllText(gsStubsLog).Contains("regedit.exe"));
		}
	}
}
