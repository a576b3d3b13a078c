/*
 * Hosts the gauge in a small top-most window whose background colour is also its transparency key,
 * so only the drawn dial shows. A timer invalidates the form, and each paint reads the total disk
 * transfers per second and turns it into a percentage of the largest value seen so far. The paint
 * then sets up the Graphics for the dial and passes the percentage to DiskMeter. A context menu
 * toggles the frame, the background fill and top-most, picks colours and opens About. Window
 * placement and menu state are restored from the per-user registry key on load and written back on
 * closing.
 */
using System;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.ComponentModel;
using System.Windows.Forms;
using System.Diagnostics;
using Microsoft.Win32;

namespace Velsavex.DiskMeter {
	public class DiskMeterForm : System.Windows.Forms.Form {
		private DiskMeter diskMeter;

		private System.Windows.Forms.Timer timer1;
		private System.Windows.Forms.ContextMenu contextMenu1;
		private System.Windows.Forms.MenuItem menuItemDisplayFrame;
		private System.Windows.Forms.MenuItem menuItemExit;
		private System.Windows.Forms.MenuItem menuItemAlwaysTop;
		private System.Windows.Forms.MenuItem menuItemAbout;
		private System.Windows.Forms.MenuItem menuItemColor;
		private System.Windows.Forms.ColorDialog colorDialog1;
		private System.Windows.Forms.MenuItem menuItemNormalCol;
		private System.Windows.Forms.MenuItem menuItemWarningCol;
		private System.Windows.Forms.MenuItem menuItemFatalCol;
		private System.Windows.Forms.MenuItem menuItemHandCol;
		private System.Windows.Forms.MenuItem menuItemBackgroundCol;
		private System.Windows.Forms.MenuItem menuItemNumber;
		private System.Windows.Forms.MenuItem menuItemFillBack;
		private System.Diagnostics.PerformanceCounter performanceCounter1;

		/// <summary>
		/// Required designer variable.
		/// </summary>
		private System.ComponentModel.IContainer components;
		/// <summary>
		/// maxVal is the full-scale value. It changes only to a reading that exceeds it, so the
		/// scale grows and never shrinks back.
		/// </summary>
		static float maxVal = 100.0f;
		RegistryKey userReg = Application.UserAppDataRegistry;
		public DiskMeterForm() {
			//
			// Required for Windows Form Designer support
			//
			InitializeComponent();
			// The meter is never added to Controls; the form only calls its paint method from its
			// own Paint handler.
			diskMeter = new DiskMeter();
		}

		/// <summary>
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose( bool disposing ) {
			if( disposing ) {
				if (components != null) 
					components.Dispose();
			}
			base.Dispose( disposing );
		}


		#region Windows Form Designer generated code
		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent() {
			this.components = new System.ComponentModel.Container();
			System.Resources.ResourceManager resources = new System.Resources.ResourceManager(typeof(DiskMeterForm));
			this.timer1 = new System.Windows.Forms.Timer(this.components);
			this.contextMenu1 = new System.Windows.Forms.ContextMenu();
			this.menuItemDisplayFrame = new System.Windows.Forms.MenuItem();
			this.menuItemFillBack = new System.Windows.Forms.MenuItem();
			this.menuItemAlwaysTop = new System.Windows.Forms.MenuItem();
			this.menuItemColor = new System.Windows.Forms.MenuItem();
			this.menuItemNormalCol = new System.Windows.Forms.MenuItem();
			this.menuItemWarningCol = new System.Windows.Forms.MenuItem();
			this.menuItemFatalCol = new System.Windows.Forms.MenuItem();
			this.menuItemHandCol = new System.Windows.Forms.MenuItem();
			this.menuItemNumber = new System.Windows.Forms.MenuItem();
			this.menuItemBackgroundCol = new System.Windows.Forms.MenuItem();
			this.menuItemAbout = new System.Windows.Forms.MenuItem();
			this.menuItemExit = new System.Windows.Forms.MenuItem();
			this.colorDialog1 = new System.Windows.Forms.ColorDialog();
			this.performanceCounter1 = new System.Diagnostics.PerformanceCounter();
			((System.ComponentModel.ISupportInitialize)(this.performanceCounter1)).BeginInit();
			this.timer1.Tick += new System.EventHandler(this.timer1_Tick);
			// 
			// contextMenu1
			// 
			this.contextMenu1.MenuItems.AddRange(new System.Windows.Forms.MenuItem[] {
																						 this.menuItemDisplayFrame,
																						 this.menuItemFillBack,
																						 this.menuItemAlwaysTop,
																						 this.menuItemColor,
																						 this.menuItemAbout,
																						 this.menuItemExit});
			// 
			// menuItemDisplayFrame
			// 
			this.menuItemDisplayFrame.Checked = true;
			this.menuItemDisplayFrame.Index = 0;
			this.menuItemDisplayFrame.Text = "Show Frame";
			this.menuItemDisplayFrame.Click += new System.EventHandler(this.menuItemDisplayFrame_Click);
			// 
			// menuItemFillBack
			// 
			this.menuItemFillBack.Checked = true;
			this.menuItemFillBack.Index = 1;
			this.menuItemFillBack.Text = "Fill Background";
			this.menuItemFillBack.Click += new System.EventHandler(this.menuItemFillBack_Click);
			// 
			// menuItemAlwaysTop
			// 
			this.menuItemAlwaysTop.Checked = true;
			this.menuItemAlwaysTop.Index = 2;
			this.menuItemAlwaysTop.Text = "Always Top";
			this.menuItemAlwaysTop.Click += new System.EventHandler(this.menuItemAlwaysTop_Click);
			// 
			// menuItemColor
			// 
			this.menuItemColor.Index = 3;
			this.menuItemColor.MenuItems.AddRange(new System.Windows.Forms.MenuItem[] {
																					  this.menuItemNormalCol,
																					  this.menuItemWarningCol,
																					  this.menuItemFatalCol,
																					  this.menuItemHandCol,
																					  this.menuItemNumber,
																					  this.menuItemBackgroundCol});
			this.menuItemColor.Text = "Color";
			// 
			// menuItemNormalCol
			// 
			this.menuItemNormalCol.Index = 0;
			this.menuItemNormalCol.Text = "Normal";
			this.menuItemNormalCol.Click += new System.EventHandler(this.menuItemNormalCol_Click);
			// 
			// menuItemWarningCol
			// 
			this.menuItemWarningCol.Index = 1;
			this.menuItemWarningCol.Text = "Warning";
			this.menuItemWarningCol.Click += new System.EventHandler(this.menuItemWarningCol_Click);
			// 
			// menuItemFatalCol
			// 
			this.menuItemFatalCol.Index = 2;
			this.menuItemFatalCol.Text = "Fatal";
			this.menuItemFatalCol.Click += new System.EventHandler(this.menuItemFatalCol_Click);
			// 
			// menuItemHandCol
			// 
			this.menuItemHandCol.Index = 3;
			this.menuItemHandCol.Text = "Hand";
			this.menuItemHandCol.Click += new System.EventHandler(this.menuItemHandCol_Click);
			// 
			// menuItemNumber
			// 
			this.menuItemNumber.Index = 4;
			this.menuItemNumber.Text = "Number";
			this.menuItemNumber.Click += new System.EventHandler(this.menuItemNumber_Click);
			// 
			// menuItemBackgroundCol
			// 
			this.menuItemBackgroundCol.Index = 5;
			this.menuItemBackgroundCol.Text = "Background";
			this.menuItemBackgroundCol.Click += new System.EventHandler(this.menuItemBackgroundCol_Click);
			// 
			// menuItemAbout
			// 
			this.menuItemAbout.Index = 4;
			this.menuItemAbout.Text = "About";
			this.menuItemAbout.Click += new System.EventHandler(this.menuItemAbout_Click);
			// 
			// menuItemExit
			// 
			this.menuItemExit.Index = 5;
			this.menuItemExit.Text = "Exit(&E)";
			this.menuItemExit.Click += new System.EventHandler(this.menuItemExit_Click);
			// 
			// performanceCounter1
			// 
			this.performanceCounter1.CategoryName = "LogicalDisk";
			this.performanceCounter1.CounterName = "Disk Transfers/sec";
			this.performanceCounter1.InstanceName = "_Total";
			// 
			// DiskMeterForm
			// 
			this.AutoScaleBaseSize = new System.Drawing.Size(5, 12);
			this.BackColor = System.Drawing.Color.DimGray;
			this.ClientSize = new System.Drawing.Size(292, 245);
			this.ContextMenu = this.contextMenu1;
			this.Cursor = System.Windows.Forms.Cursors.Hand;
			this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
			this.MaximumSize = new System.Drawing.Size(300, 300);
			this.MinimumSize = new System.Drawing.Size(100, 100);
			this.Name = "DiskMeterForm";
			this.ShowInTaskbar = false;
			this.Text = "Disk Meter";
			this.TopMost = true;
			this.TransparencyKey = System.Drawing.Color.DimGray;
			this.Resize += new System.EventHandler(this.DiskMeterForm_Resize);
			this.Closing += new System.ComponentModel.CancelEventHandler(this.DiskMeterForm_Closing);
			this.Load += new System.EventHandler(this.DiskMeterForm_Load);
			this.Paint += new System.Windows.Forms.PaintEventHandler(this.DiskMeterForm_Paint);
			((System.ComponentModel.ISupportInitialize)(this.performanceCounter1)).EndInit();

		}
		#endregion

		/// <summary>
		/// The main entry point for the application.
		/// </summary>
		[STAThread]
		static void Main() {
			Application.Run(new DiskMeterForm());
		}

		/// <summary>
		/// フレーム指定
		/// </summary>
		public bool IsDisplayForm {
			// The menu check mark holds the state, and the setter changes the border and the check
			// mark together.
			get { return menuItemDisplayFrame.Checked; }
			set { 
				if (value) {
					this.FormBorderStyle = FormBorderStyle.Sizable;
				} else {
					this.FormBorderStyle = FormBorderStyle.None;
				}
				menuItemDisplayFrame.Checked = value; 
			}
		}

		/// <summary>
		/// Always TopMostかの指定
		/// </summary>
		public bool IsAlwaysTop {
			get { return menuItemAlwaysTop.Checked; }
			set { 
				this.TopMost     = value;
				menuItemAlwaysTop.Checked = value; 
			}
		}


		private void DiskMeterForm_Paint(object sender, System.Windows.Forms.PaintEventArgs e) {
			paintAll(e.Graphics);
		}

		private void setSmoothing(Graphics g) {
			// Anti-aliasing is on only while the background fill item is checked.
			if (menuItemFillBack.Checked){
				g.SmoothingMode = SmoothingMode.AntiAlias;

				g.TextRenderingHint = System.Drawing.Text.TextRenderingHint.AntiAlias;
			} else {
				g.SmoothingMode = SmoothingMode.Default;

				g.TextRenderingHint = System.Drawing.Text.TextRenderingHint.SystemDefault;
			}
		}
		private void paintAll(Graphics g) {
			float val = performanceCounter1.NextValue();
			// With maxVal at 100, 37 transfers/s gives 37%. A reading of 250 gives 250, which is
			// clamped to 100 and makes maxVal 250, after which 125 shows as 50%.
			float per = val*100.0f/maxVal;
			if (per > 100.0f) { 
				maxVal = val; // 最大値更新(^_^)
				per = 100.0f;
			}
			// The origin moves to the dial centre, half the width across and 60% of the height
			// down. The -90 rotation turns DiskMeter's +x axis to point up, and Recalculate's
			// radius assumes this same centre.
			g.TranslateTransform(ClientSize.Width /2,ClientSize.Height * 0.6f);
			g.RotateTransform(-90);

			setSmoothing(g);
			diskMeter.paint(g, per);
		}

		private void timer1_Tick(object sender, System.EventArgs e) {
			// The tick only invalidates the form. The counter is read inside paint, so the reading
			// and one easing step of the needle happen once per repaint.
			this.Invalidate();
		}

		private void DiskMeterForm_Load(object sender, System.EventArgs e) {
			// The order matters here. The stored fill flag is copied to the menu before
			// setSmoothing reads it, the window state is restored before Recalculate reads the
			// client size, and the timer starts only once the radius exists.
			diskMeter.LoadDiskstate();
			menuItemFillBack.Checked = diskMeter.FillBack;
			LoadWindowState();
			diskMeter.Recalculate(this.ClientSize.Width,this.ClientSize.Height);
			timer1.Enabled        = true;
		}
		private void DiskMeterForm_Closing(object sender, System.ComponentModel.CancelEventArgs e) {
			SaveWindowState();
			diskMeter.Save();
		}

		private void DiskMeterForm_Resize(object sender, System.EventArgs e) {
			// Minimising stops the timer, so no counter reads or paints happen while the window is
			// minimised; any other size rebuilds the dial for the new client area.
			if (this.WindowState != FormWindowState.Minimized) {
				diskMeter.Recalculate(this.ClientSize.Width,this.ClientSize.Height);
				this.Invalidate();
				timer1.Enabled        = true;
			} else {
				timer1.Enabled        = false;
			}
		}

		private void menuItemDisplayFrame_Click(object sender, System.EventArgs e) {
			// The form is hidden while the border style changes and shown again afterwards. The
			// check mark is flipped first and then decides the style.
			this.Visible                    = false;
			menuItemDisplayFrame.Checked = !menuItemDisplayFrame.Checked;
			if (menuItemDisplayFrame.Checked) {
				this.FormBorderStyle = FormBorderStyle.Sizable;
			} else {
				this.FormBorderStyle = FormBorderStyle.None;
			}
			this.Visible                    = true;
			return;
		}

		private void menuItemAlwaysTop_Click(object sender, System.EventArgs e) {
			// Flips the check mark and applies the new value to TopMost in the same statement.
			this.TopMost                    = menuItemAlwaysTop.Checked = !menuItemAlwaysTop.Checked;
		}

		private void menuItemFillBack_Click(object sender, System.EventArgs e) {
			this.Visible              = false;
			menuItemFillBack.Checked = !menuItemFillBack.Checked;
			// The meter reads FillBack on its next paint, and setSmoothing reads the same check
			// mark.
			diskMeter.FillBack     = menuItemFillBack.Checked;
			this.Visible              = true;
			return;
		}

		private void menuItemExit_Click(object sender, System.EventArgs e) {
			Close();
		}

		private void menuItemAbout_Click(object sender, System.EventArgs e) {
			// ShowDialog blocks until the About form's OK button, whose DialogResult is OK, closes
			// it.
			About form             = new About();
			form.ShowDialog();
		}

		private void menuItemNormalCol_Click(object sender, System.EventArgs e) {
			// All six colour items share colorDialog1, so it opens with whichever colour was
			// picked last. Cancelling leaves the meter unchanged.
			DialogResult result = colorDialog1.ShowDialog();
			if (result == DialogResult.OK){
				diskMeter.NormalColor = colorDialog1.Color;
			}
		}

		private void menuItemWarningCol_Click(object sender, System.EventArgs e) {
			DialogResult result = colorDialog1.ShowDialog();
			if (result == DialogResult.OK){
				diskMeter.WarningColor = colorDialog1.Color;
			}
		}

		private void menuItemFatalCol_Click(object sender, System.EventArgs e) {
			DialogResult result = colorDialog1.ShowDialog();
			if (result == DialogResult.OK){
				diskMeter.FatalColor = colorDialog1.Color;
			}
		}

		private void menuItemHandCol_Click(object sender, System.EventArgs e) {
			DialogResult result = colorDialog1.ShowDialog();
			if (result == DialogResult.OK){
				diskMeter.HandColor = colorDialog1.Color;
			}
		}

		private void menuItemNumber_Click(object sender, System.EventArgs e) {
			DialogResult result = colorDialog1.ShowDialog();
			if (result == DialogResult.OK){
				diskMeter.NumberColor = colorDialog1.Color;
			}
		}

		private void menuItemBackgroundCol_Click(object sender, System.EventArgs e) {
			DialogResult result = colorDialog1.ShowDialog();
			if (result == DialogResult.OK){
				diskMeter.BackgroundColor = colorDialog1.Color;
				
			}
		}
		private void SaveWindowState () {
			userReg.SetValue("WindowState",(int)this.WindowState);
			// Bounds, frame and topmost are saved only in the normal state, so closing while
			// minimised or maximised keeps the last normal bounds.
			if (this.WindowState == FormWindowState.Normal) {
				userReg.SetValue("X",this.Location.X);
				userReg.SetValue("Y",this.Location.Y);
				userReg.SetValue("Height",this.Height);
				userReg.SetValue("Width",this.Width);
				// The bools are stored as the strings "True" or "False", which LoadWindowState
				// compares against.
				userReg.SetValue("DisplayForm",IsDisplayForm);
				userReg.SetValue("AlwaysTop",this.TopMost);
			}
		}

		private void LoadWindowState () {
			try{
				// A missing value makes a cast throw, and the catch keeps the designer defaults
				// from that point on; settings read before the failure stay applied.
				int x = (int)userReg.GetValue("X");
				int y = (int)userReg.GetValue("Y");
				this.Location     = new Point(x,y);
				// The frame comes before the size: a border changed later may keep the client size
				// and so change the stored outer size.
				if ((string)userReg.GetValue("DisplayForm") == "True"){
					IsDisplayForm   = true;
				} else if ((string)userReg.GetValue("DisplayForm") == "False"){
					IsDisplayForm   = false;
				}
				// Setting Height and Width raises Resize, which rebuilds the dial geometry.
				this.Height       = (int)userReg.GetValue("Height");
				this.Width        = (int)userReg.GetValue("Width");
				if ((string)userReg.GetValue("AlwaysTop") == "True"){
					IsAlwaysTop   = true;
				} else if ((string)userReg.GetValue("AlwaysTop") == "False"){
					IsAlwaysTop   = false;
				}
				// WindowState is restored last, so a minimised or maximised window first gets its
				// normal bounds and then its state.
				this.WindowState  = (FormWindowState)userReg.GetValue("WindowState");
			} catch(Exception ){
			}
		}
	}
}
