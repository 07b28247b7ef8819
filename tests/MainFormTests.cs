using System;
using System.Drawing;
using System.IO;
using System.Threading;
using System.Windows.Forms;
using DevExpress.XtraEditors;
using SolventRecycler;
using Xunit;

// The stand-in card keeps its ports in files of the current folder, which all tests share.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

public class MainFormTests : IDisposable
{
    MainForm form;

    public MainFormTests() {
        // All tests work in one temp folder, and both port files are deleted first so that no
        // state leaks from one test into the next.
        string folder = Path.Combine(Path.GetTempPath(), "SolventRecycler.Tests");
        Directory.CreateDirectory(folder);
        Directory.SetCurrentDirectory(folder);
        File.Delete("mp401-0.di");
        File.Delete("mp401-0.do");
    }

    public void Dispose() {
        // The card test never creates a form, so there is nothing to stop or dispose.
        if (form == null) return;
        StopWorker();
        form.Dispose();
    }

    void ShowForm() {
        form = new MainForm();
        form.Show();
    }

    Control Find(string name) {
        return form.Controls[name];
    }

    static string Port() {
        return File.ReadAllText("mp401-0.do").Trim();
    }

    // Pumps the test thread's messages, as the program's message loop does for the worker's posts.
    static void WaitFor(Func<bool> condition) {
        // The five-second limit fails the test with "timed out" instead of letting it hang.
        DateTime end = DateTime.Now.AddSeconds(5);
        while (!condition()) {
            Assert.True(DateTime.Now < end, "timed out");
            Thread.Sleep(10);
            Application.DoEvents();
        }
    }

    // As button_StatusToAction_Click does after Yes.
    void StopWorker() {
        // Resetting the event is the stop request, and the worker's field returning to null shows
        // that it has ended.
        form.isNotAskedToStop_StartToRun_DI.Reset();
        WaitFor(() => form.startToRun_DI == null);
    }

    [Fact]
    public void Start_LoadsTheCardAndClearsTheOutputs() {
        ShowForm();
        Assert.Single(form.deviceList);
        Assert.NotEqual(-1, form.deviceList[0].hDevice);
        Assert.Equal("0", Port());
        Assert.Equal("Valve State = Solvent Recycled", Find("button_ValveState").Text);
        Assert.Equal("Start Batch Wait Mode to Waste Solvent withinin RunTime(s)", Find("button_StatusToAction").Text);
    }

    [Fact]
    public void Card_PacksOutputsReadsInputsAndTellsMissingCards() {
        MP401 mp401 = new MP401(null, new Used_Device(null, Device.enum_DeviceType.MP401, MP401.enum_SubType.ch6_24bit, true));
        mp401.dOutStates[0] = 1;
        mp401.dOutStates[5] = 1;
        // Bit 0 is worth 1 and bit 5 is worth 32, which makes 33.
        Assert.Equal(33, mp401.GetDoutState_Port(mp401.dOutStates));
        File.WriteAllText("mp401-0.di", "253");
        Assert.Equal(1, mp401.GetDI(0));
        Assert.Equal(0, mp401.GetDI(1));
        Assert.True(MP401.ExistanceAndAvailable(0));
        Assert.False(MP401.ExistanceAndAvailable(1));
        mp401.DisConnect();
    }

    [Fact]
    public void RunTime_ListsTheChoicesAndTakesAChosenOrTypedValue() {
        ShowForm();
        ComboBoxEdit box = (ComboBoxEdit)Find("comboBoxEdit_WasteTimeForEachRun");
        // There are 28 run-time choices; the spot checks cover the first entry, the last entry and
        // the entries around index 10.
        Assert.Equal(28, box.Properties.Items.Count);
        Assert.Equal(new object[] { 1, 10, 10, 20, 180 }, new[] { box.Properties.Items[0], box.Properties.Items[9], box.Properties.Items[10], box.Properties.Items[11], box.Properties.Items[27] });
        Assert.Equal(60, box.EditValue);
        box.SelectedIndex = 19;
        Assert.Equal(100, form.wasteTimeForEachRun);
        box.Text = "1800";
        // OnKeyUp is protected, so it is invoked through reflection; this stands in for the key
        // release after typing, which makes the form take the typed text.
        typeof(Control).GetMethod("OnKeyUp", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance).Invoke(box, new object[] { new KeyEventArgs(Keys.D0) });
        Assert.Equal(1800, form.wasteTimeForEachRun);
    }

    [Fact]
    public void ManualValve_TogglesOutputZero() {
        ShowForm();
        Button valve = (Button)Find("button_ValveState");
        valve.PerformClick();
        Assert.Equal("1", Port());
        Assert.Equal("Valve State = Solvent Wasted", valve.Text);
        Assert.Equal(Color.LightPink, valve.BackColor);
        valve.PerformClick();
        Assert.Equal("0", Port());
        Assert.Equal("Valve State = Solvent Recycled", valve.Text);
        Assert.Equal(Color.LightGreen, valve.BackColor);
    }

    [Fact]
    public void BatchMode_WastesOnTheStartSignalAndRecyclesAfterTheRunTime() {
        ShowForm();
        Control status = Find("button_StatusToAction"), valve = Find("button_ValveState");
        bool changedOffTheUIThread = false;
        Thread uiThread = Thread.CurrentThread;
        EventHandler checkThread = delegate { changedOffTheUIThread |= Thread.CurrentThread != uiThread; };
        status.TextChanged += checkThread;
        valve.TextChanged += checkThread;
        ((Button)status).PerformClick();
        Assert.Equal("Waiting Start Signal to Waste Solvent", status.Text);
        // The two-second pause before the signal is what lets the next check tell a countdown
        // measured from the signal apart from one measured from the start of batch mode.
        Thread.Sleep(2000);
        // Port value 254 clears only input bit 0, and the expected output then moves through 3
        // (outputs 0 and 1 on) to 1 (only output 0 on).
        File.WriteAllText("mp401-0.di", "254");
        WaitFor(() => Port() == "3");
        WaitFor(() => Port() == "1");
        WaitFor(() => status.Text.StartsWith("Solvent Wasted untill RunTime reached ( "));
        Assert.EndsWith(" : 60 )", status.Text);
        // The countdown starts from the signal, not from the start of batch mode.
        Assert.True(double.Parse(status.Text.Split('(', ':')[1]) >= 59.98, status.Text);
        Assert.Equal("Valve State = Solvent Wasted", valve.Text);
        // A run time of 0 lets the form end the waste phase on its next check instead of waiting
        // out 60 seconds.
        form.wasteTimeForEachRun = 0;
        File.WriteAllText("mp401-0.di", "255");
        WaitFor(() => Port() == "0");
        WaitFor(() => status.Text == "Waiting Start Signal to Waste Solvent");
        Assert.Equal("Valve State = Solvent Recycled", valve.Text);
        // Every text change must have come through the test thread's message pump and never from
        // the worker thread itself.
        Assert.False(changedOffTheUIThread);
    }

    [Fact]
    public void StopBatchMode_EndsTheWorkerAndLetsItStartAgain() {
        ShowForm();
        Button status = (Button)Find("button_StatusToAction");
        status.PerformClick();
        Assert.NotNull(form.startToRun_DI);
        StopWorker();
        status.PerformClick();
        // After a stop and a fresh click, a new worker must still be running 200 ms later.
        Thread.Sleep(200);
        Assert.True(form.startToRun_DI.IsAlive);
    }

    [Fact]
    public void Closing_WithoutBatchModeCloses_AndUnloadClosesEachCard() {
        ShowForm();
        Device card = form.deviceList[0];
        form.UnLoadDevice();
        // Unloading leaves each card's handle at -1 and empties the list, and with batch mode off,
        // closing the form disposes it.
        Assert.Equal(-1, card.hDevice);
        Assert.Empty(form.deviceList);
        form.Close();
        Assert.True(form.IsDisposed);
    }
}
