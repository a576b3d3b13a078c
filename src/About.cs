/*
 * Shows a fixed tool-window dialog with the product name, the version, a link and an OK button. On
 * load the two labels take their text from the application's assembly information, and clicking
 * the link opens the address stored in it.
 */
using System;
using System.Drawing;
using System.ComponentModel;
using System.Windows.Forms;
using System.Diagnostics;

namespace Velsavex.DiskMeter {
	public class About : System.Windows.Forms.Form {
		private System.Windows.Forms.LinkLabel linkLabel1;
		private System.Windows.Forms.Button button1;
		private System.Windows.Forms.Label labelProductName;
		private System.Windows.Forms.Label labelVersion;
		/// <summary>
		/// Required designer variable.
		/// </summary>
		private System.ComponentModel.Container components = null;

		public About() {
			//
			// Required for Windows Form Designer support
			//
			InitializeComponent();
		}

		/// <summary>
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose( bool disposing ) {
			if( disposing ) {
				if( components != null) 
					components.Dispose();
			}
			base.Dispose( disposing );
		}


		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent() {
			this.linkLabel1 = new System.Windows.Forms.LinkLabel();
			this.labelProductName = new System.Windows.Forms.Label();
			this.button1 = new System.Windows.Forms.Button();
			this.labelVersion = new System.Windows.Forms.Label();
			this.SuspendLayout();
			// 
			// linkLabel1
			// 
			this.linkLabel1.Location = new System.Drawing.Point(80, 80);
			this.linkLabel1.Name = "linkLabel1";
			this.linkLabel1.Size = new System.Drawing.Size(160, 23);
			this.linkLabel1.TabIndex = 0;
			this.linkLabel1.TabStop = true;
			this.linkLabel1.Text = "作者の C# プログラミング";
			this.linkLabel1.LinkClicked += new System.Windows.Forms.LinkLabelLinkClickedEventHandler(this.OnLinkClicked);
			// 
			// labelProductName
			// 
			this.labelProductName.Font = new System.Drawing.Font("Arial Black", 20.25F, ((System.Drawing.FontStyle)(System.Drawing.FontStyle.Bold | System.Drawing.FontStyle.Italic)), System.Drawing.GraphicsUnit.Point, ((System.Byte)(0)));
			this.labelProductName.ForeColor = System.Drawing.Color.Navy;
			this.labelProductName.Location = new System.Drawing.Point(16, 8);
			this.labelProductName.Name = "labelProductName";
			this.labelProductName.Size = new System.Drawing.Size(184, 40);
			this.labelProductName.TabIndex = 1;
			this.labelProductName.Text = "Disk Meter";
			// 
			// button1
			// 
			this.button1.DialogResult = System.Windows.Forms.DialogResult.OK;
			this.button1.Location = new System.Drawing.Point(272, 72);
			this.button1.Name = "button1";
			this.button1.Size = new System.Drawing.Size(56, 24);
			this.button1.TabIndex = 2;
			this.button1.Text = "OK";
			// 
			// labelVersion
			// 
			this.labelVersion.Font = new System.Drawing.Font("Arial Black", 12F, ((System.Drawing.FontStyle)((System.Drawing.FontStyle.Bold | System.Drawing.FontStyle.Italic))), System.Drawing.GraphicsUnit.Point, ((System.Byte)(0)));
			this.labelVersion.ForeColor = System.Drawing.Color.Navy;
			this.labelVersion.Location = new System.Drawing.Point(56, 48);
			this.labelVersion.Name = "labelVersion";
			this.labelVersion.Size = new System.Drawing.Size(199, 28);
			this.labelVersion.TabIndex = 3;
			this.labelVersion.Text = "Ver.1.1    2003/1/19";
			// 
			// About
			// 
			this.AutoScaleBaseSize = new System.Drawing.Size(5, 12);
			this.ClientSize = new System.Drawing.Size(338, 104);
			this.Controls.Add(this.labelVersion);
			this.Controls.Add(this.button1);
			this.Controls.Add(this.labelProductName);
			this.Controls.Add(this.linkLabel1);
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedToolWindow;
			this.Name = "About";
			this.Text = "About";
			this.Load += new System.EventHandler(this.About_Load);
			this.ResumeLayout(false);
		}
		/// <summary>
		/// The designer texts of the two labels are replaced here, so the dialog always shows
		/// Application.ProductName and ProductVersion.
		/// </summary>
		private void About_Load(object sender, System.EventArgs e) {
			// LinkLabel Read Page
			linkLabel1.Links.Add(0,this.linkLabel1.Text.Length,"http://diskmeter.example/");
			labelProductName.Text = Application.ProductName;
			labelVersion.Text = Application.ProductVersion;
		}

		// LinkLabel Click Method
		private void OnLinkClicked(object sender, LinkLabelLinkClickedEventArgs e) {
			// The link spans the whole label text, so a click anywhere on it lands here, and
			// Process.Start hands the stored address to the shell to open.
			e.Link.Visited = true;

			// Navigate to a URL.
			System.Diagnostics.Process.Start(e.Link.LinkData.ToString());
		}
	}
}
