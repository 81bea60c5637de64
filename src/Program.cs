/*
 * Starts the Windows Forms app, checks the internet connection, and picks the mode number passed
 * to frmMain. A result of -1 lets the user choose between offline mode (0) and quitting. A result
 * of 0 lets the user choose offline (0) or online (1). Any other result starts online mode (1)
 * with no prompt.
 */
using System;
using System.Windows.Forms;

namespace GarriRen
{
    static class Program
    {
        /// <summary>
        /// The main entry point for the application.
        /// </summary>
        [STAThread]
        static void Main()
        {
            // These settings must come before any window is created, so they run ahead of the
            // dialogs below.
            Application.EnableVisualStyles();
            Application.SetCompatibleTextRenderingDefault(false);
            
            int internetStatus = Auxiliar.CheckInternetSpeed(DateTime.Now);
            
            if (internetStatus == -1)
            {
                if (MessageBox.Show("Não foi detectada conexão com a internet. Deseja continuar com o Coletor de Procedimentos Off-line?", "Ixveren Saúde", MessageBoxButtons.YesNo, MessageBoxIcon.Question) == DialogResult.Yes)
                {
                    Application.Run(new frmMain(0));
                }
                else
                {
                    // No form has been started, so Main simply returns and the app ends.
                    Application.Exit();
                }
            }
            else if (internetStatus == 0)
            {
                if (MessageBox.Show("A conexão com a internet esta mutio lenta. Deseja usar o Coletor de Procedimentos Off-line?", "Ixveren Saúde", MessageBoxButtons.YesNo, MessageBoxIcon.Question) == DialogResult.Yes)
                {
                    Application.Run(new frmMain(0));
                }
                else
                {
                    Application.Run(new frmMain(1));
                }
            }
            else
            {
                // Any status other than -1 or 0, such as 1, lands here.
                Application.Run(new frmMain(1));
            }
        }
    }
}
