/*
 * Holds configuration values in static fields shared by the whole process, so every objConfig
 * instance and every static property reads and writes one single set of values. The six-argument
 * constructor fills most of them at once, while usuario, senha and servicoExterno are set only
 * through their properties.
 */
namespace GarriRen
{
    public class objConfig
    {
        /// <summary>
        /// Unset strings stay null and the client code stays 0 until something assigns them.
        /// </summary>
        private static int _codigoCliente;
        private static string _servidor;
        private static string _servico;
        private static string _webService;
        private static string _pastaScanner;
        private static string _usuario;
        private static string _senha;
        private static string _servicoExterno;
        private static string _atualizacao;

        public objConfig()
        {
        }

        /// <summary>
        /// Each call overwrites the values left by any earlier instance, because it assigns the
        /// shared static fields.
        /// </summary>
        public objConfig(int codigoCliente, string servico, string servidor, string webService, string pastaScanner, string atualizacao) {
            _codigoCliente = codigoCliente; _servico = servico; _servidor = servidor; _webService = webService; _pastaScanner = pastaScanner; _atualizacao = atualizacao;
        }

        /// <summary>
        /// Each property reads or writes its static field without checks, so null or empty values
        /// are stored as given.
        /// </summary>
        public static string usuario
        {
            set { _usuario = value; }
            get { return _usuario; }
        }

        public static string senha
        {
            set { _senha = value; }
            get { return _senha; }
        }

        public static string servidor
        {
            set { _servidor = value; }
            get { return _servidor; }
        }

        public static string servico
        {
            set { _servico = value; }
            get { return _servico; }
        }

        public static int codigoCliente
        {
            set { _codigoCliente = value; }
            get { return _codigoCliente; }
        }

        public static string webService
        {
            set { _webService = value; }
            get { return _webService; }
        }

        public static string pastaScanner
        {
            set { _pastaScanner = value; }
            get { return _pastaScanner; }
        }

        public static string servicoExterno
        {
            set { _servicoExterno = value; }
            get { return _servicoExterno; }
        }

        public static string atualizacao
        {
            set { _atualizacao = value; }
            get { return _atualizacao; }
        }
    }
}
