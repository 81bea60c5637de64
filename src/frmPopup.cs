/*
 * Opens a web page in a fixed tool window and lets the page's script call back into the
 * application through the nested ScriptManager object. The constructor stores a return holder in
 * it, attaches a ScriptManager as the browser's scripting object and then navigates to url. Some
 * script calls run a signing or document-generation routine and close the popup only when that
 * routine reports success. Others write the chosen code, and possibly an item, into it before
 * closing. fechaAtualiza instead sets it to null before closing.
 */
using System;
using System.ComponentModel;
using System.Runtime.InteropServices;
using System.Security.Permissions;
using System.Windows.Forms;

namespace GarriRen
{
    public class frmPopup : Form
    {
        private IContainer components = null;
        private WebBrowser webBrowser1;
        public objItem it;

        protected override void Dispose(bool disposing)
        {
            if (disposing && this.components != null)
                this.components.Dispose();
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            this.webBrowser1 = new WebBrowser();
            this.SuspendLayout();
            this.webBrowser1.Dock = DockStyle.Fill;
            this.webBrowser1.Location = new System.Drawing.Point(0, 0);
            this.webBrowser1.MinimumSize = new System.Drawing.Size(20, 20);
            this.webBrowser1.Name = "webBrowser1";
            this.webBrowser1.Size = new System.Drawing.Size(893, 427);
            this.webBrowser1.TabIndex = 0;
            this.AutoScaleDimensions = new System.Drawing.SizeF(6f, 13f);
            this.AutoScaleMode = AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(893, 427);
            this.Controls.Add(this.webBrowser1);
            this.FormBorderStyle = FormBorderStyle.FixedToolWindow;
            this.Name = "frmPopup";
            this.ShowInTaskbar = false;
            this.StartPosition = FormStartPosition.CenterParent;
            this.ResumeLayout(false);
        }

        public frmPopup()
        {
            this.InitializeComponent();
        }

        public frmPopup(string url, string variavelRetorno, string uPanel)
        {
            this.InitializeComponent();
            this.it = new objItem(variavelRetorno, uPanel);
            // The scripting object is attached before Url is set, so it is already in place when
            // the page starts running script.
            this.webBrowser1.ObjectForScripting = new ScriptManager(this);
            this.webBrowser1.Url = new Uri(url);
        }

        /// <summary>
        /// ComVisible lets the WebBrowser expose this object's public methods to page script as
        /// window.external calls.
        /// </summary>
        [PermissionSet(SecurityAction.Demand, Name = "FullTrust")]
        [ComVisible(true)]
        public class ScriptManager
        {
            private frmPopup popupForm;

            public ScriptManager(frmPopup form)
            {
                this.popupForm = form;
            }

            public void assinarDocumento(int codigoDocumento, int tipoAssinatura, string host, string protocolo, int codigoCliente)
            {
                // A false result returns without closing, so the page stays open for another
                // attempt.
                if (!AssinaturaDigital.assinarDocumento(codigoDocumento, tipoAssinatura, host, protocolo, codigoCliente))
                    return;
                this.popupForm.Close();
            }

            public void geraDocumentoSistema(string codigoBase, string codigoAuxiliar, string codigoModelo, string revisao, string nome, string dataReferencia, string usuario, string tipoDocumento, string host, string protocolo, int codigoCliente, bool geraPDF)
            {
                if (!AssinaturaDigital.geraDocumentoSistema(codigoBase, codigoAuxiliar, codigoModelo, revisao, nome, dataReferencia, usuario, tipoDocumento, host, protocolo, codigoCliente, geraPDF))
                    return;
                this.popupForm.Close();
            }

            public void registraSelecao(string returnValor, string returnItem)
            {
                this.popupForm.it.codigo = returnValor;
                this.popupForm.it.item = returnItem;
                this.popupForm.Close();
            }

            public void fechaRetorna(string returnValor)
            {
                this.popupForm.it.codigo = returnValor;
                this.popupForm.Close();
            }

            public void fechaAtualiza()
            {
                // A null it marks this kind of close as different from one where registraSelecao
                // or fechaRetorna filled in a value.
                this.popupForm.it = null;
                this.popupForm.Close();
            }
        }
    }
}
