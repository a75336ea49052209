/*
 * A fixed-size dialog that states the trial site limit, with one close button that also answers
 * Escape.
 */
namespace IISManager
{
    using System;
    using System.Drawing;
    using System.Windows.Forms;

    /// <summary>
    /// The register form. It says that this copy is unregistered and shows the trial limit; no key
    /// is made or accepted here.
    /// </summary>
    public class Register : Form
    {
        private Label Label1;
        private Button Button1;

        public Register()
        {
            this.InitializeComponent();
        }

        /// <summary>
        /// The label's text reads GetSiteLimit once, when the form is built.
        /// </summary>
        private void InitializeComponent()
        {
            this.Label1 = new Label();
            this.Button1 = new Button();
            base.SuspendLayout();
            this.Label1.Location = new Point(12, 12);
            this.Label1.Name = "Label1";
            this.Label1.Size = new Size(295, 60);
            this.Label1.Text = string.Format("本软件未注册。试用版每次启动最多处理 {0} 行站点。", ApplicationController.GetSiteLimit());
            this.Button1.DialogResult = DialogResult.Cancel;
            this.Button1.Location = new Point(122, 80);
            this.Button1.Name = "Button1";
            this.Button1.Size = new Size(75, 23);
            this.Button1.Text = "关闭";
            base.AutoScaleDimensions = new SizeF(6f, 12f);
            base.AutoScaleMode = AutoScaleMode.Font;
            base.CancelButton = this.Button1;
            base.ClientSize = new Size(319, 115);
            base.Controls.Add(this.Label1);
            base.Controls.Add(this.Button1);
            base.FormBorderStyle = FormBorderStyle.FixedToolWindow;
            base.Name = "Register";
            base.StartPosition = FormStartPosition.CenterParent;
            this.Text = "注册";
            base.ResumeLayout(false);
        }
    }
}
