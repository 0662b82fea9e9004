// Motion Control API C# Demo
//
// Module Name: csdemo.cs
//
//  Description:  A simple application to demonstrate how to use the
//				Motion Control C# interface library.
//
//  References: McapiNet.dll
//


using System;
using System.Drawing;
using System.ComponentModel;
using System.Windows.Forms;

using System.Runtime.InteropServices;
using System.Text;
using McapiNet;

namespace csdemo
{
	/// <summary>
	/// The main window of a single-axis motion demo. On load it restores settings from csdemo.ini
	/// and opens a controller, retrying through a selection dialog if the open fails. A timer then
	/// polls the selected axis to refresh the position readouts and status LEDs and to decide which
	/// command buttons are enabled. Button and menu handlers send commands for the axis held in
	/// Axis, and most of them clear Cycling so a back-and-forth cycle stops. Setting OldAxis to -1
	/// makes the next tick reopen the axis, and a nonzero Cycling makes the tick start the opposite
	/// move once the axis stops. Closing the form writes the settings back to the INI file.
	/// </summary>
	public class MainForm : System.Windows.Forms.Form
	{
		private System.Windows.Forms.GroupBox ReadoutGroupBox;
		private System.Timers.Timer UpdateTimer;
		private System.Windows.Forms.Button OnButton;
		private System.Windows.Forms.Button OffButton;

		/* Globals */
		private McapiNet.Mcapi Controller;
		/// <summary>
		/// ID of the open controller. It changes only after OpenController succeeds, and it is
		/// written to csdemo.ini on close.
		/// </summary>
		private short current_id = 0;
		/// <summary>
		/// One-based number of the selected axis; combo box index i holds axis i+1.
		/// </summary>
		private short Axis = 1;
		/// <summary>
		/// Axis last set up by OpenAxis. The value -1 never matches a real axis, so assigning it
		/// forces the next timer tick to call OpenAxis again.
		/// </summary>
		private short OldAxis = -1;
		/// <summary>
		/// 0 when idle, 1 after a positive cycle move and -1 after a negative one. The timer starts
		/// the opposite move when the axis stops, so a distance of 1000 runs +1000, -1000, +1000
		/// and so on.
		/// </summary>
		private int Cycling = 0;
		private bool open_loop_stepper = false;
		/// <summary>
		/// Number of decimals shown in the four readouts, set by OpenAxis from the axis scale.
		/// </summary>
		private int format;
		private System.Windows.Forms.Label ActualLabel;
		private System.Windows.Forms.MainMenu mainMenu1;
		private System.Windows.Forms.MenuItem menuSetup;
		private System.Windows.Forms.MenuItem menuSetupAxis;
		private System.Windows.Forms.MenuItem menuSetupScaling;
		private System.Windows.Forms.MenuItem menuSetupInfo;
		private System.Windows.Forms.MenuItem menuSetupController;
		private System.Windows.Forms.MenuItem menuSetupReset;
		private System.Windows.Forms.MenuItem menuSetupExit;
		private System.Windows.Forms.MenuItem menuItem4;
		private System.Windows.Forms.MenuItem menuItem7;
		private System.Windows.Forms.MenuItem menuItem11;
		private System.Windows.Forms.MenuItem menuSetupAutoInit;
		private System.Windows.Forms.MenuItem menuHelp;
		private System.Windows.Forms.MenuItem menuSetupInitialize;
		private System.Windows.Forms.MenuItem menuSetupSaveAll;
		private System.Windows.Forms.Label OptimalLabel;
		private System.Windows.Forms.Label TargetLabel;
		private System.Windows.Forms.Label FollowingLabel;
		private System.Windows.Forms.GroupBox MoveGroupBox;
		private System.Windows.Forms.GroupBox AxisGroupBox;
		private System.Windows.Forms.RadioButton AbsoluteRadioButton;
		private System.Windows.Forms.RadioButton RelativeRadioButton;
		private System.Windows.Forms.RadioButton CycleRadioButton;
		private System.Windows.Forms.TextBox TravelTextBox;
		private System.Windows.Forms.Label TravelLabel;
		private System.Windows.Forms.ComboBox AxisComboBox;
		private System.Windows.Forms.Label AxisLabel;
		private System.Windows.Forms.Label ActualReadout;
		private System.Windows.Forms.Label OptimalReadout;
		private System.Windows.Forms.Label TargetReadout;
		private System.Windows.Forms.Label FollowingErrorReadout;
		private System.Windows.Forms.Button MoveMButton;
		private System.Windows.Forms.Button MovePButton;
		private System.Windows.Forms.Button AbortButton;
		private System.Windows.Forms.Button StopButton;
		private System.Windows.Forms.Button ZeroButton;
		private System.Windows.Forms.Button HomeButton;
		private System.Windows.Forms.GroupBox LED1GroupBox;
		private McapiNet.Led MotorOnLed;
		private McapiNet.Led TrajectoryLed;
		private McapiNet.Led DirectionLed;
		private McapiNet.Led IndexLed;
		private McapiNet.Led CHomeLed;
		private McapiNet.Led ErrorLed;
		private System.Windows.Forms.GroupBox LED2GoupBox;
		private McapiNet.Led MLimitLed;
		private McapiNet.Led PLimitLed;
		private McapiNet.Led AmpFaultLed;
		private McapiNet.Led AtTargetLed;
		private System.Windows.Forms.MenuItem menuHelpAbout;

		/// <summary>
		/// Designer container that owns the main menu; it is disposed in Dispose.
		/// </summary>
		private System.ComponentModel.IContainer components;

		/* INI file access */
		[DllImport("kernel32.dll", EntryPoint = "GetPrivateProfileStringA", CharSet = CharSet.Ansi)]
		private static extern int GetPrivateProfileString(string AppName, string KeyName, string Default, StringBuilder ReturnedString, int nSize, string FileName);
		/// <summary>
		/// Both profile calls pass a bare file name, which the Windows profile functions resolve in
		/// the Windows directory, not the working directory.
		/// </summary>
		[DllImport("kernel32.dll", EntryPoint = "WritePrivateProfileStringA", CharSet = CharSet.Ansi)]
		private static extern int WritePrivateProfileString(string AppName, string KeyName, string String, string FileName);

		public MainForm()
		{
			//
			// Required for Windows Form Designer support
			//
			InitializeComponent();

			// Checked after InitializeComponent so Relative remains the mode when the INI Mode key
			// is missing or holds an unknown word.
			RelativeRadioButton.Checked = true;

		}

		/// <summary>
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose( bool disposing )
		{
			// The timer is disposed before the controller is closed, which stops polling before
			// the handle goes away.
			if( disposing )
			{
				if (components != null)
				{
					components.Dispose();
				}
				UpdateTimer.Dispose();
				if (Controller != null)
					Controller.Close();
			}
			base.Dispose( disposing );
		}

		  #region Windows Form Designer generated code
		  /// <summary>
		  /// Required method for Designer support - do not modify
		  /// the contents of this method with the code editor.
		  /// </summary>
		  private void InitializeComponent()
		  {
			  this.components = new System.ComponentModel.Container();
			  System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(MainForm));
			  this.ReadoutGroupBox = new System.Windows.Forms.GroupBox();
			  this.FollowingErrorReadout = new System.Windows.Forms.Label();
			  this.TargetReadout = new System.Windows.Forms.Label();
			  this.ActualReadout = new System.Windows.Forms.Label();
			  this.FollowingLabel = new System.Windows.Forms.Label();
			  this.TargetLabel = new System.Windows.Forms.Label();
			  this.OptimalLabel = new System.Windows.Forms.Label();
			  this.ActualLabel = new System.Windows.Forms.Label();
			  this.OptimalReadout = new System.Windows.Forms.Label();
			  this.UpdateTimer = new System.Timers.Timer();
			  this.OnButton = new System.Windows.Forms.Button();
			  this.OffButton = new System.Windows.Forms.Button();
			  this.mainMenu1 = new System.Windows.Forms.MainMenu(this.components);
			  this.menuSetup = new System.Windows.Forms.MenuItem();
			  this.menuSetupAxis = new System.Windows.Forms.MenuItem();
			  this.menuSetupScaling = new System.Windows.Forms.MenuItem();
			  this.menuItem4 = new System.Windows.Forms.MenuItem();
			  this.menuSetupAutoInit = new System.Windows.Forms.MenuItem();
			  this.menuSetupInitialize = new System.Windows.Forms.MenuItem();
			  this.menuSetupSaveAll = new System.Windows.Forms.MenuItem();
			  this.menuItem7 = new System.Windows.Forms.MenuItem();
			  this.menuSetupInfo = new System.Windows.Forms.MenuItem();
			  this.menuSetupController = new System.Windows.Forms.MenuItem();
			  this.menuSetupReset = new System.Windows.Forms.MenuItem();
			  this.menuItem11 = new System.Windows.Forms.MenuItem();
			  this.menuSetupExit = new System.Windows.Forms.MenuItem();
			  this.menuHelp = new System.Windows.Forms.MenuItem();
			  this.menuHelpAbout = new System.Windows.Forms.MenuItem();
			  this.MoveGroupBox = new System.Windows.Forms.GroupBox();
			  this.TravelLabel = new System.Windows.Forms.Label();
			  this.TravelTextBox = new System.Windows.Forms.TextBox();
			  this.CycleRadioButton = new System.Windows.Forms.RadioButton();
			  this.RelativeRadioButton = new System.Windows.Forms.RadioButton();
			  this.AbsoluteRadioButton = new System.Windows.Forms.RadioButton();
			  this.AxisGroupBox = new System.Windows.Forms.GroupBox();
			  this.AxisLabel = new System.Windows.Forms.Label();
			  this.AxisComboBox = new System.Windows.Forms.ComboBox();
			  this.MoveMButton = new System.Windows.Forms.Button();
			  this.MovePButton = new System.Windows.Forms.Button();
			  this.AbortButton = new System.Windows.Forms.Button();
			  this.StopButton = new System.Windows.Forms.Button();
			  this.ZeroButton = new System.Windows.Forms.Button();
			  this.HomeButton = new System.Windows.Forms.Button();
			  this.LED1GroupBox = new System.Windows.Forms.GroupBox();
			  this.MotorOnLed = new McapiNet.Led();
			  this.TrajectoryLed = new McapiNet.Led();
			  this.AtTargetLed = new McapiNet.Led();
			  this.DirectionLed = new McapiNet.Led();
			  this.ErrorLed = new McapiNet.Led();
			  this.IndexLed = new McapiNet.Led();
			  this.CHomeLed = new McapiNet.Led();
			  this.LED2GoupBox = new System.Windows.Forms.GroupBox();
			  this.PLimitLed = new McapiNet.Led();
			  this.MLimitLed = new McapiNet.Led();
			  this.AmpFaultLed = new McapiNet.Led();
			  this.ReadoutGroupBox.SuspendLayout();
			  ((System.ComponentModel.ISupportInitialize)(this.UpdateTimer)).BeginInit();
			  this.MoveGroupBox.SuspendLayout();
			  this.AxisGroupBox.SuspendLayout();
			  this.LED1GroupBox.SuspendLayout();
			  this.LED2GoupBox.SuspendLayout();
			  this.SuspendLayout();
			  // 
			  // ReadoutGroupBox
			  // 
			  this.ReadoutGroupBox.Controls.Add(this.FollowingErrorReadout);
			  this.ReadoutGroupBox.Controls.Add(this.TargetReadout);
			  this.ReadoutGroupBox.Controls.Add(this.ActualReadout);
			  this.ReadoutGroupBox.Controls.Add(this.FollowingLabel);
			  this.ReadoutGroupBox.Controls.Add(this.TargetLabel);
			  this.ReadoutGroupBox.Controls.Add(this.OptimalLabel);
			  this.ReadoutGroupBox.Controls.Add(this.ActualLabel);
			  this.ReadoutGroupBox.Controls.Add(this.OptimalReadout);
			  this.ReadoutGroupBox.FlatStyle = System.Windows.Forms.FlatStyle.System;
			  this.ReadoutGroupBox.Location = new System.Drawing.Point(8, 8);
			  this.ReadoutGroupBox.Name = "ReadoutGroupBox";
			  this.ReadoutGroupBox.Size = new System.Drawing.Size(216, 136);
			  this.ReadoutGroupBox.TabIndex = 0;
			  this.ReadoutGroupBox.TabStop = false;
			  // 
			  // FollowingErrorReadout
			  // 
			  this.FollowingErrorReadout.BackColor = System.Drawing.Color.Black;
			  this.FollowingErrorReadout.Font = new System.Drawing.Font("Microsoft Sans Serif", 10F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((System.Byte)(0)));
			  this.FollowingErrorReadout.ForeColor = System.Drawing.Color.Lime;
			  this.FollowingErrorReadout.Location = new System.Drawing.Point(106, 107);
			  this.FollowingErrorReadout.Name = "FollowingErrorReadout";
			  this.FollowingErrorReadout.Size = new System.Drawing.Size(94, 20);
			  this.FollowingErrorReadout.TabIndex = 7;
			  this.FollowingErrorReadout.Text = "0";
			  this.FollowingErrorReadout.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
			  // 
			  // TargetReadout
			  // 
			  this.TargetReadout.BackColor = System.Drawing.Color.Black;
			  this.TargetReadout.Font = new System.Drawing.Font("Microsoft Sans Serif", 10F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((System.Byte)(0)));
			  this.TargetReadout.ForeColor = System.Drawing.Color.Lime;
			  this.TargetReadout.Location = new System.Drawing.Point(106, 76);
			  this.TargetReadout.Name = "TargetReadout";
			  this.TargetReadout.Size = new System.Drawing.Size(94, 20);
			  this.TargetReadout.TabIndex = 6;
			  this.TargetReadout.Text = "0";
			  this.TargetReadout.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
			  // 
			  // ActualReadout
			  // 
			  this.ActualReadout.BackColor = System.Drawing.Color.Black;
			  this.ActualReadout.Font = new System.Drawing.Font("Microsoft Sans Serif", 10F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((System.Byte)(0)));
			  this.ActualReadout.ForeColor = System.Drawing.Color.Lime;
			  this.ActualReadout.Location = new System.Drawing.Point(106, 14);
			  this.ActualReadout.Name = "ActualReadout";
			  this.ActualReadout.Size = new System.Drawing.Size(94, 20);
			  this.ActualReadout.TabIndex = 4;
			  this.ActualReadout.Text = "0";
			  this.ActualReadout.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
			  // 
			  // FollowingLabel
			  // 
			  this.FollowingLabel.Location = new System.Drawing.Point(8, 110);
			  this.FollowingLabel.Name = "FollowingLabel";
			  this.FollowingLabel.Size = new System.Drawing.Size(88, 16);
			  this.FollowingLabel.TabIndex = 3;
			  this.FollowingLabel.Text = "Following Error";
			  this.FollowingLabel.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
			  // 
			  // TargetLabel
			  // 
			  this.TargetLabel.Location = new System.Drawing.Point(8, 79);
			  this.TargetLabel.Name = "TargetLabel";
			  this.TargetLabel.Size = new System.Drawing.Size(88, 16);
			  this.TargetLabel.TabIndex = 2;
			  this.TargetLabel.Text = "Target Position";
			  this.TargetLabel.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
			  // 
			  // OptimalLabel
			  // 
			  this.OptimalLabel.Location = new System.Drawing.Point(8, 48);
			  this.OptimalLabel.Name = "OptimalLabel";
			  this.OptimalLabel.Size = new System.Drawing.Size(88, 16);
			  this.OptimalLabel.TabIndex = 1;
			  this.OptimalLabel.Text = "Optimal Position";
			  this.OptimalLabel.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
			  // 
			  // ActualLabel
			  // 
			  this.ActualLabel.Location = new System.Drawing.Point(8, 17);
			  this.ActualLabel.Name = "ActualLabel";
			  this.ActualLabel.Size = new System.Drawing.Size(88, 16);
			  this.ActualLabel.TabIndex = 0;
			  this.ActualLabel.Text = "Actual Position";
			  this.ActualLabel.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
			  // 
			  // OptimalReadout
			  // 
			  this.OptimalReadout.BackColor = System.Drawing.Color.Black;
			  this.OptimalReadout.Font = new System.Drawing.Font("Microsoft Sans Serif", 10F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((System.Byte)(0)));
			  this.OptimalReadout.ForeColor = System.Drawing.Color.Lime;
			  this.OptimalReadout.Location = new System.Drawing.Point(106, 45);
			  this.OptimalReadout.Name = "OptimalReadout";
			  this.OptimalReadout.Size = new System.Drawing.Size(94, 20);
			  this.OptimalReadout.TabIndex = 5;
			  this.OptimalReadout.Text = "0";
			  this.OptimalReadout.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
			  // 
			  // UpdateTimer
			  // 
			  this.UpdateTimer.Enabled = true;
			  this.UpdateTimer.SynchronizingObject = this;
			  this.UpdateTimer.Elapsed += new System.Timers.ElapsedEventHandler(this.UpdateTimer_Elapsed);
			  // 
			  // OnButton
			  // 
			  this.OnButton.FlatStyle = System.Windows.Forms.FlatStyle.System;
			  this.OnButton.Location = new System.Drawing.Point(232, 152);
			  this.OnButton.Name = "OnButton";
			  this.OnButton.Size = new System.Drawing.Size(72, 24);
			  this.OnButton.TabIndex = 1;
			  this.OnButton.Text = "On";
			  this.OnButton.Click += new System.EventHandler(this.OnButton_Click);
			  // 
			  // OffButton
			  // 
			  this.OffButton.FlatStyle = System.Windows.Forms.FlatStyle.System;
			  this.OffButton.Location = new System.Drawing.Point(312, 152);
			  this.OffButton.Name = "OffButton";
			  this.OffButton.Size = new System.Drawing.Size(72, 24);
			  this.OffButton.TabIndex = 2;
			  this.OffButton.Text = "Off";
			  this.OffButton.Click += new System.EventHandler(this.OffButton_Click);
			  // 
			  // mainMenu1
			  // 
			  this.mainMenu1.MenuItems.AddRange(new System.Windows.Forms.MenuItem[] {
            this.menuSetup,
            this.menuHelp});
			  // 
			  // menuSetup
			  // 
			  this.menuSetup.Index = 0;
			  this.menuSetup.MenuItems.AddRange(new System.Windows.Forms.MenuItem[] {
            this.menuSetupAxis,
            this.menuSetupScaling,
            this.menuItem4,
            this.menuSetupAutoInit,
            this.menuSetupInitialize,
            this.menuSetupSaveAll,
            this.menuItem7,
            this.menuSetupInfo,
            this.menuSetupController,
            this.menuSetupReset,
            this.menuItem11,
            this.menuSetupExit});
			  this.menuSetup.Text = "Setup";
			  // 
			  // menuSetupAxis
			  // 
			  this.menuSetupAxis.Index = 0;
			  this.menuSetupAxis.Text = "Configure Axis...";
			  this.menuSetupAxis.Click += new System.EventHandler(this.menuConfigureAxis_Click);
			  // 
			  // menuSetupScaling
			  // 
			  this.menuSetupScaling.Index = 1;
			  this.menuSetupScaling.Text = "Scaling...";
			  this.menuSetupScaling.Click += new System.EventHandler(this.menuSetupScaling_Click);
			  // 
			  // menuItem4
			  // 
			  this.menuItem4.Index = 2;
			  this.menuItem4.Text = "-";
			  // 
			  // menuSetupAutoInit
			  // 
			  this.menuSetupAutoInit.Index = 3;
			  this.menuSetupAutoInit.Text = "Always Initialize All Axes";
			  this.menuSetupAutoInit.Click += new System.EventHandler(this.menuSetupAutoInit_Click);
			  // 
			  // menuSetupInitialize
			  // 
			  this.menuSetupInitialize.Index = 4;
			  this.menuSetupInitialize.Text = "Initialize All Axes";
			  this.menuSetupInitialize.Click += new System.EventHandler(this.menuSetupInitialize_Click);
			  // 
			  // menuSetupSaveAll
			  // 
			  this.menuSetupSaveAll.Index = 5;
			  this.menuSetupSaveAll.Text = "Save All Axes Settings";
			  this.menuSetupSaveAll.Click += new System.EventHandler(this.menuItem6_Click);
			  // 
			  // menuItem7
			  // 
			  this.menuItem7.Index = 6;
			  this.menuItem7.Text = "-";
			  // 
			  // menuSetupInfo
			  // 
			  this.menuSetupInfo.Index = 7;
			  this.menuSetupInfo.Text = "Controller Info...";
			  this.menuSetupInfo.Click += new System.EventHandler(this.menuSetupInfo_Click);
			  // 
			  // menuSetupController
			  // 
			  this.menuSetupController.Index = 8;
			  this.menuSetupController.Text = "Select Controller...";
			  this.menuSetupController.Click += new System.EventHandler(this.menuSetupController_Click);
			  // 
			  // menuSetupReset
			  // 
			  this.menuSetupReset.Index = 9;
			  this.menuSetupReset.Text = "Reset Controller";
			  this.menuSetupReset.Click += new System.EventHandler(this.menuSetupReset_Click);
			  // 
			  // menuItem11
			  // 
			  this.menuItem11.Index = 10;
			  this.menuItem11.Text = "-";
			  // 
			  // menuSetupExit
			  // 
			  this.menuSetupExit.Index = 11;
			  this.menuSetupExit.Text = "Exit";
			  this.menuSetupExit.Click += new System.EventHandler(this.menuSetupExit_Click);
			  // 
			  // menuHelp
			  // 
			  this.menuHelp.Index = 1;
			  this.menuHelp.MenuItems.AddRange(new System.Windows.Forms.MenuItem[] {
            this.menuHelpAbout});
			  this.menuHelp.Text = "Help";
			  // 
			  // menuHelpAbout
			  // 
			  this.menuHelpAbout.Index = 0;
			  this.menuHelpAbout.Text = "About";
			  this.menuHelpAbout.Click += new System.EventHandler(this.menuHelpAbout_Click);
			  // 
			  // MoveGroupBox
			  // 
			  this.MoveGroupBox.Controls.Add(this.TravelLabel);
			  this.MoveGroupBox.Controls.Add(this.TravelTextBox);
			  this.MoveGroupBox.Controls.Add(this.CycleRadioButton);
			  this.MoveGroupBox.Controls.Add(this.RelativeRadioButton);
			  this.MoveGroupBox.Controls.Add(this.AbsoluteRadioButton);
			  this.MoveGroupBox.FlatStyle = System.Windows.Forms.FlatStyle.System;
			  this.MoveGroupBox.Location = new System.Drawing.Point(8, 144);
			  this.MoveGroupBox.Name = "MoveGroupBox";
			  this.MoveGroupBox.Size = new System.Drawing.Size(216, 72);
			  this.MoveGroupBox.TabIndex = 3;
			  this.MoveGroupBox.TabStop = false;
			  // 
			  // TravelLabel
			  // 
			  this.TravelLabel.Location = new System.Drawing.Point(16, 18);
			  this.TravelLabel.Name = "TravelLabel";
			  this.TravelLabel.Size = new System.Drawing.Size(72, 16);
			  this.TravelLabel.TabIndex = 4;
			  this.TravelLabel.Text = "Distance";
			  this.TravelLabel.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
			  // 
			  // TravelTextBox
			  // 
			  this.TravelTextBox.Location = new System.Drawing.Point(96, 16);
			  this.TravelTextBox.Name = "TravelTextBox";
			  this.TravelTextBox.Size = new System.Drawing.Size(104, 20);
			  this.TravelTextBox.TabIndex = 3;
			  this.TravelTextBox.Text = "1000";
			  this.TravelTextBox.TextAlign = System.Windows.Forms.HorizontalAlignment.Right;
			  // 
			  // CycleRadioButton
			  // 
			  this.CycleRadioButton.FlatStyle = System.Windows.Forms.FlatStyle.System;
			  this.CycleRadioButton.Location = new System.Drawing.Point(154, 48);
			  this.CycleRadioButton.Name = "CycleRadioButton";
			  this.CycleRadioButton.Size = new System.Drawing.Size(48, 16);
			  this.CycleRadioButton.TabIndex = 2;
			  this.CycleRadioButton.Text = "Cycle";
			  // 
			  // RelativeRadioButton
			  // 
			  this.RelativeRadioButton.FlatStyle = System.Windows.Forms.FlatStyle.System;
			  this.RelativeRadioButton.Location = new System.Drawing.Point(84, 48);
			  this.RelativeRadioButton.Name = "RelativeRadioButton";
			  this.RelativeRadioButton.Size = new System.Drawing.Size(64, 16);
			  this.RelativeRadioButton.TabIndex = 1;
			  this.RelativeRadioButton.Text = "Relative";
			  // 
			  // AbsoluteRadioButton
			  // 
			  this.AbsoluteRadioButton.FlatStyle = System.Windows.Forms.FlatStyle.System;
			  this.AbsoluteRadioButton.Location = new System.Drawing.Point(14, 48);
			  this.AbsoluteRadioButton.Name = "AbsoluteRadioButton";
			  this.AbsoluteRadioButton.Size = new System.Drawing.Size(64, 16);
			  this.AbsoluteRadioButton.TabIndex = 0;
			  this.AbsoluteRadioButton.Text = "Absolute";
			  // 
			  // AxisGroupBox
			  // 
			  this.AxisGroupBox.Controls.Add(this.AxisLabel);
			  this.AxisGroupBox.Controls.Add(this.AxisComboBox);
			  this.AxisGroupBox.FlatStyle = System.Windows.Forms.FlatStyle.System;
			  this.AxisGroupBox.Location = new System.Drawing.Point(8, 216);
			  this.AxisGroupBox.Name = "AxisGroupBox";
			  this.AxisGroupBox.Size = new System.Drawing.Size(216, 48);
			  this.AxisGroupBox.TabIndex = 4;
			  this.AxisGroupBox.TabStop = false;
			  // 
			  // AxisLabel
			  // 
			  this.AxisLabel.Location = new System.Drawing.Point(16, 18);
			  this.AxisLabel.Name = "AxisLabel";
			  this.AxisLabel.Size = new System.Drawing.Size(48, 16);
			  this.AxisLabel.TabIndex = 1;
			  this.AxisLabel.Text = "Axis #";
			  this.AxisLabel.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
			  // 
			  // AxisComboBox
			  // 
			  this.AxisComboBox.Location = new System.Drawing.Point(70, 16);
			  this.AxisComboBox.Name = "AxisComboBox";
			  this.AxisComboBox.Size = new System.Drawing.Size(130, 21);
			  this.AxisComboBox.TabIndex = 0;
			  this.AxisComboBox.Text = " 1";
			  this.AxisComboBox.SelectedIndexChanged += new System.EventHandler(this.AxisComboBox_SelectedIndexChanged);
			  // 
			  // MoveMButton
			  // 
			  this.MoveMButton.FlatStyle = System.Windows.Forms.FlatStyle.System;
			  this.MoveMButton.Location = new System.Drawing.Point(312, 181);
			  this.MoveMButton.Name = "MoveMButton";
			  this.MoveMButton.Size = new System.Drawing.Size(72, 24);
			  this.MoveMButton.TabIndex = 6;
			  this.MoveMButton.Text = "Move -";
			  this.MoveMButton.Click += new System.EventHandler(this.MoveMButton_Click);
			  // 
			  // MovePButton
			  // 
			  this.MovePButton.FlatStyle = System.Windows.Forms.FlatStyle.System;
			  this.MovePButton.Location = new System.Drawing.Point(232, 181);
			  this.MovePButton.Name = "MovePButton";
			  this.MovePButton.Size = new System.Drawing.Size(72, 24);
			  this.MovePButton.TabIndex = 5;
			  this.MovePButton.Text = "Move +";
			  this.MovePButton.Click += new System.EventHandler(this.MovePButton_Click);
			  // 
			  // AbortButton
			  // 
			  this.AbortButton.FlatStyle = System.Windows.Forms.FlatStyle.System;
			  this.AbortButton.Location = new System.Drawing.Point(312, 210);
			  this.AbortButton.Name = "AbortButton";
			  this.AbortButton.Size = new System.Drawing.Size(72, 24);
			  this.AbortButton.TabIndex = 8;
			  this.AbortButton.Text = "Abort";
			  this.AbortButton.Click += new System.EventHandler(this.AbortButton_Click);
			  // 
			  // StopButton
			  // 
			  this.StopButton.FlatStyle = System.Windows.Forms.FlatStyle.System;
			  this.StopButton.Location = new System.Drawing.Point(232, 210);
			  this.StopButton.Name = "StopButton";
			  this.StopButton.Size = new System.Drawing.Size(72, 24);
			  this.StopButton.TabIndex = 7;
			  this.StopButton.Text = "Stop";
			  this.StopButton.Click += new System.EventHandler(this.StopButton_Click);
			  // 
			  // ZeroButton
			  // 
			  this.ZeroButton.FlatStyle = System.Windows.Forms.FlatStyle.System;
			  this.ZeroButton.Location = new System.Drawing.Point(312, 239);
			  this.ZeroButton.Name = "ZeroButton";
			  this.ZeroButton.Size = new System.Drawing.Size(72, 24);
			  this.ZeroButton.TabIndex = 10;
			  this.ZeroButton.Text = "Zero";
			  this.ZeroButton.Click += new System.EventHandler(this.ZeroButton_Click);
			  // 
			  // HomeButton
			  // 
			  this.HomeButton.FlatStyle = System.Windows.Forms.FlatStyle.System;
			  this.HomeButton.Location = new System.Drawing.Point(232, 239);
			  this.HomeButton.Name = "HomeButton";
			  this.HomeButton.Size = new System.Drawing.Size(72, 24);
			  this.HomeButton.TabIndex = 9;
			  this.HomeButton.Text = "Home";
			  this.HomeButton.Click += new System.EventHandler(this.HomeButton_Click);
			  // 
			  // LED1GroupBox
			  // 
			  this.LED1GroupBox.Controls.Add(this.MotorOnLed);
			  this.LED1GroupBox.Controls.Add(this.TrajectoryLed);
			  this.LED1GroupBox.Controls.Add(this.AtTargetLed);
			  this.LED1GroupBox.Controls.Add(this.DirectionLed);
			  this.LED1GroupBox.Controls.Add(this.ErrorLed);
			  this.LED1GroupBox.FlatStyle = System.Windows.Forms.FlatStyle.System;
			  this.LED1GroupBox.Location = new System.Drawing.Point(234, 8);
			  this.LED1GroupBox.Name = "LED1GroupBox";
			  this.LED1GroupBox.Size = new System.Drawing.Size(70, 136);
			  this.LED1GroupBox.TabIndex = 11;
			  this.LED1GroupBox.TabStop = false;
			  // 
			  // MotorOnLed
			  // 
			  this.MotorOnLed.Checked = false;
			  this.MotorOnLed.Location = new System.Drawing.Point(4, 16);
			  this.MotorOnLed.Name = "MotorOnLed";
			  this.MotorOnLed.OffColor = System.Drawing.Color.FromArgb(((int)(((byte)(32)))), ((int)(((byte)(32)))), ((int)(((byte)(32)))));
			  this.MotorOnLed.OnColor = System.Drawing.Color.FromArgb(((int)(((byte)(0)))), ((int)(((byte)(224)))), ((int)(((byte)(0)))));
			  this.MotorOnLed.RightToLeft = System.Windows.Forms.RightToLeft.Yes;
			  this.MotorOnLed.Size = new System.Drawing.Size(62, 12);
			  this.MotorOnLed.TabIndex = 1;
			  this.MotorOnLed.Text = "Motor On";
			  // 
			  // TrajectoryLed
			  // 
			  this.TrajectoryLed.Checked = false;
			  this.TrajectoryLed.Location = new System.Drawing.Point(4, 40);
			  this.TrajectoryLed.Name = "TrajectoryLed";
			  this.TrajectoryLed.OffColor = System.Drawing.Color.FromArgb(((int)(((byte)(32)))), ((int)(((byte)(32)))), ((int)(((byte)(32)))));
			  this.TrajectoryLed.OnColor = System.Drawing.Color.FromArgb(((int)(((byte)(0)))), ((int)(((byte)(224)))), ((int)(((byte)(0)))));
			  this.TrajectoryLed.RightToLeft = System.Windows.Forms.RightToLeft.Yes;
			  this.TrajectoryLed.Size = new System.Drawing.Size(62, 12);
			  this.TrajectoryLed.TabIndex = 2;
			  this.TrajectoryLed.Text = "Traj Cmp";
			  // 
			  // AtTargetLed
			  // 
			  this.AtTargetLed.Checked = false;
			  this.AtTargetLed.Location = new System.Drawing.Point(4, 64);
			  this.AtTargetLed.Name = "AtTargetLed";
			  this.AtTargetLed.OffColor = System.Drawing.Color.FromArgb(((int)(((byte)(32)))), ((int)(((byte)(32)))), ((int)(((byte)(32)))));
			  this.AtTargetLed.OnColor = System.Drawing.Color.FromArgb(((int)(((byte)(0)))), ((int)(((byte)(224)))), ((int)(((byte)(0)))));
			  this.AtTargetLed.RightToLeft = System.Windows.Forms.RightToLeft.Yes;
			  this.AtTargetLed.Size = new System.Drawing.Size(62, 12);
			  this.AtTargetLed.TabIndex = 10;
			  this.AtTargetLed.Text = "At Target";
			  // 
			  // DirectionLed
			  // 
			  this.DirectionLed.Checked = false;
			  this.DirectionLed.Location = new System.Drawing.Point(4, 88);
			  this.DirectionLed.Name = "DirectionLed";
			  this.DirectionLed.OffColor = System.Drawing.Color.FromArgb(((int)(((byte)(32)))), ((int)(((byte)(32)))), ((int)(((byte)(32)))));
			  this.DirectionLed.OnColor = System.Drawing.Color.FromArgb(((int)(((byte)(224)))), ((int)(((byte)(224)))), ((int)(((byte)(0)))));
			  this.DirectionLed.RightToLeft = System.Windows.Forms.RightToLeft.Yes;
			  this.DirectionLed.Size = new System.Drawing.Size(62, 12);
			  this.DirectionLed.TabIndex = 3;
			  this.DirectionLed.Text = "Dir -";
			  // 
			  // ErrorLed
			  // 
			  this.ErrorLed.Checked = false;
			  this.ErrorLed.Location = new System.Drawing.Point(4, 112);
			  this.ErrorLed.Name = "ErrorLed";
			  this.ErrorLed.OffColor = System.Drawing.Color.FromArgb(((int)(((byte)(32)))), ((int)(((byte)(32)))), ((int)(((byte)(32)))));
			  this.ErrorLed.OnColor = System.Drawing.Color.FromArgb(((int)(((byte)(224)))), ((int)(((byte)(0)))), ((int)(((byte)(0)))));
			  this.ErrorLed.RightToLeft = System.Windows.Forms.RightToLeft.Yes;
			  this.ErrorLed.Size = new System.Drawing.Size(62, 12);
			  this.ErrorLed.TabIndex = 6;
			  this.ErrorLed.Text = "Error";
			  // 
			  // IndexLed
			  // 
			  this.IndexLed.Checked = false;
			  this.IndexLed.Location = new System.Drawing.Point(4, 88);
			  this.IndexLed.Name = "IndexLed";
			  this.IndexLed.OffColor = System.Drawing.Color.FromArgb(((int)(((byte)(32)))), ((int)(((byte)(32)))), ((int)(((byte)(32)))));
			  this.IndexLed.OnColor = System.Drawing.Color.FromArgb(((int)(((byte)(224)))), ((int)(((byte)(224)))), ((int)(((byte)(0)))));
			  this.IndexLed.RightToLeft = System.Windows.Forms.RightToLeft.Yes;
			  this.IndexLed.Size = new System.Drawing.Size(62, 12);
			  this.IndexLed.TabIndex = 5;
			  this.IndexLed.Text = "Index";
			  // 
			  // CHomeLed
			  // 
			  this.CHomeLed.Checked = false;
			  this.CHomeLed.Location = new System.Drawing.Point(4, 64);
			  this.CHomeLed.Name = "CHomeLed";
			  this.CHomeLed.OffColor = System.Drawing.Color.FromArgb(((int)(((byte)(32)))), ((int)(((byte)(32)))), ((int)(((byte)(32)))));
			  this.CHomeLed.OnColor = System.Drawing.Color.FromArgb(((int)(((byte)(224)))), ((int)(((byte)(0)))), ((int)(((byte)(0)))));
			  this.CHomeLed.RightToLeft = System.Windows.Forms.RightToLeft.Yes;
			  this.CHomeLed.Size = new System.Drawing.Size(62, 12);
			  this.CHomeLed.TabIndex = 4;
			  this.CHomeLed.Text = "C. Home";
			  // 
			  // LED2GoupBox
			  // 
			  this.LED2GoupBox.Controls.Add(this.PLimitLed);
			  this.LED2GoupBox.Controls.Add(this.MLimitLed);
			  this.LED2GoupBox.Controls.Add(this.CHomeLed);
			  this.LED2GoupBox.Controls.Add(this.IndexLed);
			  this.LED2GoupBox.Controls.Add(this.AmpFaultLed);
			  this.LED2GoupBox.FlatStyle = System.Windows.Forms.FlatStyle.System;
			  this.LED2GoupBox.Location = new System.Drawing.Point(312, 8);
			  this.LED2GoupBox.Name = "LED2GoupBox";
			  this.LED2GoupBox.Size = new System.Drawing.Size(70, 136);
			  this.LED2GoupBox.TabIndex = 12;
			  this.LED2GoupBox.TabStop = false;
			  // 
			  // PLimitLed
			  // 
			  this.PLimitLed.Checked = false;
			  this.PLimitLed.Location = new System.Drawing.Point(4, 17);
			  this.PLimitLed.Name = "PLimitLed";
			  this.PLimitLed.OffColor = System.Drawing.Color.FromArgb(((int)(((byte)(32)))), ((int)(((byte)(32)))), ((int)(((byte)(32)))));
			  this.PLimitLed.OnColor = System.Drawing.Color.FromArgb(((int)(((byte)(224)))), ((int)(((byte)(0)))), ((int)(((byte)(0)))));
			  this.PLimitLed.RightToLeft = System.Windows.Forms.RightToLeft.Yes;
			  this.PLimitLed.Size = new System.Drawing.Size(62, 12);
			  this.PLimitLed.TabIndex = 7;
			  this.PLimitLed.Text = "+ Limit";
			  // 
			  // MLimitLed
			  // 
			  this.MLimitLed.Checked = false;
			  this.MLimitLed.Location = new System.Drawing.Point(4, 40);
			  this.MLimitLed.Name = "MLimitLed";
			  this.MLimitLed.OffColor = System.Drawing.Color.FromArgb(((int)(((byte)(32)))), ((int)(((byte)(32)))), ((int)(((byte)(32)))));
			  this.MLimitLed.OnColor = System.Drawing.Color.FromArgb(((int)(((byte)(224)))), ((int)(((byte)(0)))), ((int)(((byte)(0)))));
			  this.MLimitLed.RightToLeft = System.Windows.Forms.RightToLeft.Yes;
			  this.MLimitLed.Size = new System.Drawing.Size(62, 12);
			  this.MLimitLed.TabIndex = 8;
			  this.MLimitLed.Text = "- Limit";
			  // 
			  // AmpFaultLed
			  // 
			  this.AmpFaultLed.Checked = false;
			  this.AmpFaultLed.Location = new System.Drawing.Point(4, 112);
			  this.AmpFaultLed.Name = "AmpFaultLed";
			  this.AmpFaultLed.OffColor = System.Drawing.Color.FromArgb(((int)(((byte)(32)))), ((int)(((byte)(32)))), ((int)(((byte)(32)))));
			  this.AmpFaultLed.OnColor = System.Drawing.Color.FromArgb(((int)(((byte)(224)))), ((int)(((byte)(0)))), ((int)(((byte)(0)))));
			  this.AmpFaultLed.RightToLeft = System.Windows.Forms.RightToLeft.Yes;
			  this.AmpFaultLed.Size = new System.Drawing.Size(62, 12);
			  this.AmpFaultLed.TabIndex = 9;
			  this.AmpFaultLed.Text = "Fault";
			  // 
			  // MainForm
			  // 
			  this.AutoScaleBaseSize = new System.Drawing.Size(5, 13);
			  this.ClientSize = new System.Drawing.Size(392, 271);
			  this.Controls.Add(this.LED2GoupBox);
			  this.Controls.Add(this.LED1GroupBox);
			  this.Controls.Add(this.ZeroButton);
			  this.Controls.Add(this.HomeButton);
			  this.Controls.Add(this.AbortButton);
			  this.Controls.Add(this.StopButton);
			  this.Controls.Add(this.MoveMButton);
			  this.Controls.Add(this.MovePButton);
			  this.Controls.Add(this.AxisGroupBox);
			  this.Controls.Add(this.MoveGroupBox);
			  this.Controls.Add(this.OffButton);
			  this.Controls.Add(this.OnButton);
			  this.Controls.Add(this.ReadoutGroupBox);
			  this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedSingle;
			  this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
			  this.MaximizeBox = false;
			  this.Menu = this.mainMenu1;
			  this.Name = "MainForm";
			  this.Text = "Motion Control API C# Demo";
			  this.Load += new System.EventHandler(this.MainForm_Load);
			  this.Closed += new System.EventHandler(this.MainForm_Closed);
			  this.ReadoutGroupBox.ResumeLayout(false);
			  ((System.ComponentModel.ISupportInitialize)(this.UpdateTimer)).EndInit();
			  this.MoveGroupBox.ResumeLayout(false);
			  this.MoveGroupBox.PerformLayout();
			  this.AxisGroupBox.ResumeLayout(false);
			  this.LED1GroupBox.ResumeLayout(false);
			  this.LED2GoupBox.ResumeLayout(false);
			  this.ResumeLayout(false);
		  }
		#endregion

		  /// <summary>
		  /// Windows Forms runs its UI thread in a single-threaded apartment, which dialogs and
		  /// OLE-based controls need.
		  /// </summary>
		  [STAThread]
		  static void Main()
		  {
			  Application.EnableVisualStyles();
			  Application.DoEvents();
			  Application.Run(new MainForm());
		  }

		  private void MainForm_Load(object sender, System.EventArgs e)
		  {
			  /* Internal variables */
			  StringBuilder MyBuf = new StringBuilder(128);


			  /* Restore last configuration */
			  GetPrivateProfileString( "Settings", "ControllerID", "0", MyBuf, MyBuf.Capacity, "csdemo.ini" ); 
			  // The stored text is parsed as a base-10 number; "0" is used when the key or the
			  // file is missing.
			  current_id = Convert.ToInt16(MyBuf.ToString(), 10);
			  GetPrivateProfileString( "Settings", "Axis", "1", MyBuf, MyBuf.Capacity, "csdemo.ini" ); 
			  Axis = Convert.ToInt16(MyBuf.ToString(), 10);
			  GetPrivateProfileString( "Settings", "Distance", "1000", MyBuf, MyBuf.Capacity, "csdemo.ini" ); 
			  TravelTextBox.Text = MyBuf.ToString();
			  // Only "absolute" and "cycle" are matched exactly; any other value leaves Relative
			  // checked.
			  GetPrivateProfileString( "Settings", "Mode", "relative", MyBuf, MyBuf.Capacity, "csdemo.ini" ); 
			  if (MyBuf.ToString() == "absolute")
				  AbsoluteRadioButton.Checked = true;
			  else if (MyBuf.ToString() == "cycle")
				  CycleRadioButton.Checked = true;
			  // MainForm_Closed writes "1" or "0" here. This only sets the menu check;
			  // OpenController acts on it.
			  GetPrivateProfileString( "Settings", "AutoInit", "0", MyBuf, MyBuf.Capacity, "csdemo.ini" ); 
			  if (MyBuf.ToString() == "1")
				  menuSetupAutoInit.Checked = true;


			  /* Open the Controller */
			  Controller = new Mcapi();
			  short id = current_id;
			  // The first attempt uses the saved ID (0 without csdemo.ini). After a failure, the
			  // selection dialog opens on the last ID tried and loops until an open succeeds or the
			  // user cancels.
			  while (OpenController(id) != Mcapi.Error.ERROR_SUCCESS)
			  {
				  // A negative return from the dialog ends the program; otherwise id holds the new
				  // choice for the next OpenController attempt.
				  if ((id = Mcdlg.SelectController(this.Handle, id, Mcdlg.SCF_DEFAULT, null)) < 0)
				  {
					  Close();
					  Application.Exit();
					  return;
				  }
			  }
		  }

		  /// <summary>
		  /// Runs on the UI thread because SynchronizingObject is the form. With no Interval set, a
		  /// System.Timers.Timer fires every 100 ms.
		  /// </summary>
		  private void UpdateTimer_Elapsed(object sender, System.Timers.ElapsedEventArgs e)
		  {
			  // An axis change, controller change, scaling or motor-on reopens the axis, which
			  // refreshes the readout precision and operating mode.
			  if (Axis != OldAxis)
			  {
				  OldAxis = Axis;
				  format = OpenAxis();
			  }

			  // One variable serves all four reads, and each Get call overwrites it before it is
			  // formatted. With format 3, a position of 12.5 shows as 12.500.
			  double readout = 0.0;
			  Controller.GetPositionEx(Axis, ref readout);
			  ActualReadout.Text = readout.ToString("F" + format);

			  Controller.GetOptimalEx(Axis, ref readout);
			  OptimalReadout.Text = readout.ToString("F" + format);

			  Controller.GetTargetEx(Axis, ref readout);
			  TargetReadout.Text = readout.ToString("F" + format);

			  Controller.GetFollowingError(Axis, ref readout);
			  FollowingErrorReadout.Text = readout.ToString("F" + format);

			  /* Update status fields */
			  Mcapi.StatusEx status = new Mcapi.StatusEx();
			  // cbSize must hold the struct size before the call, as for the other extended
			  // structs in this file.
			  status.cbSize = Marshal.SizeOf(status);
			  Controller.GetStatusEx(Axis, ref status);
			  bool On = Controller.DecodeStatusEx( ref status, Mcapi.StatusBit.SB_AXIS_ON );
			  bool Err = Controller.DecodeStatusEx( ref status, Mcapi.StatusBit.SB_FATAL_FOLLOW );

			  /* Update buttons */
			  OffButton.Enabled = On && !Err;
			  // Move, Stop, Home, Abort and Off are enabled only while the axis is on with no
			  // fatal following error; On and Zero are never disabled here.
			  MovePButton.Enabled = On && !Err;
			  MoveMButton.Enabled = On && !Err;
			  StopButton.Enabled = On && !Err;
			  HomeButton.Enabled = On && !Err;
			  AbortButton.Enabled = On && !Err;


			  /* Update LEDs */
			  MotorOnLed.Checked = On;
			  // Each status bit drives one LED. OpenAxis switches IndexLed's caption between Index
			  // and Home according to motor type.
			  TrajectoryLed.Checked = Controller.DecodeStatusEx( ref status, Mcapi.StatusBit.SB_IN_POSITION );
			  AtTargetLed.Checked = Controller.DecodeStatusEx( ref status, Mcapi.StatusBit.OP_AT_TARGET );
			  DirectionLed.Checked = Controller.DecodeStatusEx( ref status, Mcapi.StatusBit.SB_DIR );
			  ErrorLed.Checked = Controller.DecodeStatusEx( ref status, Mcapi.StatusBit.SB_FATAL_FOLLOW );
			  PLimitLed.Checked = Controller.DecodeStatusEx( ref status, Mcapi.StatusBit.SB_PLIM );
			  MLimitLed.Checked = Controller.DecodeStatusEx( ref status, Mcapi.StatusBit.SB_MLIM );
			  CHomeLed.Checked = Controller.DecodeStatusEx( ref status, Mcapi.StatusBit.SB_HOME );
			  IndexLed.Checked = Controller.DecodeStatusEx( ref status, Mcapi.StatusBit.SB_INDEXER );
			  AmpFaultLed.Checked = Controller.DecodeStatusEx( ref status, Mcapi.StatusBit.SB_AMPFAULT );

			  // A cycle advances only while the axis is on and error-free; any other state cancels
			  // it.
			  if (On && !Err)
			  {
				  // IsStopped is polled every tick, so the next leg starts on the first tick after
				  // the previous move ends.
				  if ((Cycling != 0) && Controller.IsStopped(Axis, 0.0))
				  {
					  /* Start next cycle */
					  EventArgs args = new EventArgs();
					  // Cycling 1 means the last move was positive, so the negative move runs
					  // next; each move handler sets the sign again.
					  if (Cycling == 1)
						  MoveMButton_Click(this, args);
					  else
						  MovePButton_Click(this, args);
				  }
			  }
			  else /* abort cycle */
				  Cycling = 0;
		  }

		  /// <summary>
		  /// Opens id with auto-init and reset, rejects a controller without axes, then fills the
		  /// axis combo box. It returns ERROR_SUCCESS only when all of this succeeds, and the retry
		  /// loops in MainForm_Load and menuSetupController_Click depend on that.
		  /// </summary>
		  private Mcapi.Error OpenController (short id)
		  {
			  /* Internal variables */
			  Mcapi.Error error;
			  Mcapi.ParamEx config = new Mcapi.ParamEx();
			  
			  if ((error = Controller.Open(id, Mcapi.OpenMode.OP_AUTO_INIT | Mcapi.OpenMode.OP_RESET, null )) != Mcapi.Error.ERROR_SUCCESS)
			  {
				  StringBuilder Buf = new StringBuilder(128);
				  // Turns the error code into text for the message box.
				  Controller.TranslateErrorEx(error, Buf, Buf.Capacity);
				  MessageBox.Show("Unable to open controller for the following reason:\n\nID " + id + " " + Buf, 
					  "C# Demo", MessageBoxButtons.OK, MessageBoxIcon.Warning);
				  return error;
			  }

			  /* Verify system not empty (sstarted w/o motor modules installed) */
			  config.cbSize = Marshal.SizeOf(config);		// always initialize cbSize
			  Controller.GetConfigurationEx(ref config);

			  // A controller with no axes is closed again and reported as ERROR_INVALID_STATE, so
			  // the callers' loops treat it as a failed open.
			  if (config.NumberAxes == 0)
			  {
				  MessageBox.Show("No motor modules are installed on this controller. C# Demo\nrequires that at least one servo or stepper module be installed.", 
					  "C# Demo", MessageBoxButtons.OK, MessageBoxIcon.Warning);
				  Controller.Close();
				  return Mcapi.Error.ERROR_INVALID_STATE;
			  }

			  // Set only after a usable open, so a failed try keeps the previous ID for saving.
			  current_id = id;

			  /* Restore user favorite settings */
			  if (menuSetupAutoInit.Checked)
				  Mcdlg.RestoreAxis(Controller, 0 /*all*/, Mcdlg.RDF_AUTO_INIT | Mcdlg.RDF_AXIS_SETTINGS, null );

			  // A saved axis beyond this controller's count falls back to axis 1.
			  if (Axis > config.NumberAxes)
				  Axis = 1;

			  // Each item reads " i    module description". Setting SelectedIndex raises
			  // SelectedIndexChanged, which sets Axis from the index and clears Cycling.
			  AxisComboBox.Items.Clear();
			  for (short i = 1; i <= config.NumberAxes; i++)
			  {
				  Mcapi.AxisConfig axis = new Mcapi.AxisConfig();
				  axis.cbSize = Marshal.SizeOf(axis);
				  Controller.GetAxisConfiguration(i, ref axis );

				  StringBuilder Buf = new StringBuilder(32);
				  Mcdlg.ModuleDescEx(axis.ModuleType, Mcdlg.MDF_MATCH, Buf, Buf.Capacity);
				  AxisComboBox.Items.Add(" " + i + "    " + Buf);

				  if (Axis == i)
					  AxisComboBox.SelectedIndex = i-1;
			  }

			  return Mcapi.Error.ERROR_SUCCESS;
		  }


		  /// <summary>
		  /// Reads the motor type and input mode to set the Index LED caption, forces position
		  /// mode, and returns the readout decimals. Returns 0 when the controller handle is not
		  /// positive.
		  /// </summary>
		  private int OpenAxis()
		  {
			  if (Controller.Handle > 0)
			  {
				  /* Check Stepper Mode */
				  Mcapi.AxisConfig axis = new Mcapi.AxisConfig();
				  axis.cbSize = Marshal.SizeOf(axis);
				  Controller.GetAxisConfiguration(Axis, ref axis);

				  if (axis.MotorType == Mcapi.MotorType.ST_CLOSED_LOOP)
				  {
					  IndexLed.Text = "Index";
					  open_loop_stepper = false;
				  }
				  else	/* open loop stepper or servo */
				  {
					  Mcapi.InputMode input = Mcapi.InputMode.IN_STEP_DIR;
					  IndexLed.Text = "Home";
					  Controller.GetModuleInputMode(Axis, ref input );
					  open_loop_stepper = (input == Mcapi.InputMode.IN_STEP_DIR);
				  }

				  /* Set operating mode */
				  Mcapi.OperatingMode mode = Mcapi.OperatingMode.OM_POSITION;

				  // Position mode is set only when the axis reports a different mode.
				  Controller.GetOperatingMode(Axis, ref mode );
				  if (mode != Mcapi.OperatingMode.OM_POSITION)
					  Controller.SetOperatingMode(Axis, 0 /* default params */, Mcapi.OperatingMode.OM_POSITION );

				  /* Get scaling for readout format */
                  Mcapi.Scaling scaling = new Mcapi.Scaling();
				  Controller.GetScale(Axis, ref scaling);
				  // The decimal count is the rounded log10 of the scale magnitude. A scale of 1000
				  // gives 3 (format F3), 500 gives log10 2.699, rounded to 3, and 1 gives 0.
				  return Convert.ToInt32(Math.Log10(Math.Abs(scaling.Scale)));
			  }
			  return 0;
		  }

		  private void OnButton_Click(object sender, System.EventArgs e)
		  {
			  Controller.EnableAxis(Axis, true);
			  Cycling = 0;
			  // Forces OpenAxis on the next tick, so operating mode and format are refreshed after
			  // the axis is enabled.
			  OldAxis = -1; 
		  }

		  private void OffButton_Click(object sender, System.EventArgs e)
		  {
			  Controller.EnableAxis(Axis, false);
			  Cycling = 0;
		  }

		  private void StopButton_Click(object sender, System.EventArgs e)
		  {
			  Controller.Stop(Axis);
			  Cycling = 0;
		  }

		  private void AbortButton_Click(object sender, System.EventArgs e)
		  {
			  Controller.Abort(Axis);
			  Cycling = 0;
		  }

		  private void HomeButton_Click(object sender, System.EventArgs e)
		  {
			  Controller.GoHome(Axis);
			  Cycling = 0;
		  }

		  private void ZeroButton_Click(object sender, System.EventArgs e)
		  {
			  Controller.SetPosition(Axis, (double)0.0 );
			  Cycling = 0;
		  }

		  private void MovePButton_Click(object sender, System.EventArgs e)
		  {
			  // Parsed from the text box on each click. In absolute mode the value is the target
			  // position; otherwise it is the distance to move.
			  double travel = Convert.ToDouble (TravelTextBox.Text);
			  if (AbsoluteRadioButton.Checked)
				  Controller.MoveAbsolute(Axis, travel );
			  else
			  {
				  Controller.MoveRelative(Axis, travel );
			  }
			  // Cycle mode moves relative, and Cycling = 1 tells the timer the negative leg comes
			  // next.
			  if (CycleRadioButton.Checked)
				  Cycling = 1;
		  }

		  private void MoveMButton_Click(object sender, System.EventArgs e)
		  {
			  // The value is negated: absolute mode goes to minus the value, relative mode moves
			  // back by it.
			  double travel = Convert.ToDouble (TravelTextBox.Text) * -1;
			  if (AbsoluteRadioButton.Checked)
			  {
				  Controller.MoveAbsolute(Axis, travel );
			  }
			  else /* Relative */
			  {
				  Controller.MoveRelative(Axis, travel );
				  // Cycling is set only on the relative path. Cycle and Absolute are exclusive
				  // radio buttons, so cycle moves always pass through here.
				  if (CycleRadioButton.Checked)
					  Cycling = -1;
			  }
		  }

		  private void menuConfigureAxis_Click(object sender, System.EventArgs e)
		  {
			  Cycling = 0;
			  Mcdlg.ConfigureAxis( this.Handle, Controller, Axis, Mcdlg.CAF_ENABLE | Mcdlg.CAF_AUTO_INIT, null );
		  }

		  private void menuSetupScaling_Click(object sender, System.EventArgs e)
		  {
			  Mcdlg.Scaling( this.Handle, Controller, Axis, Mcdlg.CAF_ENABLE | Mcdlg.CAF_AUTO_INIT, null );
			  OldAxis = -1;    /* Force output format update */
		  }

		  private void menuSetupInfo_Click(object sender, System.EventArgs e)
		  {
			  Mcdlg.ControllerInfo( this.Handle, Controller, Mcdlg.SF_DEFAULT, null );
		  }


		  /// <summary>
		  /// Repeats the selection dialog, starting at current_id, until an open succeeds or the
		  /// dialog returns a negative ID; a negative ID ends the loop without another open.
		  /// </summary>
		  private void menuSetupController_Click(object sender, System.EventArgs e)
		  {
			  /* Internal variables */
			  short id = 0;

			  Cycling = 0;		// stop any other cycling in progress

			  /* Select and open another controller */
			  do
				  id = Mcdlg.SelectController(this.Handle, current_id, Mcdlg.SCF_DEFAULT, null);
			  while ((id >= 0) && (OpenController(id) != Mcapi.Error.ERROR_SUCCESS));
			  OldAxis = -1;    /* Force output format update */
		  }

		  private void menuSetupReset_Click(object sender, System.EventArgs e)
		  {
			  Cycling = 0;
			  // With auto-init on, all axes are restored right after the reset, as OpenController
			  // does after an open.
			  Controller.Reset(0 /* CPU + Modules */ );
			  if (menuSetupAutoInit.Checked)
				  Mcdlg.RestoreAxis(Controller, 0 /*all*/, Mcdlg.RDF_AUTO_INIT | Mcdlg.RDF_AXIS_SETTINGS, null );
		  }

		  private void menuSetupExit_Click(object sender, System.EventArgs e)
		  {
			  Close();
			  Application.Exit();
		  }

		  private void menuHelpAbout_Click(object sender, System.EventArgs e)
		  {
			  Mcdlg.AboutBox( this.Handle, "About C# Demo", 0 );
	      }

		  private void AxisComboBox_SelectedIndexChanged(object sender, System.EventArgs e)
		  {
			  Cycling = 0;		// stop any cycle in progress
              // The combo box index is zero-based and axes are one-based. The timer sees Axis
              // differ from OldAxis and calls OpenAxis on its next tick.
              Axis = Convert.ToInt16(AxisComboBox.SelectedIndex + 1);
		  }

		  private void menuSetupInitialize_Click(object sender, System.EventArgs e)
		  {
			  Cycling = 0;
			  Mcdlg.RestoreAxis(Controller, 0 /*all*/, Mcdlg.RDF_AUTO_INIT | Mcdlg.RDF_AXIS_SETTINGS, null );			  
		  }

		  private void menuSetupAutoInit_Click(object sender, System.EventArgs e)
		  {
			  // Turning the option on restores all axes at once. Turning it off only affects later
			  // opens and resets, and the value saved on close.
			  menuSetupAutoInit.Checked = !menuSetupAutoInit.Checked;
			  if (menuSetupAutoInit.Checked)
			  {
  				  Cycling = 0;
 				  Mcdlg.RestoreAxis(Controller, 0 /*all*/, Mcdlg.RDF_AUTO_INIT | Mcdlg.RDF_AXIS_SETTINGS, null );			  
			  }
		  }

		  private void menuItem6_Click(object sender, System.EventArgs e)
		  {
			  Cycling = 0;
			  // Axis 0 stands for all axes, saved with their settings to flash.
			  Mcdlg.SaveAxis(Controller, 0 /*all*/, Mcdlg.SDF_FLASH | Mcdlg.SDF_AXIS_SETTINGS, null );
		  }

		  /// <summary>
		  /// Writes the same keys and words that MainForm_Load reads, so the next start restores
		  /// controller, axis, distance, mode and auto-init.
		  /// </summary>
		  private void MainForm_Closed(object sender, System.EventArgs e)
		  {
			  /* Save user settings */
			  WritePrivateProfileString( "Settings", "ControllerID", current_id.ToString(), "csdemo.ini" );
			  WritePrivateProfileString( "Settings", "Axis", Axis.ToString(), "csdemo.ini" );
			  WritePrivateProfileString( "Settings", "Distance", TravelTextBox.Text, "csdemo.ini" );
			  if (AbsoluteRadioButton.Checked)
				  WritePrivateProfileString( "Settings", "Mode", "absolute", "csdemo.ini" );
			  else if (CycleRadioButton.Checked)
				  WritePrivateProfileString( "Settings", "Mode", "cycle", "csdemo.ini" );
			  else
				  WritePrivateProfileString( "Settings", "Mode", "relative", "csdemo.ini" );
  			  if (menuSetupAutoInit.Checked)
				  WritePrivateProfileString( "Settings", "AutoInit", "1", "csdemo.ini" ); 
			  else
				  WritePrivateProfileString( "Settings", "AutoInit", "0", "csdemo.ini" ); 
		  }

	}
}
