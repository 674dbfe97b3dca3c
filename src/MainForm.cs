using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.Drawing;
using System.Management;
using System.Security;
using System.Windows.Forms;
using Microsoft.Win32;

namespace AutoLogon
{
	/// <summary>
	/// Main form.
	/// </summary>
	public class MainForm : Form
	{
		private IContainer components;
		private Button btnCplUserAccounts;
		private Button btnActivate;
		private ComboBox cbxUser;
		private TextBox tbxPassword;
		private Button btnDisable;
		private CheckBox cbxForceAutoLogon;
		private GroupBox groupBox1;
		private Label label2;
		private Label label1;
		private Button btnDefault;
		private Button btnRegeditWinlogon;
		private Button btnRegeditLogonUI;
		private LinkLabel lnkHomepage;
		private LinkLabel lnkHelpForceAutoLogon;
		private LinkLabel lnkDonate;
		
		List<object[]> gloAccounts = new List<object[]>();
		
		/// <summary>
		/// Constructor.
		/// </summary>
		public MainForm()
		{
			//
			// The InitializeComponent() call is required for Windows Forms designer support.
			//
			InitializeComponent();
			
			//
			// Initialization.
			//
			
			// form title
			// remove ending zeros if any
			string sVersion=Application.ProductVersion;
			while(sVersion.EndsWith(".0"))
			{
				sVersion=sVersion.Substring(0,sVersion.Length-2);
			}
			Text=Application.ProductName+" v"+sVersion+" by "+Application.CompanyName;
			
			// link labels
			lnkHomepage.Links.Add(0,lnkHomepage.Text.Length,"http://homepage.example/");
			lnkDonate.Links.Add(0,lnkDonate.Text.Length,"https://homepage.example/donate/");
			lnkHelpForceAutoLogon.Links.Add(0,lnkHelpForceAutoLogon.Text.Length,"https://support.microsoft.com/en-us/kb/315231#bookmark-letmefixitmyselfalways");

			// account list
			getAccountsList();
		}
		
		/// <summary>
		/// Opens user accounts.
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		void BtnCplUserAccountsClick(object sender, EventArgs e)
		{
			try
			{
				Process.Start("control","userpasswords2");
			}
			catch(Win32Exception)
			{
			}
		}

		/// <summary>
		/// Link clicked.
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		void LnkLinkClicked(object sender,LinkLabelLinkClickedEventArgs e)
		{
			string sUrl=(string)e.Link.LinkData;
			Process.Start(sUrl);
		}
		
		/// <summary>
		/// Registry editor button handler (does nothing).
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		void BtnRegeditClickx(object sender,EventArgs e)
		{
		}
		
		/// <summary>
		/// Opens the registry editor.
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		void BtnRegeditWinlogonClick(object sender,EventArgs e)
		{
			// const
			const string _SUBKEY="SOFTWARE\\Microsoft\\Windows NT\\CurrentVersion\\Winlogon";
			
			OpenRegedit(Registry.LocalMachine,_SUBKEY);
		}
		
		/// <summary>
		/// Opens the registry editor.
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		void BtnRegeditLogonUIClick(object sender,EventArgs e)
		{
			// const
			const string _SUBKEY="SOFTWARE\\Microsoft\\Windows\\CurrentVersion\\Authentication\\LogonUI";
			
			OpenRegedit(Registry.LocalMachine,_SUBKEY);
		}
		
		/// <summary>
		/// Activate.
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		void BtnActivateClick(object sender, EventArgs e)
		{
			// get data
			string sUser=(string)cbxUser.Items[cbxUser.SelectedIndex];
			string sPassword=tbxPassword.Text;
			string sForceAutoLogon;
			if(cbxForceAutoLogon.Checked)
			{
				sForceAutoLogon="1";
			}
			else
			{
				sForceAutoLogon="0";
			}
			
			try
			{
				// get registry key
				const string _SUBKEY="SOFTWARE\\Microsoft\\Windows NT\\CurrentVersion\\Winlogon";
				RegistryKey rkWinlogon=Registry.LocalMachine.OpenSubKey(_SUBKEY,true);
				
				// change the key
				try
				{
					rkWinlogon.SetValue("DefaultUserName",sUser,RegistryValueKind.String);
					rkWinlogon.SetValue("LastUsedUsername",sUser,RegistryValueKind.String);
					rkWinlogon.SetValue("DefaultPassword",sPassword,RegistryValueKind.String);
					rkWinlogon.SetValue("DefaultDomainName",getSelectedAccount_domain(),RegistryValueKind.String);
					rkWinlogon.SetValue("AutoAdminLogon","1",RegistryValueKind.String);
					rkWinlogon.SetValue("ForceAutoLogon",sForceAutoLogon,RegistryValueKind.String);
				}
				finally
				{
					rkWinlogon.Close();
				}
				
				// destroy system task as it is created when disabling auto logon.
				ClearLastLoggedOnUserInfos clearLastLoggedOnUserInfos=new ClearLastLoggedOnUserInfos();
				clearLastLoggedOnUserInfos.TaskDelete();

				// done!
				Program.MsgDone();
			}
			catch(SecurityException se)
			{
				Program.MsgSecurityException(se);
			}
		}
		
		/// <summary>
		/// Disable auto logon.
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		void BtnDisableClick(object sender, EventArgs e)
		{
			try
			{
				// disable auto logon
				const string _SUBKEY="Microsoft\\Windows NT\\CurrentVersion\\Winlogon";
				Program.UseSoftwareSubKey(_SUBKEY,new Program.DelegateUseSoftwareSubKey(disableAutoLogon_clean),false);
				
				// create system task that clears last logged on user infos.
				// if it does not already exists...
				// ...if we are at next logon, this will clear last logged on user infos (if any, ex. the registrk key "LastLoggedOnDisplayName").
				ClearLastLoggedOnUserInfos clearLastLoggedOnUserInfos=new ClearLastLoggedOnUserInfos();
				clearLastLoggedOnUserInfos.TaskCreate();
				// ; clear last logged on user infos right now
				clearLastLoggedOnUserInfos.run();

				// done!
				Program.MsgDone();
			}
			catch(SecurityException se)
			{
				Program.MsgSecurityException(se);
			}
		}
		
		/// <summary>
		/// Restore default values.
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		void BtnDefaultClick(object sender,EventArgs e)
		{
			try
			{
				// disable auto logon
				const string _SUBKEY="Microsoft\\Windows NT\\CurrentVersion\\Winlogon";
				Program.UseSoftwareSubKey(_SUBKEY,new Program.DelegateUseSoftwareSubKey(disableAutoLogon_clean),true);
				
				// destroy system task created if disabling auto logon
				ClearLastLoggedOnUserInfos clearLastLoggedOnUserInfos=new ClearLastLoggedOnUserInfos();
				clearLastLoggedOnUserInfos.TaskDelete();
				
				// done!
				Program.MsgDone();
			}
			catch(SecurityException se)
			{
				Program.MsgSecurityException(se);
			}
		}
		
		/// <summary>
		/// User selection.
		/// </summary>
		/// <remarks>
		/// Clears any previous password.
		/// </remarks>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		void CbxUserSelectedIndexChanged(object sender,EventArgs e)
		{
			tbxPassword.Clear();
			tbxPassword.Enabled=true;
			tbxPassword.Focus();
		}
		
		/// <summary>
		/// Gets the list of user accounts.
		/// </summary>
		void getAccountsList()
		{
			// list
			gloAccounts=new List<object[]>();
			cbxUser.Items.Clear();
			
			// current default user
			string sCurrent=null;
			// get registry key
			const string _SUBKEY="SOFTWARE\\Microsoft\\Windows NT\\CurrentVersion\\Winlogon";
			RegistryKey rkWinlogon=Registry.LocalMachine.OpenSubKey(_SUBKEY);
			try
			{
				object oDefaultUserName=rkWinlogon.GetValue("DefaultUserName");
				if(oDefaultUserName!=null)
				{
					if(oDefaultUserName is string)
					{
						sCurrent=(string)oDefaultUserName;
					}
					else
					{
						sCurrent=oDefaultUserName.ToString();
					}
				}
			}
			finally
			{
				rkWinlogon.Close();
			}
			
			int iCurrent=0;
			
			// query
			SelectQuery query=new SelectQuery("SELECT Domain, Name FROM Win32_UserAccount WHERE Disabled=FALSE");
			using(ManagementObjectSearcher searcher=new ManagementObjectSearcher(query))
			using(ManagementObjectCollection mocAccounts=searcher.Get())
			{
				// enumerate
				foreach(ManagementObject oAccount in mocAccounts)
				{
					using(oAccount)
					{
						string sName=(string)oAccount.Properties["Name"].Value;
						string sDomain=(string)oAccount.Properties["Domain"].Value;
						gloAccounts.Add(new Object[]{sName,sDomain});
						cbxUser.Items.Add(sName);
						if(sName==sCurrent)
						{
							iCurrent=cbxUser.Items.Count-1;
						}
					}
				}
			}
			
			// select current user
			cbxUser.SelectedIndex=iCurrent;
		}
		
		/// <summary>
		/// Gets the selected account name.
		/// </summary>
		/// <returns>The account name.</returns>
		string getSelectedAccount_name()
		{
			return (string)getSelectedAccountProperty(0);
		}
		
		/// <summary>
		/// Gets the selected account domain.
		/// </summary>
		/// <returns>The account domain.</returns>
		string getSelectedAccount_domain()
		{
			return (string)getSelectedAccountProperty(1);
		}

		/// <summary>
		/// Gets a property of the selected account.
		/// </summary>
		/// <param name="iRow">0=name, 1=domain</param>
		/// <returns></returns>
		object getSelectedAccountProperty(int iRow)
		{
			// get account
			int iAccount=cbxUser.SelectedIndex;
			if(iAccount<0) throw new Exception("cbxUser.SelectedIndex<0");
			object[] asAccount=gloAccounts[iAccount];
			
			// return 
			return asAccount[iRow];
		}
		
		/// <summary>
		/// Opens RegEdit
		/// </summary>
		/// <param name="rkRoot"></param>
		/// <param name="sSubKey"></param>
		void OpenRegedit(RegistryKey rkRoot,string sSubKey)
		{
			// compute path to last visited key
			// see http://support.microsoft.com/kb/310516/fr
			string sRegeditLastKeyPath=".\\"+rkRoot.Name+"\\"+sSubKey;
			
			// kill regedit if any in same session (regedit is single instance)
			Process psCurrent=Process.GetCurrentProcess();
			foreach(Process psRegedit in Process.GetProcessesByName("regedit"))
			{
				if(psRegedit.SessionId==psCurrent.SessionId)
				{
					psRegedit.Kill();
				}
			}
			
			// set regedit last key value
			RegistryKey rkRegedit=Registry.CurrentUser.CreateSubKey("Software\\Microsoft\\Windows\\CurrentVersion\\Applets\\Regedit");
			try
			{
				rkRegedit.SetValue("LastKey",sRegeditLastKeyPath,RegistryValueKind.String);
			}
			finally
			{
				rkRegedit.Close();
			}
			
			// start regedit
			try
			{
				Process.Start("regedit.exe");
			}
			catch(Win32Exception)
			{
			}
		}
		
		/// <summary>
		/// Clean auto-logon.
		/// </summary>
		/// <param name="sSubKey"></param>
		/// <param name="oParameters">A boolean.</param>
		void disableAutoLogon_clean(String sSubKey,Object oParameters)
		{
			bool bValueChecked=(bool)oParameters;
			
			// get registry key
			RegistryKey rkWinlogon=Registry.LocalMachine.OpenSubKey(sSubKey,true);
			if(rkWinlogon==null) return;
			
			// change the key
			try
			{
				// default user name
				rkWinlogon.DeleteValue("DefaultUserName",false);
				rkWinlogon.DeleteValue("LastUsedUsername",false);
				// default password
				rkWinlogon.DeleteValue("DefaultPassword",false);
				// default domain name
				rkWinlogon.DeleteValue("DefaultDomainName",false);
				// auto logon
				rkWinlogon.DeleteValue("AutoAdminLogon",false);
				// force auto logon
				rkWinlogon.DeleteValue("ForceAutoLogon",false);
			}
			finally
			{
				rkWinlogon.Close();
			}
		}
		
		/// <summary>
		/// Disposes resources used by the form.
		/// </summary>
		/// <param name="disposing">true if managed resources should be disposed; otherwise, false.</param>
		protected override void Dispose(bool disposing)
		{
			if(disposing)
			{
				if(components!=null)
				{
					components.Dispose();
				}
			}
			base.Dispose(disposing);
		}
		
		/// <summary>
		/// This method is required for Windows Forms designer support.
		/// </summary>
		private void InitializeComponent()
		{
			ComponentResourceManager resources=new ComponentResourceManager(typeof(MainForm));
			btnCplUserAccounts=new Button();
			groupBox1=new GroupBox();
			lnkHelpForceAutoLogon=new LinkLabel();
			btnDefault=new Button();
			label2=new Label();
			label1=new Label();
			cbxForceAutoLogon=new CheckBox();
			tbxPassword=new TextBox();
			cbxUser=new ComboBox();
			btnDisable=new Button();
			btnActivate=new Button();
			btnRegeditWinlogon=new Button();
			btnRegeditLogonUI=new Button();
			lnkHomepage=new LinkLabel();
			lnkDonate=new LinkLabel();
			groupBox1.SuspendLayout();
			SuspendLayout();
			// 
			// btnCplUserAccounts
			// 
			btnCplUserAccounts.Anchor=((AnchorStyles)((AnchorStyles.Bottom|AnchorStyles.Left)));
			btnCplUserAccounts.Location=new Point(12,10);
			btnCplUserAccounts.Name="btnCplUserAccounts";
			btnCplUserAccounts.Size=new Size(115,23);
			btnCplUserAccounts.TabIndex=0;
			btnCplUserAccounts.TabStop=false;
			btnCplUserAccounts.Text="User Accounts";
			btnCplUserAccounts.UseVisualStyleBackColor=true;
			btnCplUserAccounts.Click+=new EventHandler(BtnCplUserAccountsClick);
			// 
			// groupBox1
			// 
			groupBox1.Anchor=((AnchorStyles)(((AnchorStyles.Bottom|AnchorStyles.Left)|AnchorStyles.Right)));
			groupBox1.Controls.Add(lnkHelpForceAutoLogon);
			groupBox1.Controls.Add(btnDefault);
			groupBox1.Controls.Add(label2);
			groupBox1.Controls.Add(label1);
			groupBox1.Controls.Add(cbxForceAutoLogon);
			groupBox1.Controls.Add(tbxPassword);
			groupBox1.Controls.Add(cbxUser);
			groupBox1.Controls.Add(btnDisable);
			groupBox1.Controls.Add(btnActivate);
			groupBox1.Location=new Point(12,50);
			groupBox1.Name="groupBox1";
			groupBox1.Size=new Size(445,113);
			groupBox1.TabIndex=6;
			groupBox1.TabStop=false;
			groupBox1.Text="Auto logon";
			// 
			// lnkHelpForceAutoLogon
			// 
			lnkHelpForceAutoLogon.AutoSize=true;
			lnkHelpForceAutoLogon.Location=new Point(118,84);
			lnkHelpForceAutoLogon.Name="lnkHelpForceAutoLogon";
			lnkHelpForceAutoLogon.Size=new Size(35,13);
			lnkHelpForceAutoLogon.TabIndex=12;
			lnkHelpForceAutoLogon.Text="Help?";
			lnkHelpForceAutoLogon.LinkClicked+=new LinkLabelLinkClickedEventHandler(LnkLinkClicked);
			// 
			// btnDefault
			// 
			btnDefault.Location=new Point(285,77);
			btnDefault.Name="btnDefault";
			btnDefault.Size=new Size(146,23);
			btnDefault.TabIndex=11;
			btnDefault.TabStop=false;
			btnDefault.Text="Reset to default";
			btnDefault.UseVisualStyleBackColor=true;
			btnDefault.Click+=new EventHandler(BtnDefaultClick);
			// 
			// label2
			// 
			label2.AutoSize=true;
			label2.Location=new Point(6,54);
			label2.Name="label2";
			label2.Size=new Size(56,13);
			label2.TabIndex=10;
			label2.Text="Password:";
			// 
			// label1
			// 
			label1.AutoSize=true;
			label1.Location=new Point(6,24);
			label1.Name="label1";
			label1.Size=new Size(61,13);
			label1.TabIndex=9;
			label1.Text="User name:";
			// 
			// cbxForceAutoLogon
			// 
			cbxForceAutoLogon.AutoSize=true;
			cbxForceAutoLogon.Location=new Point(6,83);
			cbxForceAutoLogon.Name="cbxForceAutoLogon";
			cbxForceAutoLogon.Size=new Size(106,17);
			cbxForceAutoLogon.TabIndex=8;
			cbxForceAutoLogon.TabStop=false;
			cbxForceAutoLogon.Text="Force auto logon";
			cbxForceAutoLogon.UseVisualStyleBackColor=true;
			// 
			// tbxPassword
			// 
			tbxPassword.Location=new Point(73,50);
			tbxPassword.Name="tbxPassword";
			tbxPassword.PasswordChar='*';
			tbxPassword.Size=new Size(206,20);
			tbxPassword.TabIndex=0;
			// 
			// cbxUser
			// 
			cbxUser.DropDownStyle=ComboBoxStyle.DropDownList;
			cbxUser.FormattingEnabled=true;
			cbxUser.Items.AddRange(new object[] {
									"Jordan",
									"user"});
			cbxUser.Location=new Point(73,21);
			cbxUser.Name="cbxUser";
			cbxUser.Size=new Size(206,21);
			cbxUser.TabIndex=6;
			cbxUser.TabStop=false;
			cbxUser.SelectedIndexChanged+=new EventHandler(CbxUserSelectedIndexChanged);
			// 
			// btnDisable
			// 
			btnDisable.Location=new Point(285,48);
			btnDisable.Name="btnDisable";
			btnDisable.Size=new Size(146,23);
			btnDisable.TabIndex=5;
			btnDisable.TabStop=false;
			btnDisable.Text="Disable auto logon";
			btnDisable.UseVisualStyleBackColor=true;
			btnDisable.Click+=new EventHandler(BtnDisableClick);
			// 
			// btnActivate
			// 
			btnActivate.Location=new Point(285,19);
			btnActivate.Name="btnActivate";
			btnActivate.Size=new Size(146,23);
			btnActivate.TabIndex=2;
			btnActivate.TabStop=false;
			btnActivate.Text="Activate auto logon";
			btnActivate.UseVisualStyleBackColor=true;
			btnActivate.Click+=new EventHandler(BtnActivateClick);
			// 
			// btnRegeditWinlogon
			// 
			btnRegeditWinlogon.Anchor=((AnchorStyles)((AnchorStyles.Bottom|AnchorStyles.Left)));
			btnRegeditWinlogon.Location=new Point(133,10);
			btnRegeditWinlogon.Name="btnRegeditWinlogon";
			btnRegeditWinlogon.Size=new Size(115,23);
			btnRegeditWinlogon.TabIndex=7;
			btnRegeditWinlogon.TabStop=false;
			btnRegeditWinlogon.Text="RegEdit: Winlogon";
			btnRegeditWinlogon.UseVisualStyleBackColor=true;
			btnRegeditWinlogon.Click+=new EventHandler(BtnRegeditWinlogonClick);
			// 
			// btnRegeditLogonUI
			// 
			btnRegeditLogonUI.Anchor=((AnchorStyles)((AnchorStyles.Bottom|AnchorStyles.Left)));
			btnRegeditLogonUI.Location=new Point(254,10);
			btnRegeditLogonUI.Name="btnRegeditLogonUI";
			btnRegeditLogonUI.Size=new Size(115,23);
			btnRegeditLogonUI.TabIndex=8;
			btnRegeditLogonUI.TabStop=false;
			btnRegeditLogonUI.Text="RegEdit: LogonUI";
			btnRegeditLogonUI.UseVisualStyleBackColor=true;
			btnRegeditLogonUI.Click+=new EventHandler(BtnRegeditLogonUIClick);
			// 
			// lnkHomepage
			// 
			lnkHomepage.Anchor=((AnchorStyles)((AnchorStyles.Top|AnchorStyles.Right)));
			lnkHomepage.AutoSize=true;
			lnkHomepage.Location=new Point(402,9);
			lnkHomepage.Name="lnkHomepage";
			lnkHomepage.Size=new Size(59,13);
			lnkHomepage.TabIndex=9;
			lnkHomepage.Tag="";
			lnkHomepage.Text="Homepage";
			lnkHomepage.TextAlign=ContentAlignment.TopRight;
			lnkHomepage.LinkClicked+=new LinkLabelLinkClickedEventHandler(LnkLinkClicked);
			// 
			// lnkDonate
			// 
			lnkDonate.Anchor=((AnchorStyles)((AnchorStyles.Top|AnchorStyles.Right)));
			lnkDonate.AutoSize=true;
			lnkDonate.Location=new Point(419,31);
			lnkDonate.Name="lnkDonate";
			lnkDonate.Size=new Size(42,13);
			lnkDonate.TabIndex=10;
			lnkDonate.Tag="";
			lnkDonate.Text="Donate";
			lnkDonate.TextAlign=ContentAlignment.TopRight;
			lnkDonate.LinkClicked+=new LinkLabelLinkClickedEventHandler(LnkLinkClicked);
			// 
			// MainForm
			// 
			AutoScaleDimensions=new SizeF(6F,13F);
			AutoScaleMode=AutoScaleMode.Font;
			ClientSize=new Size(469,175);
			Controls.Add(lnkDonate);
			Controls.Add(lnkHomepage);
			Controls.Add(btnRegeditLogonUI);
			Controls.Add(btnRegeditWinlogon);
			Controls.Add(groupBox1);
			Controls.Add(btnCplUserAccounts);
			Icon=((Icon)(resources.GetObject("$this.Icon")));
			MaximizeBox=false;
			MinimumSize=new Size(485,214);
			Name="MainForm";
			Text="AutoLogon";
			groupBox1.ResumeLayout(false);
			groupBox1.PerformLayout();
			ResumeLayout(false);
			PerformLayout();
		}
	}
}
