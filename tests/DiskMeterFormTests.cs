/*
 * These xUnit tests drive the disk meter form from outside. They click its context menu, read its
 * private fields by reflection, and render it to bitmaps whose pixels they count. Each test gets a
 * fresh instance whose constructor wipes the stored per-user settings. Every form made by Start is
 * kept so that Dispose can close it. Dialogs opened from the menu are answered by a timer that
 * Answer arms before the click that opens them.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Drawing;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using Xunit;

// Windows Forms under Mono is one message loop at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Velsavex.DiskMeter.Tests {
	public class DiskMeterFormTests : IDisposable {
		/// <summary>
		/// Every form Start has made, disposed after the test so that no window is left for the
		/// next one.
		/// </summary>
		readonly List<Form> forms = new List<Form>();

		/// <summary>
		/// xUnit builds a new instance for each test, so this clearing runs before every test.
		/// </summary>
		public DiskMeterFormTests() {
			// Each test starts with no stored settings.
			foreach (string name in Application.UserAppDataRegistry.GetValueNames()) {
				Application.UserAppDataRegistry.DeleteValue(name);
			}
		}

		public void Dispose() {
			foreach (Form form in forms) {
				form.Dispose();
			}
		}

		// The form as Main creates it, shown.
		DiskMeterForm Start() {
			DiskMeterForm form = new DiskMeterForm();
			forms.Add(form);
			form.Show();
			Application.DoEvents();
			return form;
		}

		/// <summary>
		/// A Type as owner means a static field read with a null target; any other owner means an
		/// instance field of its runtime type. Private fields declared on a base class are not
		/// found, and a wrong name throws on the null FieldInfo.
		/// </summary>
		static object Field(object owner, string name) {
			Type type = owner as Type ?? owner.GetType();
			return type.GetField(name, BindingFlags.Instance | BindingFlags.Static | BindingFlags.NonPublic)
				.GetValue(owner is Type ? null : owner);
		}

		static DiskMeter Meter(DiskMeterForm form) {
			return (DiskMeter)Field(form, "diskMeter");
		}

		/// <summary>
		/// Each index steps one menu deeper, starting at the form's ContextMenu. For example, (3,
		/// 2) is the third entry under the fourth item. An empty path fails, because the
		/// ContextMenu itself is not a MenuItem.
		/// </summary>
		static MenuItem Item(Form form, params int[] path) {
			Menu menu = form.ContextMenu;
			foreach (int i in path) {
				menu = menu.MenuItems[i];
			}
			return (MenuItem)menu;
		}

		// Paints the form as its Paint event does.
		static Bitmap Draw(Form form) {
			Bitmap bitmap = new Bitmap(form.Width, form.Height);
			form.DrawToBitmap(bitmap, new Rectangle(Point.Empty, form.Size));
			return bitmap;
		}

		static int Count(Bitmap bitmap, Color color) {
			int n = 0;
			for (int x = 0; x < bitmap.Width; x++) {
				for (int y = 0; y < bitmap.Height; y++) {
					if (bitmap.GetPixel(x, y).ToArgb() == color.ToArgb()) n++;
				}
			}
			return n;
		}

		// Where anything but the form's DimGray is painted.
		static Rectangle Drawn(Bitmap bitmap) {
			// Stays Rectangle.Empty if every pixel is DimGray. The IsEmpty test keeps the first
			// hit from being unioned with an empty rectangle at the origin.
			Rectangle drawn = Rectangle.Empty;
			for (int x = 0; x < bitmap.Width; x++) {
				for (int y = 0; y < bitmap.Height; y++) {
					if (bitmap.GetPixel(x, y).ToArgb() != Color.DimGray.ToArgb()) {
						drawn = drawn.IsEmpty ? new Rectangle(x, y, 1, 1) : Rectangle.Union(drawn, new Rectangle(x, y, 1, 1));
					}
				}
			}
			return drawn;
		}

		// Answers the next modal dialog: hands it to look, then clicks its OK button.
		static void Answer(Action<Form> look) {
			// A modal dialog runs its own message loop until closed, so this must be armed before
			// the click that opens it. Its Tick then fires inside that loop, and the newest open
			// form is taken as the dialog.
			System.Windows.Forms.Timer timer = new System.Windows.Forms.Timer();
			timer.Interval = 100;
			timer.Tick += delegate {
				timer.Stop();
				Form dialog = Application.OpenForms[Application.OpenForms.Count - 1];
				look(dialog);
				OkButton(dialog).PerformClick();
			};
			timer.Start();
		}

		/// <summary>
		/// Depth-first through nested controls; returns null when there is no button captioned OK.
		/// </summary>
		static Button OkButton(Control parent) {
			foreach (Control control in parent.Controls) {
				Button found = control is Button && control.Text == "OK" ? (Button)control : OkButton(control);
				if (found != null) return found;
			}
			return null;
		}

		[Fact]
		public void StartShowsTheDial() {
			Bitmap dial = Draw(Start());

			foreach (Color color in new Color[] {Color.Blue, Color.Yellow, Color.Red, Color.White, Color.Black}) {
				Assert.True(Count(dial, color) > 0, color.Name);
			}
		}

		[Theory]
		[InlineData(280, 120)]
		[InlineData(100, 280)]
		public void RecalculateFitsTheDialInTheClientSize(int width, int height) {
			// Painted as paintAll does, 20 pixels in from every edge of a larger bitmap.
			DiskMeter meter = new DiskMeter();
			meter.Recalculate(width, height);
			Bitmap bitmap = new Bitmap(width + 40, height + 40);
			using (Graphics g = Graphics.FromImage(bitmap)) {
				g.Clear(Color.DimGray);
				g.TranslateTransform(20 + width / 2, 20 + height * 0.6f);
				g.RotateTransform(-90);
				meter.paint(g, 0);
			}

			Rectangle drawn = Drawn(bitmap);
			// This allows one pixel past each edge of the inset client area. For 280 by 120, that
			// is x 19 to 301 and y 19 to 141.
			Assert.True(new Rectangle(19, 19, width + 2, height + 2).Contains(drawn), drawn.ToString());
			// The side that limits the dial is nearly filled.
			Assert.True(drawn.Width > width * 0.9 || drawn.Height > height * 0.9, drawn.ToString());
		}

		[Fact]
		public void NeedleFollowsTheDiskCounterAndFullScaleGrows() {
			// The counter Windows keeps, made in this process as the stand-in makes it.
			if (!PerformanceCounterCategory.Exists("LogicalDisk")) {
				CounterCreationDataCollection counters = new CounterCreationDataCollection();
				counters.Add(new CounterCreationData("Disk Transfers/sec", "", PerformanceCounterType.RateOfCountsPerSecond64));
				PerformanceCounterCategory.Create("LogicalDisk", "", PerformanceCounterCategoryType.MultiInstance, counters);
			}
			PerformanceCounter total = new PerformanceCounter("LogicalDisk", "Disk Transfers/sec", "_Total", false);
			DiskMeterForm form = Start();
			// Each read of meterRead below comes straight after a Draw, so it holds the value left
			// by a paint.
			Draw(form);
			float idle = (float)Field(Meter(form), "meterRead");

			// On a per-second rate counter, 1000 counts within 200 ms read as a rate far above
			// 100.
			total.IncrementBy(1000);
			Thread.Sleep(200);
			Draw(form);
			float busy = (float)Field(Meter(form), "meterRead");
			float fullScale = (float)Field(typeof(DiskMeterForm), "maxVal");
			Thread.Sleep(200);
			Draw(form);

			// A reading over full scale becomes full scale, and the needle goes a tenth of the way.
			Assert.True(fullScale > 100, fullScale.ToString());
			// Checked to three decimal places. From an idle reading of 0, busy must be 10.
			Assert.Equal(idle + (100 - idle) / 10, busy, 3);
			// With no further increments the rate falls, so the needle moves back while full scale
			// keeps its grown value.
			Assert.True((float)Field(Meter(form), "meterRead") < busy);
			Assert.Equal(fullScale, (float)Field(typeof(DiskMeterForm), "maxVal"));
		}

		[Fact]
		public void ResizeRedrawsTheDialToFit() {
			DiskMeterForm form = Start();
			form.ClientSize = new Size(150, 120);
			Application.DoEvents();
			Rectangle drawn = Drawn(Draw(form));
			// One pixel of slack past the 150 by 120 client area, and at least 100 of its 120 rows
			// drawn.
			Assert.True(new Rectangle(0, 0, 151, 121).Contains(drawn), drawn.ToString());
			Assert.True(drawn.Height > 100, drawn.ToString());
		}

		[Fact]
		public void ShowFrameTogglesTheBorder() {
			DiskMeterForm form = Start();
			Item(form, 0).PerformClick();
			Assert.Equal(FormBorderStyle.None, form.FormBorderStyle);
			Assert.False(Item(form, 0).Checked);
			Item(form, 0).PerformClick();
			Assert.Equal(FormBorderStyle.Sizable, form.FormBorderStyle);
			Assert.True(Item(form, 0).Checked);
		}

		[Fact]
		public void FillBackgroundTogglesTheDialsFill() {
			DiskMeterForm form = Start();
			Item(form, 1).PerformClick();
			Assert.False(Item(form, 1).Checked);
			// StartShowsTheDial requires black pixels with the fill on; with it off there must be
			// none.
			Assert.Equal(0, Count(Draw(form), Color.Black));
		}

		[Fact]
		public void AlwaysTopTogglesTopMost() {
			DiskMeterForm form = Start();
			Item(form, 2).PerformClick();
			Assert.False(form.TopMost);
			Assert.False(Item(form, 2).Checked);
		}

		[Theory]
		[InlineData(0, "NormalColor")]
		[InlineData(1, "WarningColor")]
		[InlineData(2, "FatalColor")]
		[InlineData(3, "HandColor")]
		[InlineData(4, "NumberColor")]
		[InlineData(5, "BackgroundColor")]
		public void ColorSetsThatColourOfTheDial(int index, string property) {
			DiskMeterForm form = Start();
			// The dialog opens on this colour, and its OK button hands it back.
			((ColorDialog)Field(form, "colorDialog1")).Color = Color.Lime;
			Answer(delegate {});
			Item(form, 3, index).PerformClick();

			// Compared as ARGB because Color equality also weighs whether a colour is named, which
			// a stored value may not keep.
			Assert.Equal(Color.Lime.ToArgb(), ((Color)typeof(DiskMeter).GetProperty(property).GetValue(Meter(form))).ToArgb());
			Assert.True(Count(Draw(form), Color.Lime) > 0);
		}

		[Fact]
		public void AboutShowsTheProductVersionAndTheAuthorsLink() {
			DiskMeterForm form = Start();
			string product = null, version = null;
			object link = null;
			Answer(delegate(Form about) {
				product = ((Label)Field(about, "labelProductName")).Text;
				version = ((Label)Field(about, "labelVersion")).Text;
				link = ((LinkLabel)Field(about, "linkLabel1")).Links[0].LinkData;
			});
			Item(form, 4).PerformClick();

			Assert.Equal("Disk Meter", product);
			Assert.Equal("1.1", version);
			Assert.Equal("http://diskmeter.example/", link);
		}

		[Fact]
		public void ExitSavesTheSettingsAndANewFormRestoresThem() {
			// Each of the first three items is clicked once from its default and so ends
			// unchecked. Item 5 then saves everything, and the constructor's clearing ensures that
			// the next form reads only what this test saved.
			DiskMeterForm form = Start();
			Item(form, 0).PerformClick();
			Item(form, 1).PerformClick();
			Item(form, 2).PerformClick();
			Meter(form).BackgroundColor = Color.Lime;
			form.Bounds = new Rectangle(40, 50, 200, 180);
			Item(form, 5).PerformClick();

			DiskMeterForm next = Start();
			Assert.Equal(new Rectangle(40, 50, 200, 180), next.Bounds);
			Assert.Equal(FormBorderStyle.None, next.FormBorderStyle);
			Assert.False(Meter(next).FillBack);
			Assert.False(Item(next, 1).Checked);
			Assert.False(next.TopMost);
			Assert.Equal(Color.Lime.ToArgb(), Meter(next).BackgroundColor.ToArgb());
		}
	}
}
