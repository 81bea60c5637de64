/*
 * Shows a small, always-on-top window with no control box, holding a continuous progress bar that
 * callers drive through the public barraProgresso field. The second constructor presets the bar's
 * maximum.
 */
using System.ComponentModel;
using System.Windows.Forms;

namespace GarriRen
{
    public class frmBarraProgresso : Form
    {
        private IContainer components = null;
        public ProgressBar barraProgresso;

        protected override void Dispose(bool disposing)
        {
            if (disposing && this.components != null)
                this.components.Dispose();
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            this.barraProgresso = new ProgressBar();
            this.SuspendLayout();
            this.barraProgresso.Location = new System.Drawing.Point(12, 12);
            this.barraProgresso.Name = "barraProgresso";
            this.barraProgresso.Size = new System.Drawing.Size(315, 23);
            this.barraProgresso.Style = ProgressBarStyle.Continuous;
            this.barraProgresso.TabIndex = 2;
            this.AutoScaleDimensions = new System.Drawing.SizeF(6f, 13f);
            this.AutoScaleMode = AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(340, 44);
            this.ControlBox = false;
            this.Controls.Add(this.barraProgresso);
            this.FormBorderStyle = FormBorderStyle.FixedToolWindow;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "frmBarraProgresso";
            this.ShowIcon = false;
            this.ShowInTaskbar = false;
            this.StartPosition = FormStartPosition.CenterScreen;
            this.Text = "Seu documento esta sendo gerado. Por favor aguarde.";
            this.TopMost = true;
            this.ResumeLayout(false);
        }

        public frmBarraProgresso()
        {
            this.InitializeComponent();
        }

        public frmBarraProgresso(int tamanho)
        {
            this.InitializeComponent();
            // This is set after InitializeComponent creates the bar. With the default minimum of
            // 0, tamanho is the full range.
            this.barraProgresso.Maximum = tamanho;
        }
    }
}
