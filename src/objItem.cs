/*
 * Holds one popup pick for page scripts to read: the hidden field and update panel to refresh,
 * given at creation, and the chosen code and text. It is COM-visible so the browser's scripts can
 * reach its properties.
 */
using System.Runtime.InteropServices;

namespace GarriRen
{
    /// <summary>
    /// The value a popup page picks, handed back to the page script that opened it.
    /// </summary>
    [ComVisible(true)]
    public class objItem
    {
        private string _variavelRetorno;
        private string _uPanel;
        private string _codigo;
        private string _item;

        /// <summary>
        /// Only the return target is known at creation; codigo and item stay null until the popup
        /// sets them.
        /// </summary>
        public objItem(string variavelRetorno, string uPanel)
        {
            _variavelRetorno = variavelRetorno; _uPanel = uPanel;
        }

        public string variavelRetorno
        {
            set { _variavelRetorno = value; }
            get { return _variavelRetorno; }
        }

        public string uPanel
        {
            set { _uPanel = value; }
            get { return _uPanel; }
        }

        public string codigo
        {
            set { _codigo = value; }
            get { return _codigo; }
        }

        public string item
        {
            set { _item = value; }
            get { return _item; }
        }
    }
}
