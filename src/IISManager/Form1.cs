/*
 * Provides a Windows Forms window for creating, updating, listing, exporting and deleting IIS web
 * sites in bulk. Lines typed or imported into the first tab are parsed as pipe-separated site
 * descriptions on a thread-pool thread. They are applied through Microsoft.Web.Administration when
 * the detected IIS version is above 6, and through SiteProvisioner otherwise. The second tab's
 * grid mirrors the current IIS sites and writes edits back. Worker threads touch controls only
 * through SafeInvoke and share the stopCreating, createdCount and preference fields with the UI
 * thread, while a background thread polls a licence server's Date header.
 */
using Microsoft.VisualBasic;
using Microsoft.VisualBasic.CompilerServices;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.DirectoryServices;
using System.IO;
using System.Reflection;
using System.Linq;
using System.Net;
using System.Net.Configuration;
using System.Runtime.CompilerServices;
using System.ServiceProcess;
using System.Text;
using System.Threading;
using System.Windows.Forms;
using Microsoft.Win32;
using IISManager.SiteProvisioning;
namespace IISManager
{
	/// <summary>
	/// Holds both the designer layout and all behaviour; each control field is reached through a
	/// same-named property whose setter moves the event handlers when the control is replaced.
	/// </summary>
	[DesignerGenerated()]
	public class Form1 : System.Windows.Forms.Form
	{

		//Form 重写 Dispose，以清理组件列表。
		[System.Diagnostics.DebuggerNonUserCode()]
		protected override void Dispose(bool disposing)
		{
			// The finally makes the base form release its resources even if disposing the
			// component container throws.
			try
			{
				if (disposing && components != null)
				{
					components.Dispose();
				}
			}
			finally
			{
				base.Dispose(disposing);
			}
		}
		//Form1 的必需的组件
		private System.ComponentModel.IContainer components;

		/// <summary>
		/// Restores the saved preferences before the window is built, and starts the licence check
		/// on a background thread.
		/// </summary>
		public Form1()
		{
			// Load is wired here rather than in InitializeComponent, so Form1_Load runs before the
			// window is first displayed, after every control exists.
			base.Load += new EventHandler(this.Form1_Load);
			// A missing or unreadable value reads as false.
			bool.TryParse(IniFile.ReadValue("SET", "EXEMODEL"), out exeMode);
			bool.TryParse(IniFile.ReadValue("SET", "APPPOOL32BIT"), out appPool32Bit);
			bool.TryParse(IniFile.ReadValue("SET", "NEEDADDWWW"), out SiteProvisioner.VerboseLogging);
			// The preference fields are copied into the checkboxes only later, in ShowInstructions
			// and Form1_Load, so reading them before the controls exist is enough here.
			this.InitializeComponent();
			// IsBackground lets the process end while the licence thread is still sleeping.
			new Thread(new ThreadStart(this.CheckRegist)) { IsBackground = true }.Start();
		}

        /// <summary>
        /// Backing fields for the designer controls; code reaches them through the same-named
        /// properties, whose setters attach and detach the event handlers.
        /// </summary>
        private Button withEventsField_BT_register;
        private TextBox withEventsField_tbInfo;
        private LinkLabel withEventsField_LinkLabel1;
        private WebBrowser withEventsField_WebBrowser1;
        private Button withEventsField_Button1;
        private Button withEventsField_Button2;
        private CheckBox withEventsField_CheckBox1;
        private CheckBox withEventsField_CheckBox2;
        private CheckBox withEventsField_CheckBox4;
        private DataGridView withEventsField_DataGridView1;
        private DataGridViewComboBoxColumn withEventsField_DataGridViewComboBoxColumn1;
        private ContextMenuStrip withEventsField_ContextMenuStrip1;
        private ToolStripMenuItem withEventsField_刷新ToolStripMenuItem;
        private ToolStripMenuItem withEventsField_保存修改ToolStripMenuItem;
        private ToolStripMenuItem withEventsField_删除ToolStripMenuItem;
        private DataGridViewTextBoxColumn withEventsField_siteName;
        private DataGridViewTextBoxColumn withEventsField_sitePath;
        private DataGridViewTextBoxColumn withEventsField_siteDomains;
        private DataGridViewTextBoxColumn withEventsField_sitePort;
        private DataGridViewCheckBoxColumn withEventsField_ppath;
        private DataGridViewCheckBoxColumn withEventsField_p32;
        private DataGridViewTextBoxColumn withEventsField_keyName;
        private ToolStripMenuItem withEventsField_全部删除ToolStripMenuItem;
        private ToolStripMenuItem withEventsField_删除选中的ToolStripMenuItem;
        private ToolStripMenuItem withEventsField_导出ToolStripMenuItem;
        private Button withEventsField_Button3;
        private Button withEventsField_Button4;
        private TabControl withEventsField_TabControl1;
        private TabPage withEventsField_TabPage1;
        private TabPage withEventsField_TabPage2;
        private Label withEventsField_Label1;
        private ProgressBar withEventsField_pbinfo;

        /// <summary>
        /// Compared with serverTime in CheckRegist; an expiry earlier than the server's time counts
        /// as an invalid licence.
        /// </summary>
        private DateTime licenseExpiry;
        /// <summary>
        /// Latest Date header seen from the licence server; getdata only replaces it with a later
        /// value, so it only moves forward.
        /// </summary>
        private DateTime serverTime;
        /// <summary>
        /// Makes ShowLicenseInvalid run at most once per process, although CheckRegist keeps
        /// polling.
        /// </summary>
        private bool licenseWarningShown;
        /// <summary>
        /// True when ShowInstructions finds the InetStp key under the Wow6432Node registry view; in
        /// the short line format the fourth field can switch on the 32-bit pool only when this is
        /// set.
        /// </summary>
        private bool exeModeAvailable;
        /// <summary>
        /// Default EXE flag, written to serverAutoStart for IIS above 6, used when a line does not
        /// turn it on; mirrored by CheckBox1 and the EXEMODEL INI key.
        /// </summary>
        private bool exeMode;
        /// <summary>
        /// Default for Enable32BitAppOnWin64 when a line does not turn it on; mirrored by CheckBox2
        /// and the APPPOOL32BIT INI key.
        /// </summary>
        private bool appPool32Bit;
        /// <summary>
        /// Major IIS version from SiteProvisioner.GetInstalledIisVersion; the create, save, list
        /// and delete paths use Microsoft.Web.Administration when this is above 6 and
        /// SiteProvisioner or DirectoryEntry otherwise.
        /// </summary>
        private int iisVersion;
        /// <summary>
        /// Lines consumed by create runs; it is not reset between runs, so the limit from
        /// ApplicationController.GetSiteLimit applies to the total over the window's lifetime.
        /// </summary>
        private int createdCount;
        /// <summary>
        /// Set by 停止创建; a create run stops before its next line.
        /// </summary>
        private volatile bool stopCreating;

		//注意:  以下过程是 Windows 窗体设计器所必需的
		//可以使用 Windows 窗体设计器修改它。
		//不要使用代码编辑器修改它。
		[System.Diagnostics.DebuggerStepThrough()]
		private void InitializeComponent()
		{
            this.components = new System.ComponentModel.Container();
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(Form1));
            this.BT_register = new System.Windows.Forms.Button();
            this.tbInfo = new System.Windows.Forms.TextBox();
            this.LinkLabel1 = new System.Windows.Forms.LinkLabel();
            this.WebBrowser1 = new System.Windows.Forms.WebBrowser();
            this.Button1 = new System.Windows.Forms.Button();
            this.Button2 = new System.Windows.Forms.Button();
            this.CheckBox1 = new System.Windows.Forms.CheckBox();
            this.CheckBox2 = new System.Windows.Forms.CheckBox();
            this.CheckBox4 = new System.Windows.Forms.CheckBox();
            this.DataGridView1 = new System.Windows.Forms.DataGridView();
            this.DataGridViewComboBoxColumn1 = new System.Windows.Forms.DataGridViewComboBoxColumn();
            this.siteName = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.sitePath = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.siteDomains = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.sitePort = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.ppath = new System.Windows.Forms.DataGridViewCheckBoxColumn();
            this.p32 = new System.Windows.Forms.DataGridViewCheckBoxColumn();
            this.keyName = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.ContextMenuStrip1 = new System.Windows.Forms.ContextMenuStrip(this.components);
            this.刷新ToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.保存修改ToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.删除ToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.全部删除ToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.删除选中的ToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.导出ToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.Button3 = new System.Windows.Forms.Button();
            this.Button4 = new System.Windows.Forms.Button();
            this.TabControl1 = new System.Windows.Forms.TabControl();
            this.TabPage1 = new System.Windows.Forms.TabPage();
            this.TabPage2 = new System.Windows.Forms.TabPage();
            this.Label1 = new System.Windows.Forms.Label();
            this.pbinfo = new System.Windows.Forms.ProgressBar();
            ((System.ComponentModel.ISupportInitialize)(this.DataGridView1)).BeginInit();
            this.ContextMenuStrip1.SuspendLayout();
            this.TabControl1.SuspendLayout();
            this.TabPage1.SuspendLayout();
            this.TabPage2.SuspendLayout();
            this.SuspendLayout();
            //
            //BT_register
            //
            this.BT_register.Location = new System.Drawing.Point(691, 1);
            this.BT_register.Name = "BT_register";
            this.BT_register.Size = new System.Drawing.Size(46, 23);
            this.BT_register.TabIndex = 15;
            this.BT_register.Text = "New...";
            this.BT_register.UseVisualStyleBackColor = true;
            this.BT_register.Visible = false;
            //
            //tbInfo
            //
            this.tbInfo.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
            | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right));
            this.tbInfo.Location = new System.Drawing.Point(3, 3);
            this.tbInfo.Multiline = true;
            this.tbInfo.Name = "tbInfo";
            this.tbInfo.ScrollBars = System.Windows.Forms.ScrollBars.Both;
            this.tbInfo.Size = new System.Drawing.Size(728, 370);
            this.tbInfo.TabIndex = 16;
            //
            //LinkLabel1
            //
            this.LinkLabel1.AutoSize = true;
            this.LinkLabel1.Location = new System.Drawing.Point(623, 4);
            this.LinkLabel1.Name = "LinkLabel1";
            this.LinkLabel1.Size = new System.Drawing.Size(53, 12);
            this.LinkLabel1.TabIndex = 22;
            this.LinkLabel1.TabStop = true;
            this.LinkLabel1.Text = "按Q操作";
            //
            //WebBrowser1
            //
            this.WebBrowser1.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.WebBrowser1.Location = new System.Drawing.Point(750, 3);
            this.WebBrowser1.MinimumSize = new System.Drawing.Size(20, 20);
            this.WebBrowser1.Name = "WebBrowser1";
            this.WebBrowser1.Size = new System.Drawing.Size(369, 449);
            this.WebBrowser1.TabIndex = 23;
            //
            //Button1
            //
            this.Button1.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)));
            this.Button1.Location = new System.Drawing.Point(333, 382);
            this.Button1.Name = "Button1";
            this.Button1.Size = new System.Drawing.Size(46, 23);
            this.Button1.TabIndex = 24;
            this.Button1.Text = "导入";
            this.Button1.UseVisualStyleBackColor = true;
            //
            //Button2
            //
            this.Button2.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)));
            this.Button2.Location = new System.Drawing.Point(384, 382);
            this.Button2.Name = "Button2";
            this.Button2.Size = new System.Drawing.Size(65, 23);
            this.Button2.TabIndex = 25;
            this.Button2.Text = "创建站点";
            this.Button2.UseVisualStyleBackColor = true;
            //
            //CheckBox1
            //
            this.CheckBox1.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)));
            this.CheckBox1.AutoSize = true;
            this.CheckBox1.Location = new System.Drawing.Point(22, 383);
            this.CheckBox1.Name = "CheckBox1";
            this.CheckBox1.Size = new System.Drawing.Size(84, 16);
            this.CheckBox1.TabIndex = 26;
            this.CheckBox1.Text = "EXE模式(&A)";
            this.CheckBox1.UseVisualStyleBackColor = true;
            //
            //CheckBox2
            //
            this.CheckBox2.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)));
            this.CheckBox2.AutoSize = true;
            this.CheckBox2.Location = new System.Drawing.Point(113, 384);
            this.CheckBox2.Name = "CheckBox2";
            this.CheckBox2.Size = new System.Drawing.Size(120, 16);
            this.CheckBox2.TabIndex = 27;
            this.CheckBox2.Text = "32位应用程序池(&B)";
            this.CheckBox2.UseVisualStyleBackColor = true;
            //
            //CheckBox4
            //
            this.CheckBox4.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)));
            this.CheckBox4.AutoSize = true;
            this.CheckBox4.Location = new System.Drawing.Point(240, 386);
            this.CheckBox4.Name = "CheckBox4";
            this.CheckBox4.Size = new System.Drawing.Size(90, 16);
            this.CheckBox4.TabIndex = 29;
            this.CheckBox4.Text = "绑定域名(&E)";
            this.CheckBox4.UseVisualStyleBackColor = true;
            //
            //DataGridView1
            //
            this.DataGridView1.AllowUserToAddRows = false;
            this.DataGridView1.BackgroundColor = System.Drawing.SystemColors.Control;
            this.DataGridView1.Columns.AddRange(new System.Windows.Forms.DataGridViewColumn[] {
			this.siteName,
			this.sitePath,
			this.siteDomains,
			this.sitePort,
			this.ppath,
			this.p32,
			this.keyName});
            this.DataGridView1.ContextMenuStrip = this.ContextMenuStrip1;
            this.DataGridView1.Dock = System.Windows.Forms.DockStyle.Fill;
            this.DataGridView1.Location = new System.Drawing.Point(3, 3);
            this.DataGridView1.Name = "DataGridView1";
            this.DataGridView1.RowHeadersWidth = 25;
            this.DataGridView1.RowTemplate.Height = 23;
            this.DataGridView1.Size = new System.Drawing.Size(728, 406);
            this.DataGridView1.TabIndex = 0;
            //
            //DataGridViewComboBoxColumn1
            //
            this.DataGridViewComboBoxColumn1.HeaderText = "程序池版本";
            this.DataGridViewComboBoxColumn1.Name = "DataGridViewComboBoxColumn1";
            this.DataGridViewComboBoxColumn1.Resizable = System.Windows.Forms.DataGridViewTriState.True;
            this.DataGridViewComboBoxColumn1.SortMode = System.Windows.Forms.DataGridViewColumnSortMode.Automatic;
            this.DataGridViewComboBoxColumn1.Width = 200;
            //
            //siteName
            //
            this.siteName.HeaderText = "站点名称";
            this.siteName.Name = "siteName";
            this.siteName.Width = 120;
            //
            //sitePath
            //
            this.sitePath.HeaderText = "站点目录";
            this.sitePath.Name = "sitePath";
            this.sitePath.Width = 180;
            //
            //siteDomains
            //
            this.siteDomains.HeaderText = "域名";
            this.siteDomains.Name = "siteDomains";
            this.siteDomains.Resizable = System.Windows.Forms.DataGridViewTriState.True;
            this.siteDomains.Width = 160;
            //
            //sitePort
            //
            this.sitePort.HeaderText = "端口";
            this.sitePort.Name = "sitePort";
            this.sitePort.Width = 40;
            //
            //ppath
            //
            this.ppath.HeaderText = "EXE模式";
            this.ppath.Name = "ppath";
            this.ppath.Resizable = System.Windows.Forms.DataGridViewTriState.True;
            this.ppath.SortMode = System.Windows.Forms.DataGridViewColumnSortMode.Automatic;
            this.ppath.Width = 72;
            //
            //p32
            //
            this.p32.HeaderText = "32位应用程序池";
            this.p32.Name = "p32";
            this.p32.Resizable = System.Windows.Forms.DataGridViewTriState.True;
            this.p32.SortMode = System.Windows.Forms.DataGridViewColumnSortMode.Automatic;
            this.p32.Width = 108;
            //
            //keyName
            //
            this.keyName.HeaderText = "keyname";
            this.keyName.Name = "keyName";
            this.keyName.ReadOnly = true;
            this.keyName.Visible = false;
            //
            //ContextMenuStrip1
            //
            this.ContextMenuStrip1.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
			this.刷新ToolStripMenuItem,
			this.保存修改ToolStripMenuItem,
			this.删除ToolStripMenuItem,
			this.全部删除ToolStripMenuItem,
			this.删除选中的ToolStripMenuItem,
			this.导出ToolStripMenuItem});
            this.ContextMenuStrip1.Name = "ContextMenuStrip1";
            this.ContextMenuStrip1.Size = new System.Drawing.Size(172, 136);
            //
            //刷新ToolStripMenuItem
            //
            this.刷新ToolStripMenuItem.Name = "刷新ToolStripMenuItem";
            this.刷新ToolStripMenuItem.ShortcutKeys = System.Windows.Forms.Keys.F5;
            this.刷新ToolStripMenuItem.Size = new System.Drawing.Size(171, 22);
            this.刷新ToolStripMenuItem.Text = "刷新(&F5)";
            //
            //保存修改ToolStripMenuItem
            //
            this.保存修改ToolStripMenuItem.Name = "保存修改ToolStripMenuItem";
            this.保存修改ToolStripMenuItem.ShortcutKeys = System.Windows.Forms.Keys.S | System.Windows.Forms.Keys.Control;
            this.保存修改ToolStripMenuItem.Size = new System.Drawing.Size(171, 22);
            this.保存修改ToolStripMenuItem.Text = "保存修改(&S)";
            //
            //删除ToolStripMenuItem
            //
            this.删除ToolStripMenuItem.Name = "删除ToolStripMenuItem";
            this.删除ToolStripMenuItem.ShortcutKeys = System.Windows.Forms.Keys.D | System.Windows.Forms.Keys.Control;
            this.删除ToolStripMenuItem.Size = new System.Drawing.Size(171, 22);
            this.删除ToolStripMenuItem.Text = "删除此站点(&D)";
            //
            //全部删除ToolStripMenuItem
            //
            this.全部删除ToolStripMenuItem.Name = "全部删除ToolStripMenuItem";
            this.全部删除ToolStripMenuItem.ShortcutKeys = System.Windows.Forms.Keys.Q | System.Windows.Forms.Keys.Control;
            this.全部删除ToolStripMenuItem.Size = new System.Drawing.Size(171, 22);
            this.全部删除ToolStripMenuItem.Text = "删除全部站点(&Q)";
            //
            //删除选中的ToolStripMenuItem
            //
            this.删除选中的ToolStripMenuItem.Name = "删除选中的ToolStripMenuItem";
            this.删除选中的ToolStripMenuItem.ShortcutKeys = System.Windows.Forms.Keys.F | System.Windows.Forms.Keys.Control;
            this.删除选中的ToolStripMenuItem.Size = new System.Drawing.Size(171, 22);
            this.删除选中的ToolStripMenuItem.Text = "删除选中的(&F)";
            //
            //导出ToolStripMenuItem
            //
            this.导出ToolStripMenuItem.Name = "导出ToolStripMenuItem";
            this.导出ToolStripMenuItem.ShortcutKeys = System.Windows.Forms.Keys.E | System.Windows.Forms.Keys.Control;
            this.导出ToolStripMenuItem.Size = new System.Drawing.Size(171, 22);
            this.导出ToolStripMenuItem.Text = "导出IIS站点(&E)";
            //
            //Button3
            //
            this.Button3.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)));
            this.Button3.Location = new System.Drawing.Point(527, 382);
            this.Button3.Name = "Button3";
            this.Button3.Size = new System.Drawing.Size(63, 23);
            this.Button3.TabIndex = 31;
            this.Button3.Text = "批量删除";
            this.Button3.UseVisualStyleBackColor = true;
            //
            //Button4
            //
            this.Button4.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)));
            this.Button4.Location = new System.Drawing.Point(458, 382);
            this.Button4.Name = "Button4";
            this.Button4.Size = new System.Drawing.Size(63, 23);
            this.Button4.TabIndex = 32;
            this.Button4.Text = "停止创建";
            this.Button4.UseVisualStyleBackColor = true;
            //
            //TabControl1
            //
            this.TabControl1.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
            | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.TabControl1.Controls.Add(this.TabPage1);
            this.TabControl1.Controls.Add(this.TabPage2);
            this.TabControl1.Location = new System.Drawing.Point(2, 19);
            this.TabControl1.Name = "TabControl1";
            this.TabControl1.SelectedIndex = 0;
            this.TabControl1.Size = new System.Drawing.Size(742, 438);
            this.TabControl1.TabIndex = 33;
            //
            //TabPage1
            //
            this.TabPage1.Controls.Add(this.tbInfo);
            this.TabPage1.Controls.Add(this.CheckBox1);
            this.TabPage1.Controls.Add(this.Button4);
            this.TabPage1.Controls.Add(this.Button1);
            this.TabPage1.Controls.Add(this.Button3);
            this.TabPage1.Controls.Add(this.Button2);
            this.TabPage1.Controls.Add(this.CheckBox4);
            this.TabPage1.Controls.Add(this.CheckBox2);
            this.TabPage1.Location = new System.Drawing.Point(4, 22);
            this.TabPage1.Name = "TabPage1";
            this.TabPage1.Padding = new System.Windows.Forms.Padding(3);
            this.TabPage1.Size = new System.Drawing.Size(734, 412);
            this.TabPage1.TabIndex = 0;
            this.TabPage1.Text = "批量创建";
            this.TabPage1.UseVisualStyleBackColor = true;
            //
            //TabPage2
            //
            this.TabPage2.Controls.Add(this.DataGridView1);
            this.TabPage2.Location = new System.Drawing.Point(4, 22);
            this.TabPage2.Name = "TabPage2";
            this.TabPage2.Padding = new System.Windows.Forms.Padding(3);
            this.TabPage2.Size = new System.Drawing.Size(734, 412);
            this.TabPage2.TabIndex = 1;
            this.TabPage2.Text = "站长列表";
            this.TabPage2.UseVisualStyleBackColor = true;
            //
            //Label1
            //
            this.Label1.AutoSize = true;
            this.Label1.Location = new System.Drawing.Point(4, 3);
            this.Label1.Name = "Label1";
            this.Label1.Size = new System.Drawing.Size(41, 12);
            this.Label1.TabIndex = 34;
            this.Label1.Text = "Label1";
            //
            //pbinfo
            //
            this.pbinfo.Location = new System.Drawing.Point(109, 2);
            this.pbinfo.Name = "pbinfo";
            this.pbinfo.Size = new System.Drawing.Size(346, 15);
            this.pbinfo.TabIndex = 35;
            //
            //Form1
            //
            this.AllowDrop = true;
            this.AutoScaleDimensions = new System.Drawing.SizeF(6f, 12f);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(1122, 461);
            this.Controls.Add(this.pbinfo);
            this.Controls.Add(this.Label1);
            this.Controls.Add(this.TabControl1);
            this.Controls.Add(this.WebBrowser1);
            this.Controls.Add(this.LinkLabel1);
            this.Controls.Add(this.BT_register);
            this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
            this.Name = "Form1";
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
            this.Text = "IIS站点批量处理工具";
            ((System.ComponentModel.ISupportInitialize)(this.DataGridView1)).EndInit();
            this.ContextMenuStrip1.ResumeLayout(false);
            this.TabControl1.ResumeLayout(false);
            this.TabPage1.ResumeLayout(false);
            this.TabPage1.PerformLayout();
            this.TabPage2.ResumeLayout(false);
            this.ResumeLayout(false);
            this.PerformLayout();
        }
        /// <summary>
        /// Signature for UI-thread callbacks; the lambdas passed to SafeInvoke convert to it.
        /// </summary>
        public delegate void InvokeHandler();
        /// <summary>
        /// Invoke is synchronous, so a worker waits until handler has finished, and values it
        /// assigns (such as items in CreateOrupdateThread) are visible on the caller's next line.
        /// Any exception, including one thrown by the handler itself, is swallowed, so a failed UI
        /// update never ends the worker.
        /// </summary>
        public void SafeInvoke(InvokeHandler handler)
        {
            try
            {
                if (handler != null)
                {
                    if (this.InvokeRequired)
                        Invoke(handler);
                    else
                        handler();
                }
            }
            catch (Exception)
            {
            }
        }
        /// <summary>
        /// Each control property follows this pattern: the setter detaches the handler from the old
        /// control and attaches it to the new one, which works because delegates for the same
        /// target and method compare equal. Synchronized locks the form instance during the swap.
        /// </summary>
        internal virtual Button BT_register
        {
            get
            {
                return withEventsField_BT_register;
            }
            [MethodImpl(MethodImplOptions.Synchronized)]
            set
            {
                EventHandler handler = new EventHandler(this.BT_register_Click);
                if (withEventsField_BT_register != null)
                {
                    withEventsField_BT_register.Click -= handler;
                }

                withEventsField_BT_register = value;
                if (withEventsField_BT_register != null)
                {
                    withEventsField_BT_register.Click += handler;
                }

            }
        }

        /// <summary>
        /// KeyDown is the handler that clears the usage text on the first key press.
        /// </summary>
        internal virtual TextBox tbInfo
        {
            get
            {
                return withEventsField_tbInfo;
            }
            [MethodImpl(MethodImplOptions.Synchronized)]
            set
            {
                KeyEventHandler handler = new KeyEventHandler(this.tbInfo_KeyDown);
                MouseEventHandler handler1 = new MouseEventHandler(this.tbInfo_MouseClick);
                if (withEventsField_tbInfo != null)
                {
                    withEventsField_tbInfo.KeyDown -= handler;
                    withEventsField_tbInfo.MouseClick -= handler1;
                }

                withEventsField_tbInfo = value;
                if (withEventsField_tbInfo != null)
                {
                    withEventsField_tbInfo.KeyDown += handler;
                    withEventsField_tbInfo.MouseClick += handler1;
                }

            }
        }

        internal virtual LinkLabel LinkLabel1
        {
            get
            {
                return withEventsField_LinkLabel1;
            }
            [MethodImpl(MethodImplOptions.Synchronized)]
            set
            {
                LinkLabelLinkClickedEventHandler handler = new LinkLabelLinkClickedEventHandler(this.LinkLabel1_LinkClicked);
                if (withEventsField_LinkLabel1 != null)
                {
                    withEventsField_LinkLabel1.LinkClicked -= handler;
                }

                withEventsField_LinkLabel1 = value;
                if (withEventsField_LinkLabel1 != null)
                {
                    withEventsField_LinkLabel1.LinkClicked += handler;
                }

            }
        }

        internal virtual WebBrowser WebBrowser1
        {
            get
            {
                return withEventsField_WebBrowser1;
            }
            [MethodImpl(MethodImplOptions.Synchronized)]
            set
            {
                withEventsField_WebBrowser1 = value;
            }
        }

        internal virtual Button Button1
        {
            get
            {
                return withEventsField_Button1;
            }
            [MethodImpl(MethodImplOptions.Synchronized)]
            set
            {
                EventHandler handler = new EventHandler(this.Button1_Click);
                if (withEventsField_Button1 != null)
                {
                    withEventsField_Button1.Click -= handler;
                }

                withEventsField_Button1 = value;
                if (withEventsField_Button1 != null)
                {
                    withEventsField_Button1.Click += handler;
                }

            }
        }

        internal virtual Button Button2
        {
            get
            {
                return withEventsField_Button2;
            }
            [MethodImpl(MethodImplOptions.Synchronized)]
            set
            {
                EventHandler handler = new EventHandler(this.Button2_Click);
                if (withEventsField_Button2 != null)
                {
                    withEventsField_Button2.Click -= handler;
                }

                withEventsField_Button2 = value;
                if (withEventsField_Button2 != null)
                {
                    withEventsField_Button2.Click += handler;
                }

            }
        }

        internal virtual CheckBox CheckBox1
        {
            get
            {
                return withEventsField_CheckBox1;
            }
            [MethodImpl(MethodImplOptions.Synchronized)]
            set
            {
                EventHandler handler = new EventHandler(this.CheckBox1_CheckedChanged);
                if (withEventsField_CheckBox1 != null)
                {
                    withEventsField_CheckBox1.CheckedChanged -= handler;
                }

                withEventsField_CheckBox1 = value;
                if (withEventsField_CheckBox1 != null)
                {
                    withEventsField_CheckBox1.CheckedChanged += handler;
                }

            }
        }

        internal virtual CheckBox CheckBox2
        {
            get
            {
                return withEventsField_CheckBox2;
            }
            [MethodImpl(MethodImplOptions.Synchronized)]
            set
            {
                EventHandler handler = new EventHandler(this.CheckBox2_CheckedChanged);
                if (withEventsField_CheckBox2 != null)
                {
                    withEventsField_CheckBox2.CheckedChanged -= handler;
                }

                withEventsField_CheckBox2 = value;
                if (withEventsField_CheckBox2 != null)
                {
                    withEventsField_CheckBox2.CheckedChanged += handler;
                }

            }
        }

        internal virtual CheckBox CheckBox4
        {
            get
            {
                return withEventsField_CheckBox4;
            }
            [MethodImpl(MethodImplOptions.Synchronized)]
            set
            {
                EventHandler handler = new EventHandler(this.CheckBox4_CheckedChanged);
                if (withEventsField_CheckBox4 != null)
                {
                    withEventsField_CheckBox4.CheckedChanged -= handler;
                }

                withEventsField_CheckBox4 = value;
                if (withEventsField_CheckBox4 != null)
                {
                    withEventsField_CheckBox4.CheckedChanged += handler;
                }

            }
        }

        /// <summary>
        /// CellContentClick is the handler that commits checkbox clicks straight into the cell
        /// values.
        /// </summary>
        internal virtual DataGridView DataGridView1
        {
            get
            {
                return withEventsField_DataGridView1;
            }
            [MethodImpl(MethodImplOptions.Synchronized)]
            set
            {
                DataGridViewCellEventHandler handler = new DataGridViewCellEventHandler(this.DataGridView1_CellLeave);
                DataGridViewCellEventHandler handler1 = new DataGridViewCellEventHandler(this.DataGridView1_CellEnter);
                DataGridViewCellEventHandler handler2 = new DataGridViewCellEventHandler(this.DataGridView1_CellContentClick);
                if (withEventsField_DataGridView1 != null)
                {
                    withEventsField_DataGridView1.CellLeave -= handler;
                    withEventsField_DataGridView1.CellEnter -= handler1;
                    withEventsField_DataGridView1.CellContentClick -= handler2;
                }

                withEventsField_DataGridView1 = value;
                if (withEventsField_DataGridView1 != null)
                {
                    withEventsField_DataGridView1.CellLeave += handler;
                    withEventsField_DataGridView1.CellEnter += handler1;
                    withEventsField_DataGridView1.CellContentClick += handler2;
                }

            }
        }

        internal virtual DataGridViewComboBoxColumn DataGridViewComboBoxColumn1
        {
            get
            {
                return withEventsField_DataGridViewComboBoxColumn1;
            }
            [MethodImpl(MethodImplOptions.Synchronized)]
            set
            {
                withEventsField_DataGridViewComboBoxColumn1 = value;
            }
        }

        internal virtual ContextMenuStrip ContextMenuStrip1
        {
            get
            {
                return withEventsField_ContextMenuStrip1;
            }
            [MethodImpl(MethodImplOptions.Synchronized)]
            set
            {
                withEventsField_ContextMenuStrip1 = value;
            }
        }

        internal virtual ToolStripMenuItem 刷新ToolStripMenuItem
        {
            get
            {
                return withEventsField_刷新ToolStripMenuItem;
            }
            [MethodImpl(MethodImplOptions.Synchronized)]
            set
            {
                EventHandler handler = new EventHandler(this.刷新ToolStripMenuItem_Click);
                if (withEventsField_刷新ToolStripMenuItem != null)
                {
                    withEventsField_刷新ToolStripMenuItem.Click -= handler;
                }

                withEventsField_刷新ToolStripMenuItem = value;
                if (withEventsField_刷新ToolStripMenuItem != null)
                {
                    withEventsField_刷新ToolStripMenuItem.Click += handler;
                }

            }
        }

        internal virtual ToolStripMenuItem 保存修改ToolStripMenuItem
        {
            get
            {
                return withEventsField_保存修改ToolStripMenuItem;
            }
            [MethodImpl(MethodImplOptions.Synchronized)]
            set
            {
                EventHandler handler = new EventHandler(this.保存修改ToolStripMenuItem_Click);
                if (withEventsField_保存修改ToolStripMenuItem != null)
                {
                    withEventsField_保存修改ToolStripMenuItem.Click -= handler;
                }

                withEventsField_保存修改ToolStripMenuItem = value;
                if (withEventsField_保存修改ToolStripMenuItem != null)
                {
                    withEventsField_保存修改ToolStripMenuItem.Click += handler;
                }

            }
        }

        internal virtual ToolStripMenuItem 删除ToolStripMenuItem
        {
            get
            {
                return withEventsField_删除ToolStripMenuItem;
            }
            [MethodImpl(MethodImplOptions.Synchronized)]
            set
            {
                EventHandler handler = new EventHandler(this.删除ToolStripMenuItem_Click);
                if (withEventsField_删除ToolStripMenuItem != null)
                {
                    withEventsField_删除ToolStripMenuItem.Click -= handler;
                }

                withEventsField_删除ToolStripMenuItem = value;
                if (withEventsField_删除ToolStripMenuItem != null)
                {
                    withEventsField_删除ToolStripMenuItem.Click += handler;
                }

            }
        }

        internal virtual DataGridViewTextBoxColumn siteName
        {
            get
            {
                return withEventsField_siteName;
            }
            [MethodImpl(MethodImplOptions.Synchronized)]
            set
            {
                withEventsField_siteName = value;
            }
        }

        internal virtual DataGridViewTextBoxColumn sitePath
        {
            get
            {
                return withEventsField_sitePath;
            }
            [MethodImpl(MethodImplOptions.Synchronized)]
            set
            {
                withEventsField_sitePath = value;
            }
        }

        internal virtual DataGridViewTextBoxColumn siteDomains
        {
            get
            {
                return withEventsField_siteDomains;
            }
            [MethodImpl(MethodImplOptions.Synchronized)]
            set
            {
                withEventsField_siteDomains = value;
            }
        }

        internal virtual DataGridViewTextBoxColumn sitePort
        {
            get
            {
                return withEventsField_sitePort;
            }
            [MethodImpl(MethodImplOptions.Synchronized)]
            set
            {
                withEventsField_sitePort = value;
            }
        }

        internal virtual DataGridViewCheckBoxColumn ppath
        {
            get
            {
                return withEventsField_ppath;
            }
            [MethodImpl(MethodImplOptions.Synchronized)]
            set
            {
                withEventsField_ppath = value;
            }
        }

        internal virtual DataGridViewCheckBoxColumn p32
        {
            get
            {
                return withEventsField_p32;
            }
            [MethodImpl(MethodImplOptions.Synchronized)]
            set
            {
                withEventsField_p32 = value;
            }
        }

        internal virtual DataGridViewTextBoxColumn keyName
        {
            get
            {
                return withEventsField_keyName;
            }
            [MethodImpl(MethodImplOptions.Synchronized)]
            set
            {
                withEventsField_keyName = value;
            }
        }

        internal virtual ToolStripMenuItem 全部删除ToolStripMenuItem
        {
            get
            {
                return withEventsField_全部删除ToolStripMenuItem;
            }
            [MethodImpl(MethodImplOptions.Synchronized)]
            set
            {
                EventHandler handler = new EventHandler(this.全部删除ToolStripMenuItem_Click);
                if (withEventsField_全部删除ToolStripMenuItem != null)
                {
                    withEventsField_全部删除ToolStripMenuItem.Click -= handler;
                }

                withEventsField_全部删除ToolStripMenuItem = value;
                if (withEventsField_全部删除ToolStripMenuItem != null)
                {
                    withEventsField_全部删除ToolStripMenuItem.Click += handler;
                }

            }
        }

        internal virtual ToolStripMenuItem 删除选中的ToolStripMenuItem
        {
            get
            {
                return withEventsField_删除选中的ToolStripMenuItem;
            }
            [MethodImpl(MethodImplOptions.Synchronized)]
            set
            {
                EventHandler handler = new EventHandler(this.删除选中的ToolStripMenuItem_Click);
                if (withEventsField_删除选中的ToolStripMenuItem != null)
                {
                    withEventsField_删除选中的ToolStripMenuItem.Click -= handler;
                }

                withEventsField_删除选中的ToolStripMenuItem = value;
                if (withEventsField_删除选中的ToolStripMenuItem != null)
                {
                    withEventsField_删除选中的ToolStripMenuItem.Click += handler;
                }

            }
        }

        internal virtual ToolStripMenuItem 导出ToolStripMenuItem
        {
            get
            {
                return withEventsField_导出ToolStripMenuItem;
            }
            [MethodImpl(MethodImplOptions.Synchronized)]
            set
            {
                EventHandler handler = new EventHandler(this.导出ToolStripMenuItem_Click);
                if (withEventsField_导出ToolStripMenuItem != null)
                {
                    withEventsField_导出ToolStripMenuItem.Click -= handler;
                }

                withEventsField_导出ToolStripMenuItem = value;
                if (withEventsField_导出ToolStripMenuItem != null)
                {
                    withEventsField_导出ToolStripMenuItem.Click += handler;
                }

            }
        }

        internal virtual Button Button3
        {
            get
            {
                return withEventsField_Button3;
            }
            [MethodImpl(MethodImplOptions.Synchronized)]
            set
            {
                EventHandler handler = new EventHandler(this.Button3_Click);
                if (withEventsField_Button3 != null)
                {
                    withEventsField_Button3.Click -= handler;
                }

                withEventsField_Button3 = value;
                if (withEventsField_Button3 != null)
                {
                    withEventsField_Button3.Click += handler;
                }

            }
        }

        internal virtual Button Button4
        {
            get
            {
                return withEventsField_Button4;
            }
            [MethodImpl(MethodImplOptions.Synchronized)]
            set
            {
                EventHandler handler = new EventHandler(this.Button4_Click);
                if (withEventsField_Button4 != null)
                {
                    withEventsField_Button4.Click -= handler;
                }

                withEventsField_Button4 = value;
                if (withEventsField_Button4 != null)
                {
                    withEventsField_Button4.Click += handler;
                }

            }
        }

        internal virtual TabControl TabControl1
        {
            get
            {
                return withEventsField_TabControl1;
            }
            [MethodImpl(MethodImplOptions.Synchronized)]
            set
            {
                withEventsField_TabControl1 = value;
            }
        }

        internal virtual TabPage TabPage1
        {
            get
            {
                return withEventsField_TabPage1;
            }
            [MethodImpl(MethodImplOptions.Synchronized)]
            set
            {
                withEventsField_TabPage1 = value;
            }
        }

        internal virtual TabPage TabPage2
        {
            get
            {
                return withEventsField_TabPage2;
            }
            [MethodImpl(MethodImplOptions.Synchronized)]
            set
            {
                withEventsField_TabPage2 = value;
            }
        }

        internal virtual Label Label1
        {
            get
            {
                return withEventsField_Label1;
            }
            [MethodImpl(MethodImplOptions.Synchronized)]
            set
            {
                withEventsField_Label1 = value;
            }
        }

        internal virtual ProgressBar pbinfo
        {
            get
            {
                return withEventsField_pbinfo;
            }
            [MethodImpl(MethodImplOptions.Synchronized)]
            set
            {
                withEventsField_pbinfo = value;
            }
        }

        /// <summary>
        /// Sends a GET request and treats any non-empty body as a refused licence: the window title
        /// changes, a browser is launched, a message box is shown and the application exits. An
        /// empty body, or an error response that still carries a Date header, only advances
        /// serverTime. A failure with no response leaves serverTime as it was.
        /// </summary>
        public void getdata(string url)
        {
            string content = string.Empty;
            HttpWebRequest request = null;
            HttpWebResponse response = null;
            System.IO.Stream myResponseStream = null;
            try
            {
                request = (HttpWebRequest)WebRequest.Create(url);
                request.Accept = "*/*";
                request.ServicePoint.ConnectionLimit = 16777214;
                request.ServicePoint.Expect100Continue = false;
                request.UserAgent = "Mozilla/4.0 (compatible; MSIE 8.0; Windows NT 5.1; SV1; .NET CLR 1.1.4322; .NET CLR 2.0.50727; .NET CLR 3.0.04506.30)";
                request.KeepAlive = true;

                response = (HttpWebResponse)request.GetResponse();
                myResponseStream = response.GetResponseStream();
                // Encoding.Default is the system ANSI code page, so the body is decoded with the
                // local machine's encoding.
                System.IO.StreamReader sr = new System.IO.StreamReader(myResponseStream, System.Text.Encoding.Default);
                content = sr.ReadToEnd();
                myResponseStream.Close();
                if (myResponseStream != null) { myResponseStream.Close(); }
                if (response != null) { response.Close(); }
                if (request != null) { request.Abort(); }
                if (!string.IsNullOrEmpty(content))
                {
                    SafeInvoke(new InvokeHandler(this.ShowAuthorizationFailed));
                    try
                    {
                        System.Diagnostics.Process.Start("http://www.vendor.example/");
                    }
                    catch (Exception)
                    {
                    }
                    Interaction.MsgBox("授权不成功，不能使用此软件", MsgBoxStyle.OkOnly);
                    // The licence thread is a background thread, so it does not keep the process
                    // alive once the forms close.
                    Application.Exit();
                    return;
                }
                else
                {
                    DateTime tdt = DateAndTime.Now;
                    // A header that fails to parse, or that is not later than the stored value,
                    // leaves serverTime unchanged.
                    if (DateTime.TryParse(response.Headers["Date"], out tdt) && (DateTime.Compare(tdt, serverTime) > 0))
                    {
                        serverTime = tdt;
                    }
                }

            }
            catch (WebException WebExcp)
            {
                // Error statuses such as 404 arrive as a WebException with a Response, whose Date
                // header still counts as the server's time.
                response = (HttpWebResponse)WebExcp.Response;
                if (response != null)
                {
                    DateTime tdt = DateAndTime.Now;
                    if (DateTime.TryParse(response.Headers["Date"], out tdt) && (DateTime.Compare(tdt, serverTime) > 0))
                    {
                        serverTime = tdt;
                    }
                }
                else
                {
                    content = "授权出错;" + WebExcp.Message;
                }
            }
            catch (Exception ex)
            {
                content = "授权连接出错;" + ex.Message;
                if (response != null)
                {
                    response.Close();
                }
                if (request != null)
                {
                    request.Abort();
                }

            }
            finally
            {
                if (response != null)
                {
                    response.Close();
                }
                if (request != null)
                {
                    request.Abort();
                }
            }
        }

		/// <summary>
		/// Uses reflection on System.dll internals: it fetches the static Section of the internal
		/// SettingsSectionInternal type and sets its private useUnsafeHeaderParsing field. That
		/// makes HttpWebRequest accept responses whose headers break the HTTP grammar instead of
		/// failing with a protocol violation. Returns true only when every lookup succeeds; a
		/// missing piece leaves the setting alone and returns false.
		/// </summary>
		public static bool SetAllowUnsafeHeaderParsing(bool useUnsafe)
		{
			Assembly assem = Assembly.GetAssembly(typeof(SettingsSection));
				if (assem != null) {
						Type settingsSectionType = assem.GetType("System.Net.Configuration.SettingsSectionInternal");
						if (settingsSectionType != null) {
								object anInstance = settingsSectionType.InvokeMember("Section", BindingFlags.Static | BindingFlags.NonPublic | BindingFlags.GetProperty, null, null, new object[0]);
								if (anInstance != null) {
										FieldInfo aUseUnsafeHeaderParsing = settingsSectionType.GetField("useUnsafeHeaderParsing", BindingFlags.NonPublic | BindingFlags.Instance);
										if (aUseUnsafeHeaderParsing != null) {
												aUseUnsafeHeaderParsing.SetValue(anInstance, useUnsafe);
												return true;
										}
								}
						}
				}
				return false;
		}
        private void Form1_Load(System.Object sender, System.EventArgs e)
        {
            // A failure in any step skips the rest and leaves the exception text in tbInfo in
            // place of the usage text.
            try
            {
                // Lifts the default 32767-character limit so that large imported lists fit.
                tbInfo.MaxLength = int.MaxValue;
                System.Net.ServicePointManager.DefaultConnectionLimit = 16777214;
                System.Net.ServicePointManager.Expect100Continue = false;
                // Applies to every HttpWebRequest in the process, including the licence request in
                // getdata.
                System.Net.ServicePointManager.SecurityProtocol = System.Net.SecurityProtocolType.Tls12 | System.Net.SecurityProtocolType.Tls11 | System.Net.SecurityProtocolType.Tls;
                SetAllowUnsafeHeaderParsing(true);
                WebBrowser1.ScriptErrorsSuppressed = false;
                iisVersion = SiteProvisioner.GetInstalledIisVersion();
                Label1.Text = string.Format("IIS版本：{0}", iisVersion);
                // ShowInstructions sets exeModeAvailable and CheckBox1, which the create path
                // reads later.
                ShowInstructions();
                // Setting Checked raises CheckedChanged when the value changes, which writes the
                // same value back to the INI file.
                CheckBox2.Checked = appPool32Bit;
                CheckBox4.Checked = SiteProvisioner.VerboseLogging;
                getWebSiteS();
            }
            catch (Exception exx)
            {
                tbInfo.Text = exx.ToString();
            }
        }

		/// <summary>
		/// Writes the item index to the console and shows it in a message box.
		/// </summary>
		private void ListItem_DrawItem(System.Object sender, System.Windows.Forms.DrawItemEventArgs e)
		{
            Console.WriteLine(e.Index);
            Interaction.MsgBox(e.Index, MsgBoxStyle.OkOnly);
		}
		/// <summary>
		/// The first line, IIS版本:, doubles as a marker: tbInfo_KeyDown and Button1_Click look for
		/// it to tell that the usage text is still displayed and can be cleared without asking.
		/// </summary>
		public void ShowInstructions()
		{
            tbInfo.Text = "IIS版本:";
            tbInfo.AppendText("使用方法:[站点名]|[站点目录]|[端口(默认配置)]|[域名多个以逗号空格隔开(默认配置)]|[EXE模式(默认配置)]|[32位应用程序池(默认配置)]" + "\r\n");
            tbInfo.AppendText("" + "\r\n");
            tbInfo.AppendText("例子1:" + "\r\n");
            tbInfo.AppendText("站点名（系统环境变量）" + "\r\n");
            tbInfo.AppendText("站点名匹配IIS工具判断站或域名" + "\r\n");
            tbInfo.AppendText("" + "\r\n");
            tbInfo.AppendText("例子2:" + "\r\n");
            tbInfo.AppendText("abc.com|站点路径(不能重复)|端口|www.abc.com,abc.com|true|true" + "\r\n");
            tbInfo.AppendText("abc.com   Server2008可以添加多个域名以空格隔开" + "\r\n");
            tbInfo.AppendText("例子3:" + "\r\n");
            tbInfo.AppendText("abc.com  192.168.0.100 80" + "\r\n");
            tbInfo.AppendText("IP和端口可省略" + "\r\n");
            tbInfo.AppendText("" + "\r\n");
            tbInfo.AppendText("如果选择导入文本文件请不要在单元格样式模式进行编辑。输入单元格状态模式，输入后按ENTER或单击空白处，相当于输入完成了。" + "\r\n");
            tbInfo.AppendText("建议" + "\r\n");
            tbInfo.AppendText("站点名|站点路径（多个纯ip可以、多个域名会 共用一个进程池）" + "\r\n");
            tbInfo.AppendText("站点名|站点路径|端口|绑定域名" + "\r\n");
            tbInfo.AppendText("站点名" + "\r\n");
            tbInfo.AppendText("站点名|站点路径" + "\r\n");

            Microsoft.Win32.RegistryKey Key;
            Key = Registry.LocalMachine;
            // EXE mode is offered only when the InetStp key exists under the 32-bit registry view
            // of this machine.
            Key = Key.OpenSubKey("SOFTWARE\\Wow6432Node\\Microsoft\\InetStp");
            if (Key != null)
            {

                exeModeAvailable = true;
                CheckBox1.Visible = true;
                CheckBox1.Checked = exeMode;
            }
            else
            {
                exeModeAvailable = false;
                // Clearing the box raises CheckBox1_CheckedChanged if it was ticked, which sets
                // exeMode to false and saves that to the INI file.
                CheckBox1.Checked = false;
                CheckBox1.Visible = false;
                tbInfo.AppendText("windows环境变量检测不到IIS配置" + "\r\n");
                tbInfo.AppendText("EXE模式不可用" + "\r\n");
            }
		}
		/// <summary>
		/// Runs forever on the thread started by the constructor. After an initial 50-second wait
		/// it calls getdata and compares licenseExpiry with serverTime, repeating every ten
		/// minutes. An expiry earlier than the server time shows the licence warning once;
		/// otherwise ApplicationController.SetLicenseState(0) is called on that pass.
		/// </summary>
		public void CheckRegist()
		{
            Thread.Sleep(50000);
            while (true)
            {

                try
                {
                    getdata("");
                    if ((DateTime.Compare(licenseExpiry, serverTime) < 0))
                    {
                        if (!licenseWarningShown)
                        {
                            licenseWarningShown = true;
                            SafeInvoke(new InvokeHandler(this.ShowLicenseInvalid));
                        }
                    }
                    else
                    {
                        ApplicationController.SetLicenseState(0);
                    }

                    // 600000 ms is ten minutes between checks.
                    Thread.Sleep(600000);
                }
                catch (ThreadAbortException)
                {
                }
                catch (ThreadInterruptedException)
                {
                }
                catch (Exception)
                {
                    // After any other failure the loop still waits the same ten minutes before the
                    // next attempt.
                    Thread.Sleep(600000);
                }
            }
		}

		private void BT_register_Click(System.Object sender, System.EventArgs e)
		{
			// The register button starts hidden and is handed to ApplicationController by
			// ShowLicenseInvalid.
			ApplicationController.ShowRegisterForm(this);
		}

		/// <summary>
		/// F1 opens the About dialog, modal over the main window, whichever control has the focus.
		/// </summary>
		protected override bool ProcessCmdKey(ref Message msg, Keys keyData)
		{
			if (keyData == Keys.F1)
			{
				MyServices.MyHost.Forms.GetDialog().ShowDialog(this);
				return true;
			}
			return base.ProcessCmdKey(ref msg, keyData);
		}
        /// <summary>
        /// Feeds cmd and then Exit to a hidden powershell.exe through standard input and returns
        /// what it wrote to standard output; only standard output ends up in the result.
        /// </summary>
        public string RunCmd(string cmd)
        {
            string output;
            using (var ps = new Process()
            {
                StartInfo = new ProcessStartInfo()
                {
                    CreateNoWindow = true,
                    FileName = "powershell.exe",
                    UseShellExecute = false,
                    RedirectStandardError = true,
                    RedirectStandardInput = true,
                    RedirectStandardOutput = true
                }
            })
            {
                ps.Start();
                ps.StandardInput.WriteLine(cmd);
                ps.StandardInput.WriteLine("Exit");
                // ReadToEnd returns once PowerShell exits after the Exit line and closes its
                // output.
                output = ps.StandardOutput.ReadToEnd();
                ps.Close();
            }
            return output;
        }
		/// <summary>
		/// Opens the partner site in the default browser; a launch failure is ignored.
		/// </summary>
		private void LinkLabel1_LinkClicked(System.Object sender, System.Windows.Forms.LinkLabelLinkClickedEventArgs e)
		{
			try {
				System.Diagnostics.Process.Start("http://www.partner.example");
			}
			catch (Exception) {
			}
		}


		private void tbInfo_MouseClick(System.Object sender, System.Windows.Forms.MouseEventArgs e)
		{
		}

		/// <summary>
		/// The usage text, recognised by IIS版本, is cleared without asking, and other content only
		/// after the user agrees. Each chosen .txt file is then read through
		/// EncodingType.ReadAllText and appended to tbInfo in the order the dialog returns; a file
		/// that fails to read is written to the console and skipped.
		/// </summary>
		private void Button1_Click(System.Object sender, System.EventArgs e)
		{
            if (!string.IsNullOrEmpty(tbInfo.Text) && (tbInfo.Text.Contains("IIS版本") || Interaction.MsgBox("是否清空当前内容？", MsgBoxStyle.YesNo, "导入") == MsgBoxResult.Yes))
            {
                tbInfo.Text = "";
            }
            OpenFileDialog dialog = new OpenFileDialog();
            dialog.Multiselect = true;
            dialog.Filter = "IIS站点文件(*.txt)|*.txt||";
            if (dialog.ShowDialog() == System.Windows.Forms.DialogResult.OK)
            {
                foreach (string file in dialog.FileNames)
                {
                    try
                    {
                        // Files are appended as they are, with nothing added between them, so a
                        // file's last line joins the next file's first line unless the file ends
                        // with a line break.
                        tbInfo.AppendText(Conversions.ToString(EncodingType.ReadAllText(file)));
                    }
                    catch (Exception ex)
                    {
                        Console.WriteLine(ex);
                    }
                }
            }
		}

		private void Button2_Click(System.Object sender, System.EventArgs e)
		{
			CreateOrUpdate();
		}
		/// <summary>
		/// Resetting stopCreating before queuing means a stop click from an earlier run cannot
		/// cancel the new one.
		/// </summary>
		public void CreateOrUpdate()
		{
            stopCreating = false;
            ThreadPool.QueueUserWorkItem(new WaitCallback(CreateOrupdateCallback));
		}
		/// <summary>
		/// Runs on a thread-pool thread: it copies tbInfo.Lines and disables the inputs on the UI
		/// thread, applies the lines one by one through CreateOrUpdateSite while advancing the
		/// progress bar, reloads the grid and re-enables the controls. An exception escaping the
		/// loop is swallowed so the re-enable step still runs.
		/// </summary>
		public void CreateOrupdateThread()
		{
            string[] items = null;
            // Lines are read inside the UI-thread callback so that tbInfo is only touched on the
            // thread that owns it.
            SafeInvoke(() =>
            {
                items = tbInfo.Lines;
                Button1.Enabled = false;
                Button2.Enabled = false;
                Button3.Enabled = false;
                tbInfo.Enabled = false;
                // The tab control stays enabled so that 停止创建 on the first tab can be clicked.
                TabPage2.Enabled = false;
                CheckBox1.Enabled = false;
                CheckBox2.Enabled = false;
                CheckBox4.Enabled = false;
            });

            try
            {
                SafeInvoke(() =>
                {
                    pbinfo.Value = 0;
                    // With a site limit the bar's maximum is the limit rather than the line count,
                    // and the step below stops at the maximum.
                    if (ApplicationController.GetSiteLimit() > 0)
                    {
                        pbinfo.Maximum = ApplicationController.GetSiteLimit();
                    }
                    else
                    {
                        pbinfo.Maximum = items.Length;
                    }
                });
                foreach (string endStr in items)
                {
                    if (stopCreating)
                    {
                        break;
                    }
                    // Example: limit 5 with createdCount already 3 from an earlier run lets two
                    // more lines through. Blank lines are counted too, because the counter rises
                    // before CreateOrUpdateSite skips them.
                    if (ApplicationController.GetSiteLimit() != 0 && createdCount >= ApplicationController.GetSiteLimit())
                    {
                        break;
                    }
                    createdCount += 1;

                    try
                    {
                        CreateOrUpdateSite(endStr);
                    }
                    catch (Exception ex)
                    {
                        Console.WriteLine(ex);
                        // WriteAllText replaces the log file, so it holds only the latest error
                        // caught here.
                        File.WriteAllText(string.Format("{0}站点创建错误.log", AppDomain.CurrentDomain.BaseDirectory), ex.ToString() + "\r\n");
                    }


                    SafeInvoke(() =>
                    {
                        if (pbinfo.Value < pbinfo.Maximum)
                        {
                            pbinfo.Value += 1;
                        }
                    });
                }

                // getWebSiteS runs the reload on the UI thread, and this worker waits for it to
                // finish.
                getWebSiteS();
            }
            catch (Exception)
            {
            }
            SafeInvoke(() =>
            {
                // Button4 and TabControl1 are re-enabled as well, although this method does not
                // disable them.
                Button1.Enabled = true;
                Button2.Enabled = true;
                Button3.Enabled = true;
                Button4.Enabled = true;
                tbInfo.Enabled = true;
                TabControl1.Enabled = true;
                TabPage2.Enabled = true;
                CheckBox1.Enabled = true;
                CheckBox2.Enabled = true;
                CheckBox4.Enabled = true;
            });
		}


		/// <summary>
		/// Applies one pipe-separated line; blank lines and lines with an empty first field are
		/// skipped. For IIS above 6 it parses the fields, creates the directory if needed, then
		/// creates or updates the site, its bindings and its application pool in one ServerManager
		/// and commits once. Older IIS goes to CreateWebSite. Exceptions are appended to the error
		/// log in the base directory, so one bad line does not stop the batch.
		/// </summary>
		private void CreateOrUpdateSite(string endStr)
		{
            try
            {
                if (string.IsNullOrEmpty(endStr))
                {
                    return;
                }
                string[] items = endStr.Split('|');
                if (string.IsNullOrEmpty(items[0]))
                {
                    return;
                }
                if (iisVersion > 6)
                {
                    string siteName = items[0];
                    // Default directory is WWWRoot\<name> under the program's base directory, e.g.
                    // abc.com gives <base>WWWRoot\abc.com; BaseDirectory already ends with a
                    // backslash.
                    string siteDir = string.Format("{0}WWWRoot\\{1}", AppDomain.CurrentDomain.BaseDirectory, items[0]);
                    string siteNameNet = "";
                    string siteDomains = "";
                    string ips = "";
                    // The flags start at the window defaults and a line can only switch them on: a
                    // false field leaves a ticked default ticked.
                    bool p32 = appPool32Bit;
                    bool ppath = exeMode;
                    // With six or seven fields the code reads them as
                    // name|dir|port|domains|EXE|32-bit, plus an optional new site name. An empty
                    // dir field keeps the default directory.
                    if (items.Length == 6 || items.Length == 7)
                    {
                        if (!string.IsNullOrEmpty(items[1]))
                        {
                            siteDir = items[1];
                        }
                        ips = items[2];
                        siteDomains = items[3];
                        // A field counts as on when it equals the column's header text or reads
                        // true in any case, which matches the True that 导出 writes for ticked
                        // boxes.
                        if (items[4].Trim().Equals("EXE模式") | items[4].Trim().ToLower().Equals("true"))
                        {
                            ppath = true;
                        }
                        if (items[5].Trim().Equals("32位应用程序池") | items[5].Trim().ToLower().Equals("true"))
                        {
                            p32 = true;
                        }
                        if (items.Length == 7)
                        {
                            // The seventh field only renames a site that already exists; a newly
                            // created site keeps the first field as its name.
                            siteNameNet = items[6];
                        }
                    }
                    else
                    {
                        // Shorter lines read name|port|EXE|32-bit, with the name also used as the
                        // host header, and five-field lines take this branch too. Example:
                        // abc.com|8080 gives host abc.com, port 8080 and directory
                        // <base>WWWRoot\abc.com.
                        siteDomains = items[0];
                        if (items.Length > 1)
                        {
                            ips = items[1];
                        }
                        if (items.Length > 2)
                        {
                            if (items[2].Trim().Equals("EXE模式") | items[2].Trim().ToLower().Equals("true"))
                            {
                                ppath = true;
                            }
                        }
                        // The fourth field only counts when exeModeAvailable is true.
                        if (exeModeAvailable && (items.Length > 3 && (items[3].Trim().Equals("32位应用程序池") | items[3].Trim().ToLower().Equals("true"))))
                        {
                            p32 = true;
                        }
                    }
                    if (string.IsNullOrEmpty(siteName) | string.IsNullOrEmpty(siteDir))
                    {
                        return;
                    }
                    int port;
                    // Port example: 8080 stays 8080, while 0, 70000, abc or an empty field all
                    // become 80.
                    if ((int.TryParse(ips, out port)))
                    {
                        if (port < 1 | port > 65535)
                        {
                            port = 80;
                        }
                    }
                    else
                    {
                        port = 80;
                    }
                    if (!Directory.Exists(siteDir))
                    {
                        Directory.CreateDirectory(siteDir);
                    }

                    Microsoft.Web.Administration.ServerManager sm = new Microsoft.Web.Administration.ServerManager();
                    // Sites are matched by the first field, so running the same line again updates
                    // the site instead of adding a second one.
                    Microsoft.Web.Administration.Site site = sm.Sites[siteName];
                    if (site == null)
                    {
                        site = sm.Sites.Add(siteName, "http", string.Format("*:{0}:{1}", port, siteDomains), siteDir);
                        if ((SiteProvisioner.VerboseLogging && !siteDomains.Trim().ToLower().StartsWith("www.")))
                        {
                            site.Bindings.Add(string.Format("*:{0}:www.{1}", port, siteDomains), "http");
                        }
                    }
                    else
                    {
                        if (!string.IsNullOrEmpty(siteNameNet) & !site.Name.Equals(siteNameNet))
                        {
                            site.Name = siteNameNet;
                        }
                        // Bindings are removed from the end so the indices still to be removed
                        // stay valid; every existing binding, of any protocol, is replaced by the
                        // single new one.
                        for (int i = site.Bindings.Count - 1; i >= 0; i--)
                        {
                            site.Bindings.RemoveAt(i);
                        }
                        site.Bindings.Add(string.Format("*:{0}:{1}", port, siteDomains), "http");
                        // The site's directory lives on the first virtual directory of its first
                        // application.
                        site.Applications[0].VirtualDirectories[0].PhysicalPath = siteDir;
                        // Same www rule as for a new site, applied after the main binding.
                        if (SiteProvisioner.VerboseLogging && !siteDomains.Trim().ToLower().StartsWith("www."))
                        {
                            site.Bindings.Add(string.Format("*:{0}:www.{1}", port, siteDomains), "http");
                        }
                    }
                    var appPools = sm.ApplicationPools;
                    // The pool is looked up under the line's name and then named after the site,
                    // so after a rename the pool is renamed with it; the root application is then
                    // pointed at that pool.
                    Microsoft.Web.Administration.ApplicationPool pool = appPools[siteName];
                    if (pool == null)
                    {
                        pool = appPools.Add(site.Name);
                    }
                    else
                    {
                        if (!pool.Name.Equals(site.Name))
                        {
                            pool.Name = site.Name;
                        }
                    }
                    pool.Enable32BitAppOnWin64 = p32;
                    site.Applications["/"].ApplicationPoolName = site.Name;
                    try
                    {
                        // The EXE flag goes into the serverAutoStart attribute of the sites
                        // section read at this site's location path; a failure here is logged and
                        // the other changes are still committed.
                        Microsoft.Web.Administration.Configuration section = sm.GetApplicationHostConfiguration();
                        Microsoft.Web.Administration.ConfigurationSection submitSection = section.GetSection("system.applicationHost/sites", siteName);
                        Microsoft.Web.Administration.ConfigurationAttribute userMode = submitSection.GetAttribute("serverAutoStart");
                        userMode.Value = ppath;
                        if (!site.Name.Equals(siteName))
                        {
                            // After a rename the configuration location path moves from the old
                            // name to the new one.
                            section.RenameLocationPath(siteName, site.Name);
                        }
                    }
                    catch (Exception errs)
                    {
                        File.AppendAllText(string.Format("{0}站点创建错误.log", AppDomain.CurrentDomain.BaseDirectory, DateAndTime.Now.ToString("yyyy-MM-dd")), errs.ToString());
                    }
                    // None of the changes above reaches the IIS configuration until this commit.
                    sm.CommitChanges();

                }
                else
                {
                    // Older IIS receives the fields already split.
                    CreateWebSite(items);
                }
            }
            catch (Exception exp)
            {
                File.AppendAllText(string.Format("{0}站点创建错误.log", AppDomain.CurrentDomain.BaseDirectory, DateAndTime.Now.ToString("yyyy-MM-dd")), exp.ToString());
            }
		}
		/// <summary>
		/// Applies the same field rules as CreateOrUpdateSite, except that a seventh field becomes
		/// the name of the site to create. The work is handed to SiteProvisioner.CreateSite with
		/// the port as text, and nothing happens when the name or directory is empty.
		/// </summary>
		public void CreateWebSite(string[] items)
		{
            string siteName = items[0];
            string siteDir = string.Format("{0}WWWRoot\\{1}", AppDomain.CurrentDomain.BaseDirectory, items[0]);
            string siteNameNet = "";
            string siteDomains = "";
            int sitePort = 80;
            string ips = "";
            bool p32 = appPool32Bit;
            bool ppath = exeMode;
            if (items.Length == 6 || items.Length == 7)
            {
                if (!string.IsNullOrEmpty(items[1]))
                {
                    siteDir = items[1];
                }
                ips = items[2];
                siteDomains = items[3];
                if (items[4].Trim().Equals("EXE模式") | items[4].Trim().ToLower().Equals("true"))
                {
                    ppath = true;
                }
                if (items[5].Trim().Equals("32位应用程序池") | items[5].Trim().ToLower().Equals("true"))
                {
                    p32 = true;
                }
                if (items.Length == 7)
                {
                    siteName = items[6];
                }
            }
            else
            {
                siteDomains = items[0];
                if (items.Length > 1)
                {
                    ips = items[1];
                }
                if (items.Length > 2)
                {
                    if (items[2].Trim().Equals("EXE模式") | items[2].Trim().ToLower().Equals("true"))
                    {
                        ppath = true;
                    }
                }
                if (exeModeAvailable && (items.Length > 3 && (items[3].Trim().Equals("32位应用程序池") | items[3].Trim().ToLower().Equals("true"))))
                {
                    p32 = true;
                }
            }
            // The checks use non-short-circuit |, so all three run: a failed parse leaves 0, which
            // also fails the range test, and the port becomes 80.
            if (!int.TryParse(ips, out sitePort) | sitePort < 1 | sitePort > 65535)
            {
                sitePort = 80;
            }
            if (!string.IsNullOrEmpty(siteName))
            {
                if (string.IsNullOrEmpty(siteDir))
                {
                    return ;
                }
                if (!Directory.Exists(siteDir))
                {
                    Directory.CreateDirectory(siteDir);
                }
                SiteProvisioner.CreateSite(siteName, siteDir, siteDomains, Conversions.ToString(sitePort), "", ppath);
            }
		}
        /// <summary>
        /// Writes one grid row back to IIS above 6: siteName is the original name from the hidden
        /// keyName column and siteNameNet the possibly edited one. A row whose new name or
        /// directory is empty is skipped, and a site missing from IIS is created under the new
        /// name. As in CreateOrUpdateSite, all bindings are replaced, the pool follows the site's
        /// name, serverAutoStart takes the EXE flag and errors are appended to the log.
        /// </summary>
        private void UpdateWebSite(string siteName, string siteNameNet, string siteDir, string siteDomains, string sitePort, bool ppath, bool p32)
        {
            try
            {
                if (!string.IsNullOrEmpty(siteName))
                {
                    if (string.IsNullOrEmpty(siteNameNet))
                    {
                        return;
                    }
                    if (string.IsNullOrEmpty(siteDir))
                    {
                        return;
                    }
                    int port;
                    if ((int.TryParse(sitePort, out port)))
                    {
                        if (port < 1 | port > 65535)
                        {
                            port = 80;
                        }
                    }
                    else
                    {
                        port = 80;
                    }
                    if (!Directory.Exists(siteDir))
                    {
                        Directory.CreateDirectory(siteDir);
                    }
                    var sm = new Microsoft.Web.Administration.ServerManager();
                    var site = sm.Sites[siteName];
                    if (site == null)
                    {
                        site = sm.Sites.Add(siteNameNet, "http", string.Format("*:{0}:{1}", port, siteDomains), siteDir);
                        if ((SiteProvisioner.VerboseLogging && !siteDomains.Trim().ToLower().StartsWith("www.")))
                        {
                            site.Bindings.Add(string.Format("*:{0}:www.{1}", port, siteDomains), "http");
                        }
                    }
                    else
                    {
                        if (!site.Name.Equals(siteNameNet))
                        {
                            site.Name = siteNameNet;
                        }
                        site.Applications[0].VirtualDirectories[0].PhysicalPath = siteDir;
                        for (int i = site.Bindings.Count - 1; i >= 0; i--)
                        {
                            site.Bindings.RemoveAt(i);
                        }
                        site.Bindings.Add(string.Format("*:{0}:{1}", port, siteDomains), "http");
                        if ((SiteProvisioner.VerboseLogging && !siteDomains.Trim().ToLower().StartsWith("www.")))
                        {
                            site.Bindings.Add(string.Format("*:{0}:www.{1}", port, siteDomains), "http");
                        }
                    }
                    var appPools = sm.ApplicationPools;
                    Microsoft.Web.Administration.ApplicationPool pool = appPools[siteName];
                    if (pool == null)
                    {
                        pool = appPools.Add(site.Name);
                    }
                    else
                    {
                        if (!pool.Name.Equals(site.Name))
                        {
                            pool.Name = site.Name;
                        }
                    }
                    pool.Enable32BitAppOnWin64 = p32;
                    site.Applications["/"].ApplicationPoolName = site.Name;
                    try
                    {
                        Microsoft.Web.Administration.Configuration section = sm.GetApplicationHostConfiguration();
                        Microsoft.Web.Administration.ConfigurationSection submitSection = section.GetSection("system.applicationHost/sites", siteName);
                        Microsoft.Web.Administration.ConfigurationAttribute userMode = submitSection.GetAttribute("serverAutoStart");
                        userMode.Value = ppath;
                        if (!site.Name.Equals(siteName))
                        {
                            section.RenameLocationPath(siteName, site.Name);
                        }
                    }
                    catch (Exception errs)
                    {
                        File.AppendAllText(string.Format("{0}站点创建错误.log", AppDomain.CurrentDomain.BaseDirectory, DateAndTime.Now.ToString("yyyy-MM-dd")), errs.ToString());
                    }
                    sm.CommitChanges();
                }
            }
            catch (Exception exp)
            {
                File.AppendAllText(string.Format("{0}站点创建错误.log", AppDomain.CurrentDomain.BaseDirectory, DateAndTime.Now.ToString("yyyy-MM-dd")), exp.ToString());
            }
        }
		/// <summary>
		/// For IIS above 6 it removes the site and an application pool with the same name, where
		/// present, and commits; a name matching neither changes nothing. Errors only reach the
		/// console. Older IIS is handled by SiteProvisioner.DeleteWebSite.
		/// </summary>
		public void DeleteWebSite(string webSiteName)
		{
			if (iisVersion > 6) {
				try {
					Microsoft.Web.Administration.ServerManager sm = new Microsoft.Web.Administration.ServerManager();
					Microsoft.Web.Administration.Site site = sm.Sites[webSiteName];
					if (site != null) {
						sm.Sites.Remove(site);
					}
					Microsoft.Web.Administration.ApplicationPool pool = sm.ApplicationPools[webSiteName];
					if (pool != null) {
						sm.ApplicationPools.Remove(pool);
					}
					sm.CommitChanges();
				}
				catch (Exception exp) {
					Console.WriteLine(exp);
				}
			}
			else {
				SiteProvisioner.DeleteWebSite(webSiteName);
			}
		}

		/// <summary>
		/// Callable from worker threads, which wait until the grid has been reloaded on the UI
		/// thread.
		/// </summary>
		public void getWebSiteS()
		{
			SafeInvoke(new InvokeHandler(this.LoadWebSites));
		}
		/// <summary>
		/// Fills the grid from the ADSI W3SVC root for IIS 6 and older: each child whose schema
		/// class is IIsWebServer becomes a row named after its ServerComment, with the directory
		/// taken from the entry SiteProvisioner.OpenEntryByName returns, when it returns one.
		/// </summary>
		public void GetWebSites6()
		{
            int index = 0;
            DataGridView1.Rows.Clear();
            var site = SiteProvisioner.GetW3svcRoot();
            foreach (DirectoryEntry s in site.Children) {
                if (s.SchemaClassName.Equals("IIsWebServer")) {
                    index = DataGridView1.Rows.Add();
                    DataGridView1.Rows[index].Cells["keyName"].Value = s.Properties["ServerComment"].Value;
                    DataGridView1.Rows[index].Cells["siteName"].Value = s.Properties["ServerComment"].Value;
                    DirectoryEntry sRoot = null;
                    //处理目录信息
                    sRoot = SiteProvisioner.OpenEntryByName(s);
                    DataGridView1.Rows[index].Cells["sitePath"].Value = "";
                    DataGridView1.Rows[index].Cells["siteDomains"].Value = s.Properties["ServerBindings"].Value;
                    if (sRoot != null) {
                        if (sRoot.Properties["Path"].Value != null) {
                            DataGridView1.Rows[index].Cells["sitePath"].Value = sRoot.Properties["Path"].Value.ToString();
                        }
                        if (sRoot.Properties["AppPoolId"].Value != null) {
                            DataGridView1.Rows[index].Cells["p32"].Value = sRoot.Properties["AppPoolId"].Value;
                        }
                    }
                    DataGridView1.Rows[index].Cells["ppath"].Value = false;
                    DataGridView1.Rows[index].Cells["sitePort"].Value = "";
                    DataGridView1.Rows[index].Cells["P32"].Value = "";
                    if (s.Properties["ServerBindings"].Value != null) {
                        try {
                            PropertyValueCollection coll = s.Properties["ServerBindings"];
                            // Only the first ServerBindings entry is shown. Example: :80:abc.com
                            // splits into an empty IP, 80 and abc.com, giving port 80 and host
                            // abc.com; an entry with fewer parts throws and is logged.
                            string[] items = coll[0].ToString().Split(':');
                            DataGridView1.Rows[index].Cells["sitePort"].Value = items[1];
                            DataGridView1.Rows[index].Cells["siteDomains"].Value = items[2];
                        }
                        catch (Exception ex) {
                            File.AppendAllText(string.Format("{0}读取IIS站点出错.log", AppDomain.CurrentDomain.BaseDirectory, DateAndTime.Now.ToString("yyyy-MM-dd")), ex.ToString());
                        }
                    }
                }
            }
            // The caption counts the rows added, that is only the IIsWebServer children.
            TabPage2.Text = string.Format("站长列表({0})", DataGridView1.Rows.Count);
		}

		/// <summary>
		/// Writes every grid row back to IIS, one commit per row, using keyName as the name to look
		/// up and siteName as the name to keep, then reloads the grid so it shows what IIS now
		/// holds.
		/// </summary>
		public void updateSave()
		{
            if (iisVersion > 6)
            {
                foreach (DataGridViewRow row in DataGridView1.Rows)
                {
                    UpdateWebSite(Conversions.ToString(row.Cells["keyName"].Value), Conversions.ToString(row.Cells["siteName"].Value), Conversions.ToString(row.Cells["sitePath"].Value), Conversions.ToString(row.Cells["siteDomains"].Value), Conversions.ToString(row.Cells["sitePort"].Value), Conversions.ToBoolean(row.Cells["ppath"].Value), Conversions.ToBoolean(row.Cells["p32"].Value));
                }
            }
            else
            {
                foreach (DataGridViewRow row in DataGridView1.Rows)
                {
                    SiteProvisioner.ProvisionSite(Conversions.ToString(row.Cells["keyName"].Value), Conversions.ToString(row.Cells["siteName"].Value), Conversions.ToString(row.Cells["sitePath"].Value), Conversions.ToString(row.Cells["siteDomains"].Value), Conversions.ToString(row.Cells["sitePort"].Value), Conversions.ToBoolean(row.Cells["ppath"].Value));
                }

            }
            //处理IIS站点
            getWebSiteS();

		}

		/// <summary>
		/// Each preference checkbox updates its field and saves it at once under the INI key the
		/// constructor reads.
		/// </summary>
		private void CheckBox1_CheckedChanged(System.Object sender, System.EventArgs e)
		{
			exeMode = CheckBox1.Checked;
			IniFile.WriteValue("SET", "EXEMODEL", Conversions.ToString(exeMode));
		}

		private void CheckBox2_CheckedChanged(System.Object sender, System.EventArgs e)
		{
			appPool32Bit = CheckBox2.Checked;
			IniFile.WriteValue("SET", "APPPOOL32BIT", Conversions.ToString(appPool32Bit));
		}

		private void CheckBox4_CheckedChanged(System.Object sender, System.EventArgs e)
		{
			SiteProvisioner.VerboseLogging = CheckBox4.Checked;
			IniFile.WriteValue("SET", "NEEDADDWWW", Conversions.ToString(SiteProvisioner.VerboseLogging));
		}

		private void DataGridView1_CellEnter(System.Object sender, System.Windows.Forms.DataGridViewCellEventArgs e)
		{
		}

		private void DataGridView1_CellLeave(System.Object sender, System.Windows.Forms.DataGridViewCellEventArgs e)
		{
		}
		/// <summary>
		/// The first key press clears the usage text so typing starts from an empty box; later
		/// presses find no marker and change nothing.
		/// </summary>
		private void tbInfo_KeyDown(System.Object sender, System.Windows.Forms.KeyEventArgs e)
		{
			if (tbInfo.Text.Contains("IIS版本"))
				{
					tbInfo.Text = "";
				}
		}

		private void 刷新ToolStripMenuItem_Click(System.Object sender, System.EventArgs e)
		{
			getWebSiteS();
		}

		private void 保存修改ToolStripMenuItem_Click(System.Object sender, System.EventArgs e)
		{
			updateSave();
		}

		private void 删除ToolStripMenuItem_Click(System.Object sender, System.EventArgs e)
		{
			// Deletes by keyName, the name IIS had when the grid was loaded, so an unsaved rename
			// in the grid does not change which site is removed.
			if ((DataGridView1.CurrentRow != null && DataGridView1.CurrentRow.Index > -1))
			{
				if (Interaction.MsgBox(string.Format("是否要删除站点 [{0}] ？", DataGridView1.CurrentRow.Cells["keyName"].Value), MsgBoxStyle.YesNo, "删除站点") == MsgBoxResult.Yes)
				{
					DeleteWebSite(Conversions.ToString(DataGridView1.CurrentRow.Cells["keyName"].Value));
					getWebSiteS();
				}
			}
		}

		/// <summary>
		/// A checkbox cell stores its new state only when the edit is committed; copying
		/// EditedFormattedValue into Value makes a click count at once, so 保存修改 sees it without
		/// leaving the cell. Header clicks carry index -1 and are skipped.
		/// </summary>
		private void DataGridView1_CellContentClick(System.Object sender, System.Windows.Forms.DataGridViewCellEventArgs e)
		{ 
			if ((e.RowIndex > -1 & e.ColumnIndex > -1))
			{
				DataGridView1.Rows[e.RowIndex].Cells[e.ColumnIndex].Value = DataGridView1.Rows[e.RowIndex].Cells[e.ColumnIndex].EditedFormattedValue;
			}
		}
		
		/// <summary>
		/// Removes the IIS site of every row after a single confirmation, then reloads the grid.
		/// </summary>
		private void 全部删除ToolStripMenuItem_Click(System.Object sender, System.EventArgs e)
		{
			if ((DataGridView1.Rows.Count > 0))
			{
                if (Interaction.MsgBox("是否要删除列表所有的站点 ？", MsgBoxStyle.YesNo, "删除全部站点") == MsgBoxResult.Yes)
                {
                    foreach (DataGridViewRow row in DataGridView1.Rows)
                    {
                        DeleteWebSite(Conversions.ToString(row.Cells["keyName"].Value));
                    }
                    getWebSiteS();
                }
			}
		}

		/// <summary>
		/// SelectedRows holds only whole selected rows, so a selection made of single cells deletes
		/// nothing.
		/// </summary>
		private void 删除选中的ToolStripMenuItem_Click(System.Object sender, System.EventArgs e)
		{
            if ((DataGridView1.SelectedRows.Count > 0) && (Interaction.MsgBox("是否要删除列表选中的站点 ？", MsgBoxStyle.YesNo, "删除选中的站点") == MsgBoxResult.Yes))
            {
                foreach (DataGridViewRow row in DataGridView1.SelectedRows)
                {
                    if ((row.Index > -1))
                    {
                        DeleteWebSite(Conversions.ToString(row.Cells["keyName"].Value));
                    }
                }
                getWebSiteS();
            }
		}

		/// <summary>
		/// Writes name|path|port|domains|EXE|32-bit per row, the six-field form the create path
		/// reads back, with ticked boxes as True. The text replaces tbInfo and is appended to
		/// IIS_SITE.TXT in the base directory, so repeated exports pile up in that file.
		/// </summary>
		private void 导出ToolStripMenuItem_Click(System.Object sender, System.EventArgs e)
		{
			if ((DataGridView1.Rows.Count > 0))
			{
				StringBuilder sb = new StringBuilder();
				foreach (DataGridViewRow row in DataGridView1.Rows)
				{
					sb.Append(row.Cells["siteName"].Value);
					sb.Append("|");
					sb.Append(row.Cells["sitePath"].Value);
					sb.Append("|");
					sb.Append(row.Cells["sitePort"].Value);
					sb.Append("|");
					sb.Append(row.Cells["siteDomains"].Value);
					sb.Append("|");
					sb.Append(row.Cells["ppath"].Value);
					sb.Append("|");
					sb.Append(row.Cells["P32"].Value);
					sb.Append("\r\n");
				}
				tbInfo.Text = sb.ToString();
				File.AppendAllText(string.Format("{0}IIS_SITE.TXT", AppDomain.CurrentDomain.BaseDirectory), sb.ToString());
			}
		}

		private void Button3_Click(System.Object sender, System.EventArgs e)
		{
			// Batch delete runs on a thread-pool thread, taking the first field of each line in
			// tbInfo as a site name.
			ThreadPool.QueueUserWorkItem(new WaitCallback(this.DeleteWebSiteCallback));
		}
		/// <summary>
		/// Disables the whole tab control, 停止创建 included, so a delete run cannot be stopped. It
		/// walks each non-empty line, deletes the site named by the text before the first pipe,
		/// steps the progress bar, reloads the grid and re-enables the controls.
		/// </summary>
		public void DeleteWebSiteThread()
		{
            string[] items = null;
            SafeInvoke(() =>
            {
                items = tbInfo.Lines;
                Button1.Enabled = false;
                Button2.Enabled = false;
                Button3.Enabled = false;
                Button4.Enabled = false;
                tbInfo.Enabled = false;
                TabControl1.Enabled = false;
            });
            try
            {
                SafeInvoke(() =>
                {
                    pbinfo.Maximum = items.Length;
                    pbinfo.Value = 0;
                });
                foreach (string endStr in items)
                {
                    if ((!string.IsNullOrEmpty(endStr)))
                    {
                        string[] txt = endStr.Split('|');
                        // Example: abc.com|D:\web\abc|80 deletes the site and pool named abc.com;
                        // the other fields are ignored.
                        DeleteWebSite(txt[0]);
                        SafeInvoke(() =>
                        {
                            if (pbinfo.Value < pbinfo.Maximum)
                            {
                                pbinfo.Value += 1;
                            }
                        });
                    }
                }
                getWebSiteS();
            }
            catch (Exception)
            {
            }
            SafeInvoke(() =>
            {
                Button1.Enabled = true;
                Button2.Enabled = true;
                Button3.Enabled = true;
                Button4.Enabled = true;
                tbInfo.Enabled = true;
                TabControl1.Enabled = true;
            });
		}

		private void Button4_Click(System.Object sender, System.EventArgs e)
		{
			// Only the create loop reads this flag, between lines, so a line already being applied
			// finishes first.
			stopCreating = true;
		}
        /// <summary>
        /// Reached through SafeInvoke from getdata when the licence is refused.
        /// </summary>
        private void ShowAuthorizationFailed()
        {
            Text = "授权不成功，不能使用此软件";
        }
        /// <summary>
        /// Reached once through SafeInvoke from CheckRegist; hands the hidden register button to
        /// ApplicationController.
        /// </summary>
        private void ShowLicenseInvalid()
        {
            ApplicationController.appendText("IIS.cnvendor.example授权码不正确");
            ApplicationController.updateBT_register(this, BT_register);
        }
        /// <summary>
        /// Adapts the worker to WaitCallback; state is not read.
        /// </summary>
        private void CreateOrupdateCallback(object state)
        {
            CreateOrupdateThread();
        }
        /// <summary>
        /// Rebuilds the grid on the UI thread. For IIS above 6 each site becomes a row whose hidden
        /// keyName and visible siteName both start as the site's name, so later edits can be
        /// matched to the original site; older IIS goes to GetWebSites6.
        /// </summary>
        private void LoadWebSites()
        {
            if (iisVersion > 6)
            {
                int index;
                Microsoft.Web.Administration.ServerManager sm = new Microsoft.Web.Administration.ServerManager();
                Microsoft.Web.Administration.SiteCollection sites = sm.Sites;
                // Here the caption counts all sites before any row is added.
                TabPage2.Text = string.Format("站长列表({0})", sites.Count);
                index = 0;
                DataGridView1.Rows.Clear();
                foreach (Microsoft.Web.Administration.Site site in sites)
                {
                    index = DataGridView1.Rows.Add();
                    DataGridView1.Rows[index].Cells["keyName"].Value = site.Name;
                    DataGridView1.Rows[index].Cells["siteName"].Value = site.Name;
                    DataGridView1.Rows[index].Cells["sitePath"].Value = site.Applications[0].VirtualDirectories[0].PhysicalPath;
                    DataGridView1.Rows[index].Cells["ppath"].Value = false;
                    DataGridView1.Rows[index].Cells["sitePort"].Value = false;
                    try
                    {
                        Microsoft.Web.Administration.Configuration section = sm.GetApplicationHostConfiguration();
                        Microsoft.Web.Administration.ConfigurationSection submitSection = section.GetSection("system.applicationHost/sites", site.Name);
                        // A site whose serverAutoStart cannot be read keeps the EXE box unticked.
                        DataGridView1.Rows[index].Cells["ppath"].Value = submitSection.GetAttributeValue("serverAutoStart");
                    }
                    catch (Exception)
                    {
                    }
                    Microsoft.Web.Administration.ApplicationPool pool = sm.ApplicationPools[site.Applications[0].ApplicationPoolName];
                    // The 32-bit box shows the pool of the first application; a missing pool shows
                    // unticked.
                    DataGridView1.Rows[index].Cells["P32"].Value = pool != null && pool.Enable32BitAppOnWin64;
                    // The first http binding with exactly three colon-separated parts supplies
                    // port and host, e.g. *:8080:abc.com gives 8080 and abc.com; IPv6 binding
                    // strings split into more parts and are passed over.
                    foreach (Microsoft.Web.Administration.Binding bind in site.Bindings)
                    {
                        if (bind.Protocol.Equals("http"))
                        {
                            string[] items = bind.BindingInformation.Split(':');
                            if ((items.Length == 3))
                            {
                                DataGridView1.Rows[index].Cells["sitePort"].Value = items[1];
                                DataGridView1.Rows[index].Cells["siteDomains"].Value = items[2];
                                break;
                            }
                        }
                    }
                }
            }
            else
            {
                GetWebSites6();
            }
        }
        /// <summary>
        /// Thread-pool entry point for the batch delete.
        /// </summary>
        private void DeleteWebSiteCallback(object state)
        {
            DeleteWebSiteThread();
        }
    }

}
