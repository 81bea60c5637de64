/*
 * Exercises a fingerprint reader from the DPUruNet library inside a test form. The constructor
 * takes the first reader from the collection returned by GetReaders and opens it at once. That
 * reader is shared by every method and is disposed with the form. A button click runs a sequence
 * of capture, status, reset and streaming calls, then GetStatus, which reopens, waits, calibrates
 * or reports depending on what the device returns.
 */
using DPUruNet;
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

namespace GarriRen
{
    public class teste : Form
    {
        private IContainer components = null;
        private Button button1;
        private ReaderCollection _readers;
        private int count;
        private Reader reader;
        private string fp;

        protected override void Dispose(bool disposing)
        {
            if (disposing && this.components != null)
                this.components.Dispose();
            // The reader is disposed together with the form's components, because the form opened
            // it itself.
            if (disposing)
                this.reader.Dispose();
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            this.button1 = new Button();
            this.SuspendLayout();
            this.button1.Location = new Point(42, 37);
            this.button1.Name = "button1";
            this.button1.Size = new Size(75, 23);
            this.button1.TabIndex = 0;
            this.button1.Text = "button1";
            this.button1.UseVisualStyleBackColor = true;
            this.button1.Click += new EventHandler(this.button1_Click);
            this.AutoScaleDimensions = new SizeF(6f, 13f);
            this.AutoScaleMode = AutoScaleMode.Font;
            this.ClientSize = new Size(284, 262);
            this.Controls.Add(this.button1);
            this.Name = "teste";
            this.Text = "teste";
            this.ResumeLayout(false);
        }

        public teste()
        {
            this.InitializeComponent();
            this._readers = ReaderCollection.GetReaders();
            this.reader = this._readers[0];
            this.count = 0;
            this.OpenReader();
        }

        private void button1_Click(object sender, EventArgs e)
        {
            this.reader.CaptureAsync(Constants.Formats.Fid.ISO, Constants.CaptureProcessing.DP_IMG_PROC_DEFAULT, 200);
            this.reader.Capture(Constants.Formats.Fid.ISO, Constants.CaptureProcessing.DP_IMG_PROC_DEFAULT, 2000, 200);
            this.reader.GetStatus();
            this.reader.Reset();
            this.reader.StartStreaming();
            this.GetStatus();
        }

        public bool OpenReader()
        {
            Constants.ResultCode rc;
            // Cooperative priority opens the device without claiming it exclusively. Any result
            // other than DP_SUCCESS is shown with its code, and the method returns false.
            rc = this.reader.Open(Constants.CapturePriority.DP_PRIORITY_COOPERATIVE);
            if (rc != Constants.ResultCode.DP_SUCCESS)
            {
                MessageBox.Show("Error:  " + rc.ToString());
                return false;
            }
            return true;
        }

        public void GetStatus()
        {
            // A failed status query is handled by reopening the reader. A successful query is then
            // judged by reader.Status.
            Constants.ResultCode status = this.reader.GetStatus();
            if (status != Constants.ResultCode.DP_SUCCESS)
            {
                if (this.reader == null)
                    return;
                this.OpenReader();
            }
            else
            {
                if (this.reader.Status.Status == Constants.ReaderStatuses.DP_STATUS_BUSY)
                {
                    // While the device is busy, this only waits 50 ms and returns, leaving any
                    // retry to the caller.
                    System.Threading.Thread.Sleep(50);
                }
                else
                {
                    if (this.reader.Status.Status == Constants.ReaderStatuses.DP_STATUS_NEED_CALIBRATION)
                    {
                        this.reader.Calibrate();
                        return;
                    }
                    // Once busy and needs-calibration are ruled out, any state other than ready is
                    // shown to the user.
                    if (this.reader.Status.Status != Constants.ReaderStatuses.DP_STATUS_READY)
                    {
                        MessageBox.Show("Reader Status - " + this.reader.Status.Status.ToString());
                    }
                }
            }
        }

        public bool CaptureFingerAsync()
        {
            return false;
        }
    }
}
