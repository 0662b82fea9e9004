/*
 * Drives the demo's main window as Main shows it, reading and setting its private fields through
 * reflection and calling its timer handler by hand, so each assertion sees the screen as one
 * update leaves it. Start writes the saved settings into the test's directory, then builds and
 * shows the form while a 20 ms UI-thread timer presses OK on each message box and records its
 * text; it also stops the form's own timer. Tests queue prompt answers with Answer before the
 * click that asks for them, click buttons or menu items, and call Tick or WaitStopped before
 * reading readouts and LEDs. Dispose relies on Start having set form.
 */
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using csdemo;
using McapiNet;
using Xunit;

namespace Tests
{
	/// <summary>
	/// MainForm shown under Xvfb as Main shows it, its buttons and menus clicked. The readouts
	/// and LEDs are read after the timer's handler has run.
	/// </summary>
	public class MainFormTests : Terminal
	{
		/// <summary>
		/// Non-public instance members, the only kind the reflection helpers look up.
		/// </summary>
		const BindingFlags Private = BindingFlags.NonPublic | BindingFlags.Instance;
		/// <summary>
		/// Message box texts, in the order the boxes were closed; only boxes shown during Start are
		/// collected.
		/// </summary>
		readonly List<string> boxes = new List<string>();
		MainForm form;

		/// <summary>
		/// The form is disposed before the base class deletes the directory that holds the settings
		/// file.
		/// </summary>
		public override void Dispose()
		{
			form.Dispose();
			base.Dispose();
		}

		/// <summary>
		/// Starts the program with these saved settings. Every message box is closed as a user
		/// presses OK, and its text kept.
		/// </summary>
		void Start(string settings = "")
		{
			// With the default empty settings, the file holds only the [Settings] header.
			System.IO.File.WriteAllText(System.IO.Path.Combine(dir, "csdemo.ini"), "[Settings]\n" + settings);
			// A Windows Forms timer ticks on the UI thread's message loop, so it keeps firing
			// while a modal message box runs its own loop inside the constructor or Show.
			System.Windows.Forms.Timer user = new System.Windows.Forms.Timer { Interval = 20 };
			user.Tick += delegate
			{
				// ToList takes a snapshot, because pressing OK closes a box and changes OpenForms
				// during the loop; every open form other than MainForm is treated as a message
				// box.
				foreach (Form box in Application.OpenForms.OfType<Form>().Where(f => !(f is MainForm)).ToList())
				{
					// The text comes from the box's private msgbox_text field and is read before
					// the box closes.
					boxes.Add((string)box.GetType().GetField("msgbox_text", Private).GetValue(box));
					box.AcceptButton.PerformClick();
				}
			};
			user.Start();
			form = new MainForm();
			// the tests tick by hand; a tick before the window exists would run off the UI thread
			Field<System.Timers.Timer>("UpdateTimer").Stop();
			form.Show();
			// After Show returns, no further message box is pressed or recorded.
			user.Dispose();
		}

		T Field<T>(string name)
		{
			// A wrong name gives a null FieldInfo and so a NullReferenceException; a wrong T fails
			// the cast.
			return (T)typeof(MainForm).GetField(name, Private).GetValue(form);
		}

		void Tick()
		{
			// Both handler arguments are null, and the call runs on the test thread, the same
			// thread that created the form.
			typeof(MainForm).GetMethod("UpdateTimer_Elapsed", Private).Invoke(form, new object[] { null, null });
		}

		void Click(string name)
		{
			object item = Field<object>(name);
			// Any field that is not a Button is taken to be a MenuItem, so a field of any other
			// type fails the cast.
			if (item is Button)
				((Button)item).PerformClick();
			else
				((MenuItem)item).PerformClick();
		}

		/// <summary>
		/// Controls are found by suffix: Readout("Target") reads TargetReadout, Lit("MotorOn")
		/// reads MotorOnLed, and Enabled("Off") reads OffButton.
		/// </summary>
		string Readout(string name)
		{
			return Field<Label>(name + "Readout").Text;
		}

		bool Lit(string name)
		{
			return Field<Led>(name + "Led").Checked;
		}

		bool Enabled(string name)
		{
			return Field<Button>(name + "Button").Enabled;
		}

		void On()
		{
			// The tick after the click brings the LEDs and button states up to date with the axis.
			Click("OnButton");
			Tick();
		}

		void WaitStopped()
		{
			// Blocks for up to 5 seconds until the axis stops, ignoring the result; the tick then
			// refreshes the readouts.
			Field<Mcapi>("Controller").IsStopped(Field<short>("Axis"), 5.0);
			Tick();
		}

		double Scale()
		{
			// Reads the scale from the controller itself rather than from the form, for the axis
			// the form has selected.
			Mcapi.Scaling scaling = new Mcapi.Scaling();
			Field<Mcapi>("Controller").GetScale(Field<short>("Axis"), ref scaling);
			return scaling.Scale;
		}

		[Fact]
		public void StartOpensControllerZeroAndListsItsAxes()
		{
			Start("Axis=5\n");
			Assert.True(form.Visible);
			// With no ControllerID saved, controller 0 is opened.
			Assert.Equal(0, Field<short>("current_id"));
			Assert.Equal(new[] { " 1    SV Servo module", " 2    ST Stepper module" }, Field<ComboBox>("AxisComboBox").Items.Cast<string>());
			// the saved axis is beyond the axis count
			Assert.Equal(1, Field<short>("Axis"));
		}

		[Fact]
		public void StartRejectsFailedAndEmptyControllersUntilOneOpens()
		{
			// After ID 7 fails, the first answer picks controller 2, which has no modules, and the
			// second picks controller 1; two boxes are recorded, in that order.
			Answer("2\n1\n");
			Start("ControllerID=7\n");
			System.Text.StringBuilder reason = new System.Text.StringBuilder(128);
			// The expected reason is built by translating the same code, on an instance that has
			// opened nothing.
			new Mcapi().TranslateErrorEx(Mcapi.Error.ERROR_NOT_INSTALLED, reason, reason.Capacity);
			Assert.Equal("Unable to open controller for the following reason:\n\nID 7 " + reason, boxes[0]);
			Assert.StartsWith("No motor modules are installed", boxes[1]);
			Assert.Equal(2, boxes.Count);
			Assert.Equal(1, Field<short>("current_id"));
		}

		[Fact]
		public void CancelAtStartEndsTheProgramAndWritesTheSettingsBack()
		{
			// With no answers queued, the prompt that follows the failed ID 7 meets end of input
			// and cancels, which ends the program.
			try
			{
				Start("ControllerID=7\nDistance=250\n");
			}
			catch (System.NullReferenceException)
			{
				// Mono's Form goes on creating the window that Load has closed
			}
			Assert.False(form.Visible);
			Assert.Contains("Distance=250", FileText("csdemo.ini"));
		}

		[Fact]
		public void ReadoutsAndLedsFollowTheMove()
		{
			Start();
			On();
			Click("MovePButton");
			// The short sleep lets the move get under way, so the tick catches it mid-travel, with
			// a following error and the at-target LED dark.
			Thread.Sleep(50);
			Tick();
			Assert.Equal("1000", Readout("Target"));
			Assert.NotEqual("0", Readout("FollowingError"));
			Assert.False(Lit("Trajectory") || Lit("AtTarget") || Lit("CHome"));
			WaitStopped();
			Assert.Equal(new[] { "1000", "1000", "1000", "0" }, new[] { Readout("Actual"), Readout("Optimal"), Readout("Target"), Readout("FollowingError") });
			Assert.True(Lit("MotorOn") && Lit("Trajectory") && Lit("AtTarget"));
			Assert.False(Lit("Direction") || Lit("PLimit") || Lit("Index"));
		}

		[Fact]
		public void OnAndOffEnableAndDisableTheAxisAndItsButtons()
		{
			Start();
			Tick();
			// Before On, both the motion buttons and Off are disabled.
			Assert.False(Enabled("MoveP") || Enabled("Off"));
			On();
			Assert.True(Lit("MotorOn"));
			// All is given the method group Enabled, which is checked for each button name in
			// turn.
			Assert.True(new[] { "Off", "MoveP", "MoveM", "Stop", "Home", "Abort" }.All(Enabled));
			Click("OffButton");
			Tick();
			Assert.False(Lit("MotorOn") || Enabled("MoveM") || Enabled("Abort"));
		}

		[Fact]
		public void AFaultedAxisKeepsTheMotionButtonsDisabled()
		{
			// Axis 2 of controller 1 reports an amplifier fault, so turning it on lights the fault
			// LEDs but leaves the motion buttons disabled.
			Start("ControllerID=1\nAxis=2\n");
			On();
			Assert.True(Lit("MotorOn") && Lit("Error") && Lit("AmpFault"));
			Assert.False(Enabled("MoveP") || Enabled("Off") || Enabled("Home"));
		}

		[Fact]
		public void MovesGoByDistanceOrToPlusAndMinusDistance()
		{
			// With Distance=100, two relative moves add up to 200; in absolute mode Minus goes to
			// -100, lighting Direction, and Plus then goes to +100.
			Start("Distance=100\n");
			On();
			Click("MovePButton");
			WaitStopped();
			Click("MovePButton");
			WaitStopped();
			Assert.Equal("200", Readout("Actual"));
			Field<RadioButton>("AbsoluteRadioButton").Checked = true;
			Click("MoveMButton");
			WaitStopped();
			Assert.Equal("-100", Readout("Actual"));
			Assert.True(Lit("Direction"));
			Click("MovePButton");
			WaitStopped();
			Assert.Equal("100", Readout("Actual"));
		}

		[Fact]
		public void CycleAlternatesLegsUntilTheAxisIsTurnedOff()
		{
			// In cycle mode, each tick after a leg ends starts the next leg: Cycling -1 heads to
			// 0, then Cycling 1 heads back to 100.
			Start("Distance=100\nMode=cycle\n");
			On();
			Click("MovePButton");
			WaitStopped();
			Tick();
			Assert.Equal(-1, Field<int>("Cycling"));
			Assert.Equal("0", Readout("Target"));
			WaitStopped();
			Tick();
			Assert.Equal(1, Field<int>("Cycling"));
			Assert.Equal("100", Readout("Target"));
			// The axis is turned off on the controller directly, not through the form; the next
			// tick sees this and stops cycling.
			Field<Mcapi>("Controller").EnableAxis(1, false);
			Tick();
			Assert.Equal(0, Field<int>("Cycling"));
		}

		[Fact]
		public void StopHaltsTheMoveAndAbortAlsoTurnsTheAxisOff()
		{
			Start();
			On();
			Click("MovePButton");
			// The 100 ms sleep puts the stop mid-move, so the at-target LED stays dark while the
			// motor stays on.
			Thread.Sleep(100);
			Click("StopButton");
			Tick();
			Assert.True(Lit("Trajectory") && Lit("MotorOn"));
			Assert.False(Lit("AtTarget"));
			Click("MovePButton");
			Click("AbortButton");
			Tick();
			Assert.True(Lit("Trajectory"));
			Assert.False(Lit("MotorOn"));
		}

		[Fact]
		public void HomeGoesBackToZero()
		{
			Start("Distance=100\n");
			On();
			Click("MovePButton");
			WaitStopped();
			Click("HomeButton");
			WaitStopped();
			Assert.Equal("0", Readout("Actual"));
			Assert.True(Lit("CHome") && Lit("Index"));
		}

		[Fact]
		public void ZeroMakesThePresentPositionZero()
		{
			Start("Distance=100\n");
			On();
			Click("MovePButton");
			WaitStopped();
			Click("OffButton");
			Click("ZeroButton");
			Tick();
			Assert.Equal(new[] { "0", "0" }, new[] { Readout("Actual"), Readout("Target") });
		}

		[Fact]
		public void SwitchingAxisSetsItUpAgain()
		{
			Start();
			Tick();
			// The index LED's caption follows the axis: Home for axis 1 of controller 0, Index for
			// axis 2.
			Assert.Equal("Home", Field<Led>("IndexLed").Text);
			Field<ComboBox>("AxisComboBox").SelectedIndex = 1;
			Tick();
			Assert.Equal(2, Field<short>("Axis"));
			Assert.Equal("Index", Field<Led>("IndexLed").Text);
			// controller 1's open-loop stepper powers up outside position mode
			Answer("1\n");
			Click("menuSetupController");
			Field<ComboBox>("AxisComboBox").SelectedIndex = 0;
			Tick();
			Mcapi.OperatingMode mode = Mcapi.OperatingMode.OM_VELOCITY;
			// mode starts as OM_VELOCITY, so the assertion proves that the call overwrote it with
			// OM_POSITION.
			Field<Mcapi>("Controller").GetOperatingMode(1, ref mode);
			Assert.Equal(Mcapi.OperatingMode.OM_POSITION, mode);
			Assert.True(Field<bool>("open_loop_stepper"));
			Assert.Equal("Home", Field<Led>("IndexLed").Text);
		}

		[Fact]
		public void ConfigureAxisSetsTheSpeed()
		{
			Start("Distance=20000\n");
			// 1000000 is the speed answered to the axis dialog; at that speed the 20000 move is
			// stopped by the + limit at 10000 within the 50 ms sleep.
			Answer("1000000\n");
			Click("menuSetupAxis");
			On();
			Click("MovePButton");
			Thread.Sleep(50);
			Tick();
			// the move ends at the + limit
			Assert.Equal("10000", Readout("Actual"));
			Assert.True(Lit("PLimit"));
		}

		[Fact]
		public void ScalingSetsTheReadoutDecimals()
		{
			Start();
			// A scale of 1000 gives the readouts three decimals, shown here as 0.000.
			Answer("1000\n");
			Click("menuSetupScaling");
			On();
			Assert.Equal("0.000", Readout("Actual"));
		}

		[Fact]
		public void AlwaysInitializeRestoresNowAndAfterEveryReset()
		{
			Start();
			// A scale of 1000 is saved to flash, and Reset drops it back to 1.0. Once Always
			// Initialize is on, the saved scale is restored at once, again after the reset that
			// follows setting scale 2, and again when controller 0 is reopened.
			Answer("1000\n");
			Click("menuSetupScaling");
			Click("menuSetupSaveAll");
			Click("menuSetupReset");
			Assert.Equal(1.0, Scale());
			Click("menuSetupAutoInit");
			Assert.True(Field<MenuItem>("menuSetupAutoInit").Checked);
			Assert.Equal(1000.0, Scale());
			Answer("2\n");
			Click("menuSetupScaling");
			Click("menuSetupReset");
			Assert.Equal(1000.0, Scale());
			Answer("0\n");
			Click("menuSetupController");
			Assert.Equal(1000.0, Scale());
			Click("menuSetupAutoInit");
			Assert.False(Field<MenuItem>("menuSetupAutoInit").Checked);
		}

		[Fact]
		public void SaveAllWritesTheFlashAndInitializeRestoresIt()
		{
			Start();
			Answer("1000\n");
			Click("menuSetupScaling");
			Click("menuSetupSaveAll");
			// The flash is mcflash.ini, in the test's WINDIR directory.
			Assert.Contains("Scale=1000", FileText("mcflash.ini"));
			Click("menuSetupReset");
			Click("menuSetupInitialize");
			Assert.Equal(1000.0, Scale());
		}

		[Fact]
		public void ControllerInfoShowsTheControllerAndItsModules()
		{
			Start();
			// The info dialog prints to standard output, which Output captures.
			string shown = Output(() => Click("menuSetupInfo"));
			Assert.Contains("Controller ID 0", shown);
			Assert.Contains("Axis 2: ST Stepper module", shown);
		}

		[Fact]
		public void SelectControllerOpensAnotherAndCancelKeepsIt()
		{
			Start();
			Answer("1\n");
			Click("menuSetupController");
			Assert.Equal(1, Field<short>("current_id"));
			Assert.Equal(" 1    ST Stepper module", Field<ComboBox>("AxisComboBox").Items[0]);
			// With no answer queued, this second selection meets end of input and is cancelled, so
			// controller 1 is kept.
			Click("menuSetupController");
			Assert.Equal(1, Field<short>("current_id"));
			On();
			Assert.True(Lit("MotorOn"));
		}

		[Fact]
		public void ResetControllerClearsTheFault()
		{
			Start("ControllerID=1\nAxis=2\n");
			On();
			Click("menuSetupReset");
			Tick();
			Assert.False(Lit("Error") || Lit("AmpFault") || Lit("MotorOn"));
		}

		[Fact]
		public void ExitClosesTheProgram()
		{
			Start();
			Click("menuSetupExit");
			Assert.True(form.IsDisposed);
			// Exit writes the settings, so the file now names controller 0.
			Assert.Contains("ControllerID=0", FileText("csdemo.ini"));
		}

		[Fact]
		public void AboutShowsItsTitle()
		{
			Start();
			Assert.Contains("About C# Demo", Output(() => Click("menuHelpAbout")));
		}

		[Fact]
		public void SettingsAreWrittenOnCloseAndRestoredAtStart()
		{
			Start("ControllerID=1\nAxis=2\nDistance=250\nMode=absolute\nAutoInit=1\n");
			Assert.Equal(1, Field<short>("current_id"));
			Assert.Equal(2, Field<short>("Axis"));
			Assert.Equal("250", Field<TextBox>("TravelTextBox").Text);
			Assert.True(Field<RadioButton>("AbsoluteRadioButton").Checked);
			Assert.True(Field<MenuItem>("menuSetupAutoInit").Checked);
			Field<RadioButton>("CycleRadioButton").Checked = true;
			Field<TextBox>("TravelTextBox").Text = "75";
			// Closing writes every setting back in a fixed order, including the changed distance
			// and mode.
			form.Close();
			Assert.Equal("[Settings]\nControllerID=1\nAxis=2\nDistance=75\nMode=cycle\nAutoInit=1\n", FileText("csdemo.ini"));
		}
	}
}
