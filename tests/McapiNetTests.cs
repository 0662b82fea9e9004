/*
 * Calls the motion library, its dialog functions, the LED control and the exception type directly,
 * without the demo window. Every test starts with controller 0, opened with OP_RESET by the
 * constructor and closed in Dispose. The base class gives each test its own directory, queued
 * prompt answers and captured output.
 */
using System.Drawing;
using System.IO;
using System.Runtime.InteropServices;
using System.Text;
using System.Windows.Forms;
using McapiNet;
using Xunit;

namespace Tests
{
	/// <summary>
	/// The library as another program calls it.
	/// </summary>
	public class McapiNetTests : Terminal
	{
		readonly Mcapi controller = new Mcapi();

		public McapiNetTests()
		{
			// The result is not checked here; the tests that need the handle assert it themselves.
			controller.Open(0, Mcapi.OpenMode.OP_RESET, null);
		}

		public override void Dispose()
		{
			controller.Close();
			base.Dispose();
		}

		/// <summary>
		/// Paints the LED into a bitmap of its own size and samples one pixel on row 6; on a 62 by
		/// 12 LED, the lamp sits at x 6 left to right and at x 56 right to left.
		/// </summary>
		static Color Lamp(Led led, int x)
		{
			using (Bitmap bitmap = new Bitmap(led.Width, led.Height))
			{
				led.DrawToBitmap(bitmap, new Rectangle(0, 0, led.Width, led.Height));
				return bitmap.GetPixel(x, 6);
			}
		}

		[Fact]
		public void LedShowsItsStateBesideItsCaption()
		{
			Led led = new Led { Size = new Size(62, 12), Text = "Motor On", OnColor = Color.Lime, OffColor = Color.Navy };
			Assert.Equal(Color.Navy.ToArgb(), Lamp(led, 6).ToArgb());
			led.Checked = true;
			Assert.Equal(Color.Lime.ToArgb(), Lamp(led, 6).ToArgb());
			led.RightToLeft = RightToLeft.Yes;
			Assert.Equal(Color.Lime.ToArgb(), Lamp(led, 56).ToArgb());
			Assert.NotEqual(Color.Lime.ToArgb(), Lamp(led, 6).ToArgb());
			// a new caption is painted
			bool invalidated = false;
			// The control's handle is created first, so that changing Text raises Invalidated.
			led.CreateControl();
			led.Invalidated += delegate { invalidated = true; };
			led.Text = "Index";
			Assert.True(invalidated);
		}

		[Fact]
		public void McapiKeepsThePresentControllerWhenAnotherFailsToOpen()
		{
			short handle = controller.Handle;
			Assert.True(handle > 0);
			// ID 9 is not installed. The failed open must leave the held handle in use, as the
			// status read on axis 2 that follows shows.
			Assert.Equal(Mcapi.Error.ERROR_NOT_INSTALLED, controller.Open(9, Mcapi.OpenMode.OP_RESET, null));
			Assert.Equal(handle, controller.Handle);
			Mcapi.StatusEx status = new Mcapi.StatusEx();
			status.cbSize = Marshal.SizeOf(status);
			Assert.Equal(Mcapi.Error.ERROR_SUCCESS, controller.GetStatusEx(2, ref status));
			// Axis 2 reports the home bit set and the axis-on bit clear.
			Assert.True(controller.DecodeStatusEx(ref status, Mcapi.StatusBit.SB_HOME));
			Assert.False(controller.DecodeStatusEx(ref status, Mcapi.StatusBit.SB_AXIS_ON));
			controller.Close();
			Assert.Equal(0, controller.Handle);
			// After Close, the read fails with ERROR_INVALID_HANDLE and leaves position at its
			// starting 5.
			double position = 5;
			Assert.Equal(Mcapi.Error.ERROR_INVALID_HANDLE, controller.GetPositionEx(1, ref position));
			Assert.Equal(5, position);
		}

		[Fact]
		public void McdlgDescribesControllersAndModules()
		{
			StringBuilder text = new StringBuilder(64);
			// One builder is reused throughout, and each call overwrites its text.
			Mcdlg.ModuleDescEx(Mcapi.ModuleType.MODULE_SERVO, Mcdlg.Flags.NameOnly, text, text.Capacity);
			Assert.Equal("SV", text.ToString());
			Mcdlg.ModuleDescEx(Mcapi.ModuleType.MODULE_SERVO, Mcdlg.Flags.DescOnly, text, text.Capacity);
			Assert.Equal("Servo module", text.ToString());
			Mcdlg.ControllerDescEx(Mcapi.ControllerType.CT_USB, Mcdlg.Flags.None, text, text.Capacity);
			Assert.Equal("USB USB controller", text.ToString());
			Mcdlg.CommandFileExt((int)Mcapi.ControllerType.CT_PCI, Mcdlg.Flags.None, text, text.Capacity);
			Assert.Equal("pcc", text.ToString());
			// Three controllers are listed, as 0, 1 and 2; the slots past them are filled with -1.
			short[] ids = new short[5];
			Assert.Equal(Mcapi.Error.NoError, Mcdlg.ListControllers(ids, (short)ids.Length));
			Assert.Equal(new short[] { 0, 1, 2, -1, -1 }, ids);
		}

		[Fact]
		public void McdlgSavesAndRestoresAxesAndDigitalIO()
		{
			string file = Path.Combine(dir, "axes.ini");
			Answer("250\n");
			// The scaling dialog reads 250 for axis 2 from the queued answer, and SaveAxis writes
			// it to the file; after Reset, RestoreAxis with axis 0 brings axis 2's scale back.
			Mcdlg.Scaling(System.IntPtr.Zero, controller, 2, Mcdlg.CAF_ENABLE, null);
			Assert.Equal(Mcapi.Error.NoError, Mcdlg.SaveAxis(controller, 2, Mcdlg.SDF_AXIS_SETTINGS, file));
			controller.Reset(0);
			Assert.Equal(Mcapi.Error.NoError, Mcdlg.RestoreAxis(controller, 0, Mcdlg.RDF_AXIS_SETTINGS, file));
			Mcapi.Scaling scaling = new Mcapi.Scaling();
			controller.GetScale(2, ref scaling);
			Assert.Equal(250.0, scaling.Scale);
			// Controller 0 has no axis 3.
			Assert.Equal(Mcapi.Error.ERROR_INVALID_AXIS, Mcdlg.SaveAxis(controller, 3, Mcdlg.SDF_FLASH, null));

			// The file is replaced with digital I/O channels 3 and 4 for controller 0, which
			// RestoreDigitalIO reads back.
			File.WriteAllText(file, "[Controller 0 DigitalIO]\nChannel3=1\nChannel4=0\n");
			Assert.Equal(Mcapi.Error.NoError, Mcdlg.RestoreDigitalIO(controller, 3, 4, file));
			// With a null file name, SaveDigitalIO writes mcdlg.ini in the test directory.
			Assert.Equal(Mcapi.Error.NoError, Mcdlg.SaveDigitalIO(controller, 2, 4, null));
			Assert.Contains("Channel2=0\nChannel3=1\nChannel4=0\n", FileText("mcdlg.ini"));
			// A first channel above the last gives ERROR_INVALID_PARAMETER.
			Assert.Equal(Mcapi.Error.ERROR_INVALID_PARAMETER, Mcdlg.SaveDigitalIO(controller, 4, 2, file));
		}

		[Fact]
		public void McdlgDialogsPromptOnTheTerminal()
		{
			// The empty line accepts the default of 1, the 2 answers the titled prompt, and end of
			// input makes the third call return -1; the remaining dialogs read no answers.
			Answer("\n2\n");
			string shown = Output(() =>
			{
				Assert.Equal(1, Mcdlg.SelectController(System.IntPtr.Zero, 1, Mcdlg.SCF_DEFAULT, null));
				Assert.Equal(2, Mcdlg.SelectController(System.IntPtr.Zero, 1, Mcdlg.SCF_DEFAULT, "Pick"));
				Assert.Equal(-1, Mcdlg.SelectController(System.IntPtr.Zero, 1, Mcdlg.SCF_DEFAULT, null));
				Mcdlg.ConfigureAxis(System.IntPtr.Zero, controller, 1, Mcdlg.CAF_ENABLE, null);
				Mcdlg.ControllerInfo(System.IntPtr.Zero, controller, Mcdlg.SF_DEFAULT, null);
				Mcdlg.AboutBox(System.IntPtr.Zero, "About Test", 0);
			});
			Assert.Contains("Pick", shown);
			Assert.Contains("Axis 1: SV Servo module, servo motor", shown);
			Assert.Contains("Controller ID 0: PCI PCI bus controller", shown);
			Assert.Contains("About Test", shown);

			// A download succeeds for an existing file and gives ERROR_FILE for a missing one.
			File.WriteAllText(Path.Combine(dir, "moves.pcc"), "MR1000\n");
			Assert.Equal(Mcapi.Error.NoError, Mcdlg.DownloadFile(System.IntPtr.Zero, controller, Mcdlg.Flags.None, Path.Combine(dir, "moves.pcc")));
			Assert.Equal(Mcapi.Error.ERROR_FILE, Mcdlg.DownloadFile(System.IntPtr.Zero, controller, Mcdlg.Flags.None, Path.Combine(dir, "none.pcc")));
		}

		[Fact]
		public void McapiExceptionCarriesTheErrorAndMessage()
		{
			McapiException exception = new McapiException(Mcapi.Error.ERROR_FILE, "no file");
			Assert.Equal("no file", exception.Message);
			// The code is kept in a private field named error, read here through reflection.
			Assert.Equal(Mcapi.Error.ERROR_FILE, typeof(McapiException).GetField("error", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance).GetValue(exception));
		}
	}
}
