/*
 * Draws a round gauge for a percentage from 0 to 100: a background disc with a flat lower edge,
 * 101 tick marks coloured by range, number labels every 20, and a needle. The caller must call
 * Recalculate before paint, because the radius, the tick rectangles and the needle path are built
 * there. The caller must also move the origin to the dial centre and turn the axes so that +x
 * points up, as the form does. Colours are kept both as values and as brushes, and each colour
 * setter replaces its brush. Save and LoadDiskstate keep the colours and the fill flag in the
 * per-user application registry key.
 */
using System;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.ComponentModel;
using System.Windows.Forms;
using Microsoft.Win32;

namespace Velsavex.DiskMeter {
	public class DiskMeter : System.Windows.Forms.Control {
		/// <summary>
		/// Angles are in degrees from the +x axis, and the sweep is symmetric about that axis, so a
		/// percentage p maps to startAngle + p * 2.8 and 50% lands on 0.
		/// </summary>
		const double startAngle  = -140.0;		// 目玉開始角度(度)
		const double endAngle    =  140.0;		// 目玉終了角度(度)
		const double totalAngle  =  280.0;		// 目玉角度範囲(度)
	
		// 扱い注意!!
		float meterRead = 0;
	
		private System.ComponentModel.IContainer components;
		private bool fillBack;
		private Color normalColor     = Color.Blue;
		private Color warningColor    = Color.Yellow;
		private Color fatalColor      = Color.Red;
		private Color handColor       = Color.White;
		private Color numberColor     = Color.Blue;
		private Color backgroundColor = Color.Black;
		private SolidBrush normalBrush;
		private SolidBrush warningBrush;
		private SolidBrush fatalBrush;
		private SolidBrush handBrush;
		private SolidBrush numberBrush;
		private SolidBrush backgroundBrush;
		/// <summary>
		/// r stays 0 until Recalculate runs.
		/// </summary>
		private int r; // 背景として描く円の半径
		private Rectangle rect1; // 1%の目盛り
		private Rectangle rect5; // 5%の目盛り
		private Rectangle rect10; // 10%の目盛り
		private GraphicsPath handPath; // 針

		private Font font;


		/// <summary>
		/// The form also writes to this per-user key, using different value names.
		/// </summary>
		private RegistryKey userReg      = Application.UserAppDataRegistry;

		/// <summary>
		/// Each brush is created here and later replaced only by its matching colour setter.
		/// </summary>
		public DiskMeter() {
			// This call is required by the Windows.Forms Designer.
			InitializeComponent();

			normalBrush       = new SolidBrush(normalColor);
			warningBrush      = new SolidBrush(warningColor);
			fatalBrush        = new SolidBrush(fatalColor);
			numberBrush       = new SolidBrush(numberColor);
			handBrush         = new SolidBrush(handColor);
			numberBrush       = new SolidBrush(numberColor);
			backgroundBrush   = new SolidBrush(backgroundColor);

			FillBack  = true;
		}
		
		protected override void Dispose(bool disposing) {
			if( disposing ) {
				if( components != null) 
					components.Dispose();
				normalBrush.Dispose();
				warningBrush.Dispose();
				fatalBrush.Dispose();
				handBrush.Dispose();
				numberBrush.Dispose();
				backgroundBrush.Dispose();
			}
			base.Dispose( disposing );
		}

		private void InitializeComponent() {
		}

		public bool FillBack {
			get { return fillBack; }
			set { fillBack = value; }
		}

		/// <summary>
		/// Each colour setter disposes the current brush and creates a new one, so the next paint
		/// always uses the stored colour. The five setters below work the same way.
		/// </summary>
		public Color NormalColor {
			set {
				normalColor = value;
				normalBrush.Dispose();
				normalBrush = new SolidBrush(value);
			}
			get { return normalColor; }
		}

		public Color WarningColor {
			set {
				warningColor = value;
				warningBrush.Dispose();
				warningBrush = new SolidBrush(value);
			}
			get { return warningColor; }
		}

		public Color FatalColor {
			set {
				fatalColor = value;
				fatalBrush.Dispose();
				fatalBrush = new SolidBrush(value);
			}
			get { return fatalColor; }
		}

		public Color NumberColor {
			set {
				numberColor = value;
				numberBrush.Dispose();
				numberBrush = new SolidBrush(value);
			}
			get { return numberColor; }
		}

		public Color HandColor {
			set {
				handColor = value;
				handBrush.Dispose();
				handBrush = new SolidBrush(value);
			}
			get { return handColor; }
		}

		public Color BackgroundColor {
			set {
				backgroundColor = value;
				backgroundBrush.Dispose();
				backgroundBrush = new SolidBrush(value);
			}
			get { return backgroundColor; }
		}

		/// <summary>
		/// Background first, then ticks and numbers, and the needle last so it covers them. val is
		/// the target percentage; the needle moves only part of the way on each call.
		/// </summary>
		public void paint(Graphics g,float val) {
			paintBg(g);
			paintScale(g);
			drawString(g);
			drawHand(g, val);
		}
		
		//---------------------------------
		// 半円を描く
		//---------------------------------
		private void paintBg(Graphics g){
			// The pie leaves an 80-degree gap on the -x side. The triangle from the centre to the
			// two ends of the gap fills it, giving a disc of radius r + 4 cut by a flat chord.
			if (FillBack){
				g.FillPie(backgroundBrush,-r-4,-r-4,2 * r+8,2 * r+8,(float)(startAngle),(float)totalAngle);	
				using (GraphicsPath triangle = GetTrianglePath()) {
					g.FillPath(backgroundBrush,triangle);
				}
			}
		}

		//---------------------------------
		// 目盛りを描く
		//---------------------------------
		private void paintScale(Graphics g) {
			SolidBrush brush;
			// Tick i sits at startAngle + 2.8 * i degrees, and rotating the transform places the
			// rectangles that lie along +x. For i = 75 the angle is 70, the warning brush is
			// chosen and the tick uses rect5.
			for (int i=0; i <= 100;i++) {
				// Save and Restore keep each rotation from adding to the previous one.
				GraphicsState state = g.Save();
				// 目玉盛角度計算
				double angle = startAngle + i*totalAngle/100.0;
				g.RotateTransform((float)angle);
				if (i < 70) {
					brush = normalBrush;
				} else if (i < 90){
					brush = warningBrush;
				} else {
					brush = fatalBrush;
				}
				if (i%10 == 0) {
					g.FillRectangle(brush,rect10);
				} else if (i%5 == 0)  {
					g.FillRectangle(brush,rect5);
				} else {
					g.FillRectangle(brush,rect1);
				}
				g.Restore(state);
			}
		}

		//---------------------------------
		// 目盛りの絵を描く
		//---------------------------------
		private void drawString(Graphics g){
			// At r = 123 the size is (int)14.76, which is 14.
			int fSize   = (int)(12.0F * r / 100.0F);	// 基準は 100 * 100 の画面
			string fmly = "Lucida Console"; // Terminal

			// 回転状態の記憶
			GraphicsState state = g.Save();
			// 文字は正転
			g.RotateTransform(90);

			font = new Font(fmly, fSize);

			// 目盛り数字
			for(int i =0 ; i <= 100 ; i += 20) {
				// After the +90 rotation the axes are upright again, so an angle of 0 points up. x
				// = 0.7r sin a and y = -0.7r cos a put the label on a circle of 0.7r, and half the
				// text size is then taken off to centre it. The label for 0 (a = -140) lands at
				// the lower left.
				double angle  = startAngle + i*totalAngle/100.0; // 目玉角度計算
				SizeF  size   = g.MeasureString(i.ToString(),font); // サイズ取得
				double x = r*0.7F*Math.Sin(Math.PI*angle/180.0); 
				double y = -r*0.7F*Math.Cos(Math.PI*angle/180.0);
				x -= size.Width  / 2.0F;
				y -= size.Height / 2.0F;
				g.DrawString(i.ToString(), font, numberBrush, (float)x, (float)y);
			}

			// 「Disk」
			SizeF textSize = g.MeasureString("Disk",font);
			// "Disk" is centred across, half the radius below the centre and above the flat edge.
			g.DrawString("Disk",font,numberBrush,
				-textSize.Width/2.0F,(float)(r*0.5));	
	
			// 回転状態を復帰
			g.Restore(state);
			font.Dispose();
		}

		//---------------------------------
		// 針を描く
		//---------------------------------
		private void drawHand(Graphics g, float currentSpeed){

			// Each call moves the needle a tenth of the remaining gap. Going from 0 toward 50 it
			// shows 5, then 9.5, then 13.55, so how fast it settles depends on how often paint is
			// called.
			float diff = currentSpeed - meterRead;
			float adjust = 10.0f;
			diff = diff / adjust;
			meterRead += diff;

			GraphicsState state = g.Save();

			g.RotateTransform((float)(startAngle + meterRead*totalAngle/100.0));
			g.FillPath(handBrush,handPath);

			// 回転状態を復帰
			g.Restore(state);
		}

		//---------------------------------
		// 背景の多角形取得
		//---------------------------------
		private GraphicsPath GetTrianglePath() {
			GraphicsPath gp = new GraphicsPath();

			// With startAngle at -140, both points have x = (r + 4) cos 140, about -0.77(r + 4),
			// and y values of equal size and opposite sign: these are the two ends of the pie's
			// gap.
			PointF startP = new System.Drawing.PointF((float)((r + 4)*Math.Cos(startAngle/360*2*Math.PI)),
				(float)(-(r+4)*Math.Sin(startAngle/360*2*Math.PI)));
			PointF endP = new System.Drawing.PointF((float)((r + 4)*Math.Cos(-startAngle/360*2*Math.PI)),
				(float)(-(r+4)*Math.Sin(-startAngle/360*2*Math.PI)));
	
			PointF []points = {
								  new PointF(0.0F,0.0F),
								  startP,
								  endP};

			gp.AddLines(points);

			return(gp);
		}

		//---------------------------------
		// 大きさの再計算
		//---------------------------------
		public void Recalculate(int width, int height) {
			// The dial, radius r + 4, must fit half the width and the 60% of the height above the
			// centre; its flat lower edge, 0.77 of that radius down, must fit the 40% below.
			r = (int)Math.Min(width / 2.0, height * 0.4 / 0.77) - 4;

			// Ticks lie along +x and end at r: 10% ticks longest, 1% ticks shortest.
			rect10 = new Rectangle(r - r / 5, -r / 60 - 1, r / 5, r / 30 + 2);
			rect5  = new Rectangle(r - r / 8, -r / 80 - 1, r / 8, r / 40 + 2);
			rect1  = new Rectangle(r - r / 16, -r / 200, r / 16, r / 100 + 1);

			// The needle, also along +x, runs from the centre to just short of the longest ticks.
			handPath = new GraphicsPath();
			// At r = 123 the tip is at 92.25, short of the 10% ticks that start at 99, and the
			// base is 2 * 123 / 25 = 9.84 wide.
			handPath.AddPolygon(new PointF[] {
								  new PointF(0.0F, -r / 25.0F),
								  new PointF(r * 0.75F, 0.0F),
								  new PointF(0.0F, r / 25.0F)});
		}
		/// <summary>
		/// Colours are stored as ARGB integers. RegistryKey.SetValue stores the bool as its string
		/// form, "True" or "False", which is what LoadDiskstate compares against.
		/// </summary>
		public void Save(){
			userReg.SetValue("NormalColor",this.NormalColor.ToArgb());
			userReg.SetValue("WarningColor",this.WarningColor.ToArgb());
			userReg.SetValue("FatalColor",this.FatalColor.ToArgb());
			userReg.SetValue("NumberColor",this.NumberColor.ToArgb());
			userReg.SetValue("HandColor",this.HandColor.ToArgb());
			userReg.SetValue("BackgroundColor",this.BackgroundColor.ToArgb());
			userReg.SetValue("FillBackground",this.FillBack);
		}
		public void LoadDiskstate(){
			// When a value is missing, GetValue returns null and the int cast throws. The empty
			// catch then keeps the defaults, while any colours set before the failing read stay
			// set.
			try{
				this.NormalColor     = Color.FromArgb((int)userReg.GetValue("NormalColor"));
				this.WarningColor    = Color.FromArgb((int)userReg.GetValue("WarningColor"));
				this.FatalColor      = Color.FromArgb((int)userReg.GetValue("FatalColor"));
				this.NumberColor     = Color.FromArgb((int)userReg.GetValue("NumberColor"));
				this.HandColor       = Color.FromArgb((int)userReg.GetValue("HandColor"));
				this.BackgroundColor = Color.FromArgb((int)userReg.GetValue("BackgroundColor"));
				if ((string)userReg.GetValue("FillBackground") == "True"){
					this.FillBack  = true;
				} else if ((string)userReg.GetValue("FillBackground") == "False"){
					this.FillBack  = false;
				}
			} catch {
			}
		}
	}
}
