/*
 * Main window with two modes, chosen by the constructor's argument. modo 0 shows a patient search
 * over Auxiliar's local list, which runs once at start with an empty filter. modo 1 shows a
 * browser opened on the configured server. Both sets of controls are always created and only their
 * visibility differs. In modo 1 the page calls back through ScriptManager, which inherits
 * Auxiliar's callbacks and adds modal popups.
 */
using System;
using System.ComponentModel;
using System.Data;
using System.Runtime.InteropServices;
using System.Security.Permissions;
using System.Windows.Forms;
using System.Xml;

namespace GarriRen
{
    /// <summary>
    /// The main window: modo 0 is the offline procedure collector, modo 1 the web system in a browser.
    /// </summary>
    public class frmMain : Form
    {
        private IContainer components = null;
        private WebBrowser webBrowser1;
        private TextBox txtFiltro;
        private RadioButton rbNome;
        private RadioButton rbEmpresa;
        private Button btnPesquisar;
        private DataGridView dgvPacientes;

        protected override void Dispose(bool disposing)
        {
            if (disposing && this.components != null)
                this.components.Dispose();
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            this.webBrowser1 = new WebBrowser();
            this.txtFiltro = new TextBox();
            this.rbNome = new RadioButton();
            this.rbEmpresa = new RadioButton();
            this.btnPesquisar = new Button();
            this.dgvPacientes = new DataGridView();
            this.SuspendLayout();
            this.webBrowser1.Dock = DockStyle.Fill;
            this.webBrowser1.MinimumSize = new System.Drawing.Size(20, 20);
            this.webBrowser1.Name = "webBrowser1";
            this.webBrowser1.TabIndex = 0;
            this.txtFiltro.Location = new System.Drawing.Point(12, 12);
            this.txtFiltro.Name = "txtFiltro";
            this.txtFiltro.Size = new System.Drawing.Size(400, 20);
            this.txtFiltro.TabIndex = 1;
            this.rbNome.Checked = true;
            this.rbNome.Location = new System.Drawing.Point(420, 12);
            this.rbNome.Name = "rbNome";
            this.rbNome.Size = new System.Drawing.Size(70, 20);
            this.rbNome.TabIndex = 2;
            this.rbNome.Text = "Nome";
            this.rbEmpresa.Location = new System.Drawing.Point(490, 12);
            this.rbEmpresa.Name = "rbEmpresa";
            this.rbEmpresa.Size = new System.Drawing.Size(80, 20);
            this.rbEmpresa.TabIndex = 3;
            this.rbEmpresa.Text = "Empresa";
            this.btnPesquisar.Location = new System.Drawing.Point(580, 10);
            this.btnPesquisar.Name = "btnPesquisar";
            this.btnPesquisar.Size = new System.Drawing.Size(75, 23);
            this.btnPesquisar.TabIndex = 4;
            this.btnPesquisar.Text = "Pesquisar";
            this.btnPesquisar.Click += new EventHandler(this.btnPesquisar_Click);
            this.dgvPacientes.AllowUserToAddRows = false;
            this.dgvPacientes.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
            this.dgvPacientes.Location = new System.Drawing.Point(12, 40);
            this.dgvPacientes.Name = "dgvPacientes";
            this.dgvPacientes.ReadOnly = true;
            this.dgvPacientes.Size = new System.Drawing.Size(869, 375);
            this.dgvPacientes.TabIndex = 5;
            this.AutoScaleDimensions = new System.Drawing.SizeF(6f, 13f);
            this.AutoScaleMode = AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(893, 427);
            this.Controls.Add(this.webBrowser1);
            this.Controls.Add(this.txtFiltro);
            this.Controls.Add(this.rbNome);
            this.Controls.Add(this.rbEmpresa);
            this.Controls.Add(this.btnPesquisar);
            this.Controls.Add(this.dgvPacientes);
            this.Name = "frmMain";
            this.StartPosition = FormStartPosition.CenterScreen;
            this.Text = "Ixveren Saúde";
            this.ResumeLayout(false);
        }

        public frmMain()
        {
            this.InitializeComponent();
        }

        public frmMain(int modo)
        {
            this.InitializeComponent();
            string[] itens = Auxiliar.retornaItensConfiguracao();
            // Items 3, 0, 5, 4 and 6 of the configuration feed objConfig. The instance is not
            // kept, and objConfig.servidor is read statically below. A non-numeric item 3 makes
            // Convert.ToInt32 throw.
            new objConfig(Convert.ToInt32(itens[3]), string.Empty, itens[0], itens[5], itens[4], itens[6]);
            // Any modo other than 0 or 1 hides both sets of controls yet still takes the browser
            // branch below.
            this.webBrowser1.Visible = modo == 1;
            this.txtFiltro.Visible = this.rbNome.Visible = this.rbEmpresa.Visible = this.btnPesquisar.Visible = this.dgvPacientes.Visible = modo == 0;
            if (modo == 0)
            {
                // Runs the search with the empty filter, so every patient is listed at start.
                this.btnPesquisar_Click(this, EventArgs.Empty);
            }
            else
            {
                // Set before Url so the page's scripts can reach the bridge from the first load.
                this.webBrowser1.ObjectForScripting = new ScriptManager(this);
                this.webBrowser1.Url = new Uri(objConfig.servidor);
            }
        }

        private void btnPesquisar_Click(object sender, EventArgs e)
        {
            DataSet pacientes = new DataSet();
            // Option 1 searches by name and 2 by company; the tests show exact matches, or
            // patterns using %.
            pacientes.ReadXml(new XmlNodeReader(Auxiliar.retornaListaUsuarios(this.txtFiltro.Text, this.rbNome.Checked ? 1 : 2)));
            // With no patient found there is no Paciente table, and the grid is left empty.
            this.dgvPacientes.DataSource = pacientes.Tables["Paciente"];
        }

        /// <summary>
        /// The page's scripts reach Auxiliar's callbacks through this bridge, and open popups with it.
        /// </summary>
        [PermissionSet(SecurityAction.Demand, Name = "FullTrust")]
        [ComVisible(true)]
        public class ScriptManager : Auxiliar
        {
            private frmMain mainForm;

            public ScriptManager(frmMain form)
            {
                this.mainForm = form;
            }

            /// <summary>
            /// Returns the popup's pick, or null when the popup asks the page to refresh.
            /// </summary>
            public objItem abrePopup(string url, string variavelRetorno, string uPanel)
            {
                frmPopup popup = new frmPopup(url, variavelRetorno, uPanel);
                // ShowDialog blocks until the popup closes, with the main window as owner, so the
                // pick is read only afterwards.
                popup.ShowDialog(this.mainForm);
                return popup.it;
            }
        }
    }
}
