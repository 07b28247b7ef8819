/*
 * Drives the valve outputs of the first MP401 in deviceList from one window, both by hand and in a
 * batch mode that reacts to GetDI(0). The constructor builds deviceList and used_DeviceList
 * through LoadDevice and clears the outputs. The status button then starts or stops a worker
 * thread running StartToRun_DI. The valve button toggles output 0 only while that thread is
 * absent. The worker and the UI thread share wasteTimeForEachRun, the first device's dOutStates,
 * the stop event and the startToRun_DI field, which the worker clears as its last step so that
 * stopping code can poll for it.
 */
using System;
using System.Runtime.InteropServices;
using System.Threading;
using System.Drawing;
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows.Forms;
using DevExpress.XtraBars;
using DevExpress.XtraEditors;

namespace SolventRecycler
{
	public class MainForm : System.Windows.Forms.Form
    {
        //-----------------------------------------------------

        System.Windows.Forms.Label label_WasteTimeForEachRun; private System.Windows.Forms.Button button_StatusToAction;
        DevExpress.XtraEditors.ComboBoxEdit comboBoxEdit_WasteTimeForEachRun;
        private System.Windows.Forms.Button button_ValveState;
        /// <summary>
        /// Kernel32 Beep blocks the calling thread for its duration, and in this form it is called
        /// only from the worker thread.
        /// </summary>
        [DllImport("Kernel32.dll")] public static extern bool Beep(int Freq, int Duration);
        //-----------------------------------------------------

        /// <summary>
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.Container components = null;

        /// <summary>
        /// Run time in minutes, default 60. The UI thread writes it once the combo box value passes
        /// validation, and the worker reads it on every pass, so a change applies to a run already
        /// in progress.
        /// </summary>
        public int wasteTimeForEachRun = 60;

        public DeviceList deviceList = null;
        public Used_DeviceList used_DeviceList = null;
        /// <summary>
        /// Created unset in the constructor. LoadDevice sets it and returns at once when it is
        /// already set, and UnLoadDevice resets it so that a later LoadDevice builds the lists
        /// again.
        /// </summary>
        public ManualResetEvent devicesLoaded = null;

        /// <summary>
        /// Set means the worker may keep looping, and reset asks it to stop. The worker tests it
        /// without waiting at the top of each pass, and a pass that sends a waste pulse lasts about
        /// 1.4 seconds of sleeps and beep.
        /// </summary>
        public ManualResetEvent isNotAskedToStop_StartToRun_DI = new ManualResetEvent(true);
        /// <summary>
        /// Non-null exactly while batch mode runs: assigned by the status button before the thread
        /// starts, and set back to null by StartToRun_DI as it returns.
        /// </summary>
        public Thread startToRun_DI = null;

        public MainForm() {
            //
            // Required for Windows Form Designer support
            //
            InitializeComponent();
            //--------------------------------------
            //--------------------------------------
            devicesLoaded = new ManualResetEvent(false);
            deviceList = new DeviceList(this);
            used_DeviceList = new SolventRecycler.Used_DeviceList(this);
            //--------------------------------------

            //--------------------------------------
            if (!devicesLoaded.WaitOne(0, true)) {                
                // The event was just created unset, so this always calls LoadDevice, and any
                // message boxes appear before the form is shown.
                LoadDevice();
            }
            //--------------------------------------
        }

		/// <summary>
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose( bool disposing )
		{
			// disposing is true for an explicit Dispose and false from the finalizer, where other
			// managed objects must not be touched.
			if( disposing )
			{
				if (components != null) 
				{
					components.Dispose();
				}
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
			System.Resources.ResourceManager resources = new System.Resources.ResourceManager(typeof(MainForm));
            this.label_WasteTimeForEachRun = new System.Windows.Forms.Label();
            this.button_StatusToAction = new System.Windows.Forms.Button();
            this.comboBoxEdit_WasteTimeForEachRun = new DevExpress.XtraEditors.ComboBoxEdit();
            this.button_ValveState = new System.Windows.Forms.Button();
            ((System.ComponentModel.ISupportInitialize)(this.comboBoxEdit_WasteTimeForEachRun.Properties)).BeginInit();
            this.SuspendLayout();
            // 
            // label_WasteTimeForEachRun
            // 
            this.label_WasteTimeForEachRun.Location = new System.Drawing.Point(16, 0);
            this.label_WasteTimeForEachRun.Name = "label_WasteTimeForEachRun";
            this.label_WasteTimeForEachRun.Size = new System.Drawing.Size(200, 23);
            this.label_WasteTimeForEachRun.TabIndex = 0;
            this.label_WasteTimeForEachRun.Text = "RunTime(Minutes)";
            // 
            // button_StatusToAction
            // 
            this.button_StatusToAction.Font = new System.Drawing.Font("Arial", 12F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Pixel, ((byte)(0)));
            this.button_StatusToAction.Location = new System.Drawing.Point(16, 32);
            this.button_StatusToAction.Name = "button_StatusToAction";
            this.button_StatusToAction.Size = new System.Drawing.Size(640, 24);
            this.button_StatusToAction.TabIndex = 2;
            this.button_StatusToAction.Text = "Status To Action";
            this.button_StatusToAction.Click += new System.EventHandler(this.button_StatusToAction_Click);
            // 
            // comboBoxEdit_WasteTimeForEachRun
            // 
            this.comboBoxEdit_WasteTimeForEachRun.CausesValidation = false;
            this.comboBoxEdit_WasteTimeForEachRun.EditValue = "WasteTimeForEachRun";
            this.comboBoxEdit_WasteTimeForEachRun.Location = new System.Drawing.Point(240, 0);
            this.comboBoxEdit_WasteTimeForEachRun.Name = "comboBoxEdit_WasteTimeForEachRun";
            this.comboBoxEdit_WasteTimeForEachRun.Properties.Buttons.AddRange(new DevExpress.XtraEditors.Controls.EditorButton[] {
            new DevExpress.XtraEditors.Controls.EditorButton(DevExpress.XtraEditors.Controls.ButtonPredefines.DropDown)});
            this.comboBoxEdit_WasteTimeForEachRun.Size = new System.Drawing.Size(56, 21);
            this.comboBoxEdit_WasteTimeForEachRun.TabIndex = 3;
            this.comboBoxEdit_WasteTimeForEachRun.ToolTip = "WasteTime = Each Run Time";
            this.comboBoxEdit_WasteTimeForEachRun.SelectedValueChanged += new System.EventHandler(this.comboBoxEdit_WasteTimeForEachRun_SelectedValueChanged);
            this.comboBoxEdit_WasteTimeForEachRun.Validating += new System.ComponentModel.CancelEventHandler(this.comboBoxEdit_WasteTimeForEachRun_Validating);
            this.comboBoxEdit_WasteTimeForEachRun.Validated += new System.EventHandler(this.comboBoxEdit_WasteTimeForEachRun_Validated);
            this.comboBoxEdit_WasteTimeForEachRun.KeyUp += new System.Windows.Forms.KeyEventHandler(this.comboBoxEdit_WasteTimeForEachRun_KeyUp);
            // 
            // button_ValveState
            // 
            this.button_ValveState.Font = new System.Drawing.Font("Arial", 12F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Pixel, ((byte)(0)));
            this.button_ValveState.Location = new System.Drawing.Point(16, 64);
            this.button_ValveState.Name = "button_ValveState";
            this.button_ValveState.Size = new System.Drawing.Size(640, 23);
            this.button_ValveState.TabIndex = 7;
            this.button_ValveState.Text = "Valve State = ";
            this.button_ValveState.Click += new System.EventHandler(this.button_ValveState_Click);
            // 
            // MainForm
            // 
            this.AutoScaleBaseSize = new System.Drawing.Size(6, 14);
            this.ClientSize = new System.Drawing.Size(672, 102);
            this.Controls.Add(this.button_ValveState);
            this.Controls.Add(this.comboBoxEdit_WasteTimeForEachRun);
            this.Controls.Add(this.button_StatusToAction);
            this.Controls.Add(this.label_WasteTimeForEachRun);
            this.Font = new System.Drawing.Font("Arial", 9F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Pixel, ((byte)(0)));
            this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
            this.Name = "MainForm";
            this.Text = "Solvent Recycler";
            this.Closing += new System.ComponentModel.CancelEventHandler(this.MainForm_Closing);
            this.Load += new System.EventHandler(this.MainForm_Load);
            ((System.ComponentModel.ISupportInitialize)(this.comboBoxEdit_WasteTimeForEachRun.Properties)).EndInit();
            this.ResumeLayout(false);

		}
		#endregion

		/// <summary>
		/// The main entry point for the application.
		/// </summary>
		[STAThread]

		static void Main() 
		{
			// Runs the message loop on this STA thread until the form closes.
			Application.Run(new MainForm());
		}
        /// <summary>
        /// Fills the choices with 1 to 10 and then 10 to 180 in steps of 10, so 10 appears twice
        /// and the list has 28 entries. Typed values up to 1800 are also accepted by the Validating
        /// handler.
        /// </summary>
        private void MainForm_Load(object sender, System.EventArgs e) {
            //---------------------------------------
            comboBoxEdit_WasteTimeForEachRun.Properties.Items.Clear();
            for (int i = 1; i <= 10; i += 1) {                
                comboBoxEdit_WasteTimeForEachRun.Properties.Items.Add(i);
            }
            for (int i = 1; i <= 18; i += 1) {
                comboBoxEdit_WasteTimeForEachRun.Properties.Items.Add(i*10);
            }
            comboBoxEdit_WasteTimeForEachRun.EditValue = wasteTimeForEachRun;
            //---------------------------------------
        }

        /// <summary>
        /// Probes interface positions 0 to 11 and records a Used_Device for each one that
        /// MP401.ExistanceAndAvailable accepts. It then creates one MP401 per record in the same
        /// order, so deviceList[i] pairs with used_DeviceList[i]. devicesLoaded is set before the
        /// checks below, so after a failed load a later call returns true without probing again.
        /// </summary>
        public bool LoadDevice() {
            //--------------------------------------                
            if (devicesLoaded.WaitOne(0, true)) return true;
            //--------------------------------------
            used_DeviceList = new Used_DeviceList(this);
            used_DeviceList.parent = this;
            //--------------------------------------
            for (int i = 0; i < 12; i += 1)
            {
                if (MP401.ExistanceAndAvailable(i))
                {
                    Used_Device used_Device = new Used_Device(used_DeviceList, Device.enum_DeviceType.MP401, MP401.enum_SubType.ch6_24bit, true);
                    // Keeps the probed position, 0 to 11.
                    used_Device.PCInterfacePos = i;
                    used_DeviceList.Add(used_Device);
                }
            }
            //--------------------------------------
            for (int i = 0; i < used_DeviceList.Count; i += 1) {
                if (used_DeviceList[i].expectedDeviceType == Device.enum_DeviceType.MP401) {
                    MP401 mp401 = new MP401(deviceList, used_DeviceList[i]); mp401.Name = "MP401_0"; deviceList.Add(mp401);
                }
            }
            //--------------------------------------
            //--------------------------------------
            devicesLoaded.Set();
            //--------------------------------------
            //--------------------------------------
            if (used_DeviceList.Count == 0) {
                MessageBox.Show("No Device, SolventRecycler is not available"); return false;
            }
            //--------------------------------------
            //--------------------------------------
            for (int i = 0; i < used_DeviceList.Count; i += 1) {
                // Indexes deviceList by used_DeviceList's count, which holds because the loop
                // above added one device per record. A handle of -1 is reported as no device.
                if (deviceList[i].hDevice == -1) {
                    MessageBox.Show("No Device, SolventRecycler is not available"); return false;
                }
            }
            //--------------------------------------
            //--------------------------------------
            if (deviceList[0].deviceType == Device.enum_DeviceType.MP401) {
                MP401 mp401 = (MP401)deviceList[0];
                // In this file every change to dOutStates is followed by MP401_DO with the value
                // from GetDoutState_Port. That call is what reaches the outputs, and here it puts
                // them in the state the texts below call recycled.
                mp401.ClearDOutStates(mp401.dOutStates, 0);
                MP401.MP401_DO(mp401.hDevice, mp401.GetDoutState_Port(mp401.dOutStates));
                //-----------------------------------                         
                button_StatusToAction.Text = "Start Batch Wait Mode to Waste Solvent withinin RunTime(s)";                
                button_ValveState.Text = "Valve State = Solvent Recycled"; button_ValveState.BackColor = Color.LightGreen;
                //-----------------------------------                         
            }
            //--------------------------------------
            return true;
        }

        /// <summary>
        /// Disconnects each device whose runtime class name equals the MP9401, MP401 or MP411 name
        /// in enum_DeviceType. Devices of any other class are not disconnected but are still
        /// removed by Clear. The method returns true on both paths.
        /// </summary>
        public bool UnLoadDevice() {
            //-----------------------------------------
            if (devicesLoaded.Handle == new IntPtr(-1)) return true;
            //--------------------------------------
            for (int i = 0; i < deviceList.Count; i += 1)
            {
                if (deviceList[i].GetType().Name == Device.enum_DeviceType.MP9401.ToString()) {
                    MP9401 mp9401 = (MP9401)deviceList[i]; mp9401.DisConnect();
                }
                else if (deviceList[i].GetType().Name == Device.enum_DeviceType.MP401.ToString()) {
                    MP401 mp401 = (MP401)deviceList[i]; mp401.DisConnect();
                }
                else if (deviceList[i].GetType().Name == Device.enum_DeviceType.MP411.ToString()) {
                    MP411 mp411 = (MP411)deviceList[i]; mp411.DisConnect();
                }
            }
            deviceList.Clear();
            // Lets a later LoadDevice rebuild the lists instead of returning at once.
            devicesLoaded.Reset();
            //--------------------------------------
            return true;
            //--------------------------------------
        }

        /// <summary>
        /// Only a running batch mode asks for confirmation. The outputs are reset and the cards
        /// unloaded either way.
        /// </summary>
        private void MainForm_Closing(object sender, System.ComponentModel.CancelEventArgs e) {
            //------------------------------------------------
            if (deviceList.Count == 0) return;
            //------------------------------------------------
            if (startToRun_DI != null && MessageBox.Show("To Stop Program ?", "Please Confirm to stop", MessageBoxButtons.YesNo) != DialogResult.Yes) {
                // Cancelling keeps the form open and the worker running.
                e.Cancel = true;
                return;
            }
            //------------------------------------------------
            isNotAskedToStop_StartToRun_DI.Reset();
            while (startToRun_DI != null) Thread.Sleep(200);
            //------------------------------------------------
            if (deviceList[0].deviceType == Device.enum_DeviceType.MP401)
            {
                // The worker has returned by this point, so it cannot write the outputs again
                // after they are cleared here.
                MP401 mp401 = (MP401)deviceList[0];
                mp401.ClearDOutStates(mp401.dOutStates, 0);
                MP401.MP401_DO(mp401.hDevice, mp401.GetDoutState_Port(mp401.dOutStates));
            }
            //-------------
            UnLoadDevice();
            //------------------------------------------------
        }

        /// <summary>
        /// Both this handler and the selection handler validate at once, so an accepted value
        /// reaches wasteTimeForEachRun without the editor losing focus.
        /// </summary>
        private void comboBoxEdit_WasteTimeForEachRun_KeyUp(object sender, KeyEventArgs e) {
            comboBoxEdit_WasteTimeForEachRun.DoValidate();
        }
        private void comboBoxEdit_WasteTimeForEachRun_SelectedValueChanged(object sender, EventArgs e) {
            comboBoxEdit_WasteTimeForEachRun.DoValidate();
        }
        /// <summary>
        /// Cancels with a message box when EditValue does not convert to an int or lies outside 1
        /// to 1800. For example, 0 and 2000 are rejected and 1800 is accepted. A cancelled check
        /// keeps Validated from running, so the field keeps its last accepted value.
        /// </summary>
        private void comboBoxEdit_WasteTimeForEachRun_Validating(object sender, CancelEventArgs e) {
            int data = 0;
            try {
                data = Convert.ToInt32(comboBoxEdit_WasteTimeForEachRun.EditValue);
            }
            catch {
                e.Cancel = true; MessageBox.Show(" 錯誤的值 ");
                return;
            }
            if ((data < 1) || (data > 1800)) {
                e.Cancel = true; MessageBox.Show(" 過大或過小的值 ");
            }
        }        
        private void comboBoxEdit_WasteTimeForEachRun_Validated(object sender, EventArgs e) {
            wasteTimeForEachRun = Convert.ToInt32(comboBoxEdit_WasteTimeForEachRun.EditValue);
        }

        /// <summary>
        /// Polls GetDI(0) of the first device every 25 ms. A reading of 0 starts a waste run:
        /// output 0 turns on, output 1 gets a 500 ms pulse, and dtBaseline marks the start. While
        /// wasting, a nonzero reading turns output 0 off once the minutes since dtBaseline reach
        /// wasteTimeForEachRun, and otherwise only updates the remaining time. UI changes are
        /// posted with BeginInvoke because this thread does not own the controls.
        /// </summary>
        public void StartToRun_DI() {
            if (deviceList[0].deviceType == Device.enum_DeviceType.MP401) {
                //-------------------------
                MP401 mp401 = (MP401)deviceList[0];
                DateTime dtBaseline = DateTime.Now;
                // Local to this call, so each new batch mode starts in the not-wasting state.
                bool WastingSolvent = false;
                while (isNotAskedToStop_StartToRun_DI.WaitOne(0, true) == true) {
                    Thread.Sleep(25);
                    //--------------
                    TimeSpan timeSpan = DateTime.Now - dtBaseline;
                    int DI_State = mp401.GetDI(0); DI_State = mp401.GetDI(0);
                    //--------------
                    if (DI_State == 0) {
                        //--------------------
                        if (!WastingSolvent || timeSpan.TotalMinutes > 0.2f)
                        {
                            // While already wasting, a reading of 0 re-triggers only after more
                            // than 0.2 minutes (12 seconds) since dtBaseline. A held signal
                            // therefore resends the pulse and restarts the timer about every 12
                            // seconds rather than on every 25 ms pass.
                            mp401.dOutStates[0] = 1;
                            mp401.dOutStates[1] = 1;
                            MP401.MP401_DO(mp401.hDevice, mp401.GetDoutState_Port(mp401.dOutStates));
                            //---------------------
                            WastingSolvent = true;
                            // The run time counts from the latest trigger or re-trigger.
                            dtBaseline = DateTime.Now;
                            //---------------------
                            Thread.Sleep(500);
                            // Only output 1 drops back, and output 0 stays on for the whole run.
                            mp401.dOutStates[1] = 0;
                            MP401.MP401_DO(mp401.hDevice, mp401.GetDoutState_Port(mp401.dOutStates));                                                        
                            BeginInvoke((MethodInvoker)delegate {
                                button_StatusToAction.Text = "Solvent Wasted untill RunTime reached ( " + (wasteTimeForEachRun - Math.Round((DateTime.Now - dtBaseline).TotalMinutes, 2)).ToString() + " : " + wasteTimeForEachRun.ToString() + " )";                    
                                button_ValveState.Text = "Valve State = Solvent Wasted"; button_ValveState.BackColor = Color.LightPink;
                            });
                            //---------------------
                            Thread.Sleep(500);
                            // Beep takes a frequency in Hz and a duration in ms. A high tone marks
                            // the switch to waste, and a low tone at 200 marks the return.
                            Beep(2000, 350);
                            //--------------------
                        }
                    }
                    else if (WastingSolvent == true) {                        
                        // Checked only on a nonzero reading. With 60 minutes set, the run ends on
                        // the first nonzero reading after 60 minutes without a re-trigger.
                        if (timeSpan.TotalMinutes >= wasteTimeForEachRun) {
                            mp401.dOutStates[0] = 0;
                            MP401.MP401_DO(mp401.hDevice, mp401.GetDoutState_Port(mp401.dOutStates));
                            //--------------------                            
                            BeginInvoke((MethodInvoker)delegate {
                                button_StatusToAction.Text = "Waiting Start Signal to Waste Solvent"; 
                                button_ValveState.Text = "Valve State = Solvent Recycled"; button_ValveState.BackColor = Color.LightGreen;
                            });
                            WastingSolvent = false;                            
                            Thread.Sleep(500);
                            Beep(200, 350);
                            //--------------------
                        }
                        else {
                            //--------------------
                            double minutesLeft = wasteTimeForEachRun - Math.Round(timeSpan.TotalMinutes, 2);
                            // Worked example: with 60 minutes set and 12.3456 elapsed, the elapsed
                            // time rounds to 12.35 and 60 - 12.35 gives 47.65. Rounding again
                            // trims any floating point tail from the subtraction before it is
                            // shown.
                            minutesLeft = Math.Round(minutesLeft, 2);
                            BeginInvoke((MethodInvoker)delegate {
                                button_StatusToAction.Text = "Solvent Wasted untill RunTime reached ( " + minutesLeft + " : " + wasteTimeForEachRun.ToString() + " )";                    
                            });
                            //--------------------
                        }

                    }
                }
                //-------------------------
            }
            // The status button and the closing handler poll for this null, and it lets the status
            // button start a new thread.
            startToRun_DI = null;
        }
        /// <summary>
        /// Starts batch mode when no worker exists, setting the stop event first so the new loop
        /// runs. Otherwise it asks for confirmation, resets the event and blocks the UI thread in
        /// 200 ms sleeps until the worker clears startToRun_DI. Stopping leaves the outputs as the
        /// worker last wrote them.
        /// </summary>
        private void button_StatusToAction_Click(object sender, System.EventArgs e)
        {
            if (deviceList.Count == 0) return;                
            if (startToRun_DI == null)
            {
                isNotAskedToStop_StartToRun_DI.Set();
                startToRun_DI = new Thread(new ThreadStart(StartToRun_DI));
                startToRun_DI.Start();
                button_StatusToAction.Text = "Waiting Start Signal to Waste Solvent";
            }
            else
            {
                if (MessageBox.Show("To Stop Batch Wait Mode?", "Please Confirm to Stop", MessageBoxButtons.YesNo) != DialogResult.Yes) return;
                isNotAskedToStop_StartToRun_DI.Reset();
                while (startToRun_DI != null) Thread.Sleep(200);
                if (deviceList[0].deviceType == Device.enum_DeviceType.MP401) {
                    //-------------                                              
                    // Posted behind the worker's last posted changes, so none of them overwrites it.
                    BeginInvoke((MethodInvoker)delegate { button_StatusToAction.Text = "Start Batch Wait Mode to Waste Solvent withinin RunTime(s)"; });
                }
            }
        }

        /// <summary>
        /// Toggles output 0 between 1 (shown as wasted) and 0 (shown as recycled) and writes it
        /// out. It is refused while batch mode runs, so only one thread changes dOutStates at a
        /// time.
        /// </summary>
        private void button_ValveState_Click(object sender, System.EventArgs e) {
            if (startToRun_DI != null) {
                MessageBox.Show("Please stop Batch Wait Mode in advance"); return;
            }
            //------------------------------------------------
            if (deviceList.Count == 0) return;
            if (deviceList[0].deviceType == Device.enum_DeviceType.MP401) {
                MP401 mp401 = (MP401)deviceList[0];
                if (mp401.dOutStates[0] == 0) {
                    mp401.dOutStates[0] = 1;
                    button_ValveState.Text = "Valve State = Solvent Wasted"; button_ValveState.BackColor = Color.LightPink;
                }
                else {
                    mp401.dOutStates[0] = 0;
                    button_ValveState.Text = "Valve State = Solvent Recycled"; button_ValveState.BackColor = Color.LightGreen;
                }                
                MP401.MP401_DO(mp401.hDevice, mp401.GetDoutState_Port(mp401.dOutStates));
            }
            //------------------------------------------------
        }

    }    
}
