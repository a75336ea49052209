using Microsoft.VisualBasic.CompilerServices;
using System;
using System.ComponentModel;
using System.Diagnostics;
using System.Drawing;
using System.Runtime.CompilerServices;
using System.Windows.Forms;

namespace IISManager
{
	[DesignerGenerated]
	public class Dialog : Form
	{
		private IContainer components;

		[AccessedThroughProperty("Button1")]
		private Button _Button1;

		[AccessedThroughProperty("PictureBox1")]
		private PictureBox _PictureBox1;

		[MethodImpl(MethodImplOptions.NoInlining)]
		public Dialog()
		{
			this.InitializeComponent();
		}

		[MethodImpl(MethodImplOptions.NoInlining), DebuggerNonUserCode]
		protected override void Dispose(bool disposing)
		{
			try
			{
				if (disposing && this.components != null)
				{
					this.components.Dispose();
				}
			}
			finally
			{
				base.Dispose(disposing);
			}
		}

		[DebuggerStepThrough, MethodImpl(MethodImplOptions.NoInlining)]
		private void InitializeComponent()
		{
			ComponentResourceManager componentResourceManager = new ComponentResourceManager(typeof(Dialog));
			this.Button1 = new Button();
			this.PictureBox1 = new PictureBox();
			((ISupportInitialize)this.PictureBox1).BeginInit();
			base.SuspendLayout();
			this.Button1.Location = new Point(114, 102);
			this.Button1.Name = "Button1";
			this.Button1.Size = new Size(75, 23);
			this.Button1.TabIndex = 0;
			this.Button1.Text = "关闭";
			this.Button1.UseVisualStyleBackColor = true;
			this.PictureBox1.Image = (Image)componentResourceManager.GetObject("PictureBox1.Image");
			this.PictureBox1.Location = new Point(1, 12);
			this.PictureBox1.Name = "PictureBox1";
			this.PictureBox1.Size = new Size(316, 72);
			this.PictureBox1.TabIndex = 1;
			this.PictureBox1.TabStop = false;
			base.AcceptButton = this.Button1;
			base.AutoScaleDimensions = new SizeF(6f, 12f);
			base.AutoScaleMode = AutoScaleMode.Font;
			base.ClientSize = new Size(319, 145);
			base.Controls.Add(this.PictureBox1);
			base.Controls.Add(this.Button1);
			base.FormBorderStyle = FormBorderStyle.FixedToolWindow;
			base.Icon = (Icon)componentResourceManager.GetObject("$this.Icon");
			base.Name = "Dialog";
			base.StartPosition = FormStartPosition.CenterScreen;
			this.Text = "关于 IIS_Manager";
			((ISupportInitialize)this.PictureBox1).EndInit();
			base.ResumeLayout(false);
		}

		internal virtual Button Button1
		{
			[MethodImpl(MethodImplOptions.NoInlining)]
			get
			{
				return this._Button1;
			}
			[MethodImpl(MethodImplOptions.NoInlining | MethodImplOptions.Synchronized)]
			set
			{
				EventHandler value2 = new EventHandler(this.Button1_Click);
				if (this._Button1 != null)
				{
					this._Button1.Click -= value2;
				}
				this._Button1 = value;
				if (this._Button1 != null)
				{
					this._Button1.Click += value2;
				}
			}
		}

		internal virtual PictureBox PictureBox1
		{
			[MethodImpl(MethodImplOptions.NoInlining)]
			get
			{
				return this._PictureBox1;
			}
			[MethodImpl(MethodImplOptions.NoInlining | MethodImplOptions.Synchronized)]
			set
			{
				this._PictureBox1 = value;
			}
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		private void Button1_Click(object sender, EventArgs e)
		{
			base.Close();
		}
	}
}
