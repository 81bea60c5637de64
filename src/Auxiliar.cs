/*
 * Holds static helpers for a data-collection client. They append records to a log file beside the
 * program, sample network counters and time a small download, open the local SQL Server Compact
 * database, and read and write an encrypted XML configuration. They also rebuild stored files from
 * chunk rows, list people as XML, compute check digits, and exchange compressed documents with a
 * SOAP service through WebServiceAccessor. File paths come from the assembly CodeBase directory
 * with its first six characters removed, so every file sits next to the executable. Configuration
 * reads go through Decrypt and writes through Encrypt with the same key derivation, and the only
 * shared state is last_known_recv_bytes and _webService.
 */
using System;
using System.Data;
using System.Data.SqlServerCe;
using System.IO;
using System.IO.Ports;
using System.Windows.Forms;
using System.Xml;
using Microsoft.Win32;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using System.Drawing;
using System.Drawing.Imaging;
using System.Net.NetworkInformation;
using System.Net;

namespace GarriRen
{
    /// <summary>
    /// Most members are static; testeWebService, controlsVersion, processamentoLocal and
    /// DocumentoAcesso are instance methods, so callers need an Auxiliar object for those.
    /// </summary>
    public class Auxiliar
    {
        /// <summary>
        /// Each call opens log.txt for appending, writes one line and closes it, so no handle stays
        /// open between entries. The type and date are padded to 20 and 30 characters so the value
        /// column lines up, e.g. "InternetSpeed" gets seven trailing spaces.
        /// </summary>
        static void registraLog(string tipoRegistro, string data, string valor)
        {
            StreamWriter wLog = System.IO.File.AppendText(Path.GetDirectoryName(System.Reflection.Assembly.GetExecutingAssembly().GetName().CodeBase).Substring(6) + "\\log.txt");
            wLog.WriteLine(tipoRegistro.PadRight(20) + " " + data.PadRight(30) + " " + valor);
            wLog.Close();
            wLog.Dispose();           
        }

        /// <summary>
        /// Cumulative received-byte total seen at the previous sample; zero means no sample has
        /// been taken yet.
        /// </summary>
        static long last_known_recv_bytes = 0;

        /// <summary>
        /// Sums IPv4 BytesReceived over every interface that is up and not loopback, tunnel,
        /// unknown or receive-only. It logs the growth since the previous call in megabytes, then
        /// stores the new total as the next baseline. The counters are cumulative, so only the
        /// difference between calls says anything about recent traffic.
        /// </summary>
        public static void CheckBandwidthUsage(DateTime now)
        {         
            NetworkInterface[] nics = NetworkInterface.GetAllNetworkInterfaces();
            long total_bytes_recv = 0;        
            foreach (NetworkInterface nic in nics)
            {
                if (nic.OperationalStatus == OperationalStatus.Up && 
                    nic.NetworkInterfaceType != NetworkInterfaceType.Loopback &&
                    nic.NetworkInterfaceType != NetworkInterfaceType.Tunnel &&
                    nic.NetworkInterfaceType != NetworkInterfaceType.Unknown &&
                    !nic.IsReceiveOnly
                    )
                {                       
                        total_bytes_recv += nic.GetIPv4Statistics().BytesReceived; 
                }
            }
            // On the first call the baseline becomes the current total, so the block that follows
            // logs a delta of zero.
            if (last_known_recv_bytes == 0)
            {                
                last_known_recv_bytes = total_bytes_recv;                             
            }
            {                
                  // Example: previous total 10,485,760 and current 15,728,640 give a delta of
                  // 5,242,880 bytes, which is 5120 KB and is logged as 5 MB.
                  long delta_bytes_recv = total_bytes_recv - last_known_recv_bytes;
                  double kbytes_recv = delta_bytes_recv / 1024;
                   double mbytes_recv = kbytes_recv / 1024;  
                   registraLog("BandwidthUsage", now.ToString(), mbytes_recv.ToString());               
                    // Saving the total makes the next call measure only the traffic received after
                    // this one.
                    last_known_recv_bytes = total_bytes_recv;                
            }          
        }

        /// <summary>
        /// Times the download of a small fixed file and logs a figure computed from the elapsed
        /// time. It returns 0 when that figure is above 200, 1 when it is at most 200, and -1 when
        /// anything in the try block throws; a failure is logged as ConectionFail. Example: 500 ms
        /// gives 0.5 s, 1024 / 0.5 = 2048, and 20.48 returns 1; 4 ms gives 256000 and 2560, which
        /// returns 0.
        /// </summary>
        public static int CheckInternetSpeed(DateTime now)
        {            
            int speedStatus = -1;
            try
            {                
                WebClient wClient = new WebClient();
                Uri url = new Uri("http://www.vendor.example/files/4kb.txt");
                // TickCount counts milliseconds, so the difference is divided by 1000 to get
                // seconds.
                double dTime = System.Environment.TickCount;
                // The file is named after now.Ticks, so each call writes its own file in the
                // program folder, and the same name is used to delete it below.
                wClient.DownloadFile(url, Path.GetDirectoryName(System.Reflection.Assembly.GetExecutingAssembly().GetName().CodeBase).Substring(6) + "\\" + now.Ticks);
                double dTime2 = System.Environment.TickCount;               
                double Rounded_dTime = (Math.Floor(dTime2 - dTime)) / 1000;
                int RoundedFileSize = 1024;                          
                Math.Round(Rounded_dTime, 0);                     
                double Rounded_fileSize = Math.Round(RoundedFileSize / Rounded_dTime);
                double x = Rounded_fileSize / 100;                
               registraLog("InternetSpeed", now.ToString(), x.ToString());
               wClient.Dispose();

               if (x > 200)
               {
                   speedStatus = 0;                   
               } else
               {
                   speedStatus = 1;
               }
               
               // A failed delete is ignored because the status has already been set.
               try
               {
                   File.Delete(Path.GetDirectoryName(System.Reflection.Assembly.GetExecutingAssembly().GetName().CodeBase).Substring(6) + "\\" + now.Ticks);
               }
               catch { }                       
            }
            catch(Exception ex)
            {
              speedStatus = -1;
              registraLog("ConectionFail", now.ToString(), ex.Message);
            }
            return speedStatus;            
        }

        /// <summary>
        /// Backing value for webService, shared by the whole process and empty until set.
        /// </summary>
        static private string _webService = string.Empty;

        public static string webService
        {
            get { return Auxiliar._webService; }
            set { Auxiliar._webService = value; }
        }

        /// <summary>
        /// Returns a new, unopened connection to dbColetor.sdf beside the program; the caller opens
        /// and closes it. Max Database Size is in megabytes for SQL Server Compact.
        /// </summary>
        public static SqlCeConnection sqlConn()
        {
            string local = @"Data Source =" + Path.GetDirectoryName(System.Reflection.Assembly.GetExecutingAssembly().GetName().CodeBase).Substring(6) + @"\dbColetor.sdf; Max Database Size=4091;" + @"Password =""CHANGE_ME_DB_PASSWORD"";";
            SqlCeConnection conn = new SqlCeConnection(local);
            return conn;
        }

        /// <summary>
        /// Age in whole years relative to the local clock. Example: a birthday on day 15 of the
        /// current month, checked on day 14, gives the year difference minus one. Someone born on
        /// 29 February is only counted a year older on 1 March in non-leap years.
        /// </summary>
        public static int retornaIdade(System.DateTime DataNascimento)
        {
            int anos;

            // Atribui à variável anos a diferença em anos entre o Ano 
            // Atual e o Ano de Nascimento.
            anos = DateTime.Now.Year - DataNascimento.Year;

            // Se verifica se o Mês Atual é menor que o Mês de Nascimento
            // ou, caso positivo, se o Dia Atual é menor que o Dia de 
            // Nascimento. Caso seja verdade, a idade é reduzida em 1 ano.
            if ((DateTime.Now.Month < DataNascimento.Month) ||
            (DateTime.Now.Month == DataNascimento.Month &&
            DateTime.Now.Day < DataNascimento.Day))
            {
                anos--;
            }
            return anos;
        }

        /// <summary>
        /// Expects at least four digits laid out as three digits, a check digit at index 3, then
        /// the rest. The check digit is computed over the other digits joined together. Example:
        /// "1234567" gives 123567, whose digit is 2, so the code is valid only with 2 in position
        /// 3. The joined number must fit in an int, or Convert.ToInt32 throws.
        /// </summary>
        public static bool validaCodigoGuia(string codigo)
        {
            bool bValido = true;            
            string cod = codigo.Substring(0, 3);
            string dv2 = codigo.Substring(4);
            int dv = Convert.ToInt32(codigo.Substring(3, 1));            
            if (DigitoModulo11(Convert.ToInt32(cod + dv2)) != dv)
            {
                bValido = false;
            }
            return bValido;
        }

        /// <summary>
        /// Weights run 2 to 9 and repeat, starting from the rightmost digit. Leading zeros lost in
        /// the int conversion do not change the sum, because they sit on the left and add zero.
        /// Numbers longer than 16 digits throw, and a negative number fails when its '-' character
        /// is converted.
        /// </summary>
        public static int DigitoModulo11(long intNumero)
        {
            int[] matrizPesos = { 2, 3, 4, 5, 6, 7, 8, 9, 2, 3, 4, 5, 6, 7, 8, 9 };
            int iSoma = 0;
            int iDigito = 0;
            string strNumero;
            strNumero = intNumero.ToString();
            if (strNumero.Length > 16)
            {
                throw new Exception("Número não suportado pela função!");
            }
            for (int i = strNumero.Length - 1, j = 0; i >= 0; i--)
            {
                iSoma += Convert.ToInt32(strNumero[i].ToString()) * (matrizPesos[j]);
                j++;
            }
            // Example: for 123567 the digits 7,6,5,3,2,1 times weights 2,3,4,5,6,7 sum to 86; 860
            // % 11 = 2. A result of 10 is mapped to 0 on the next line.
            iDigito = (iSoma * 10) % 11;
            if (iDigito >= 10) iDigito = 0;
            return iDigito;
        }

        /// <summary>
        /// Reads config.aux as Base64 text, decrypts it with the hashed key and parses the result
        /// as XML. Any failure returns null: missing file, bad Base64, a decryption padding error
        /// or invalid XML.
        /// </summary>
        public static XmlDocument retornoArquivoConfiguracao()
        {
            string codeBaseDir = Path.GetDirectoryName(System.Reflection.Assembly.GetExecutingAssembly().GetName().CodeBase);
            string configPath;
            XmlDocument s = new XmlDocument();
            configPath = codeBaseDir.Substring(6) + "\\config.aux";
            try
            {
                StreamReader sr = new StreamReader(configPath);
                string strConfigCriptografado = sr.ReadToEnd();
                sr.Dispose();
                string strConfig = Decrypt(strConfigCriptografado, true);
                s.LoadXml(strConfig);
            }
            catch (Exception)
            {
                s = null;                
            }
            return s;
        }

        /// <summary>
        /// Returns seven entries: server address, objConfig.usuario, objConfig.senha,
        /// objConfig.codigoCliente, and the Pasta, WebService and Atualizacao attributes of
        /// /Config/Aplicacao. When the configuration cannot be loaded, every entry stays null.
        /// </summary>
        public static string[] retornaItensConfiguracao()
        {
            string[] itens = new string[7];
            string valor;

            // The first load only tests that the file can be read; the document is loaded again
            // for use.
            if (retornoArquivoConfiguracao() != null)
            {
                XmlDocument arqDoc = retornoArquivoConfiguracao();
                XmlNode a = arqDoc.SelectSingleNode("/Config/Aplicacao");
                if (!string.IsNullOrEmpty(a.Attributes["Servidor"].InnerText))
                {
                    valor = a.Attributes["Servidor"].InnerText.Substring(0, a.Attributes["Servidor"].InnerText.LastIndexOf("/"));
                }
                else
                {
                    valor = string.Empty;
                }
                itens[0] = valor;                
                itens[1] = objConfig.usuario;
                itens[2] = objConfig.senha;
                itens[3] = objConfig.codigoCliente.ToString();
                itens[4] = a.Attributes["Pasta"].InnerText;
                itens[5] = a.Attributes["WebService"].InnerText;
                itens[6] = a.Attributes["Atualizacao"].InnerText;
            }
            return itens;
        }

        /// <summary>
        /// Inverse of retornoArquivoConfiguracao: encrypts the document's InnerXml with the hashed
        /// key and overwrites config.aux. It returns false on any exception, a null document
        /// included.
        /// </summary>
        public static bool gravaArquivoConfiguracao(XmlDocument config)
        {
            bool ok;
            try
            {
                string strCriptografado = Encrypt(config.InnerXml, true);
                System.IO.File.WriteAllText(Path.GetDirectoryName(System.Reflection.Assembly.GetExecutingAssembly().GetName().CodeBase).Substring(6) + "\\config.aux", strCriptografado);                
                ok = true;
            }
            catch
            {
                ok = false;
            }
            return ok;
        }

        /// <summary>
        /// Rebuilds one stored file by joining its content rows in ACO_CODIGO order. Each chunk is
        /// cut to the length in its ACO_TAMANHO_CONTEUDO column, e.g. "abcXX" with length 3
        /// followed by "de" with length 2 gives "abcde". It returns the joined text and the
        /// extension from the last row read; with no rows both are empty. It opens and closes its
        /// own connection.
        /// </summary>
        public static string[] montaArquivo(string codigo, string tipoArquivo)
        {
            string[] a = new string[2];
            string retorno = string.Empty;
            string valor = string.Empty;

            string strTextoImagemBD;
            int iTamanhoConteudo;
            SqlCeConnection conn = sqlConn();
            SqlCeCommand list = new SqlCeCommand("SELECT ACO_CONTEUDO,ACO_TAMANHO_CONTEUDO,ARQ_EXTENSAO from INT_SAU_ArquivoConteudo,INT_SAU_ArquivoDigital where ACO_ARQ_CODIGO = ARQ_CODIGO and ARQ_PRR_CODIGO = @codigo and ARQ_TIPO = @tipoArquivo order by ACO_CODIGO", conn);
            list.Parameters.AddWithValue("@codigo", (object)codigo ?? DBNull.Value);
            list.Parameters.AddWithValue("@tipoArquivo", (object)tipoArquivo ?? DBNull.Value);
            conn.Open();
            SqlCeDataReader itens = list.ExecuteReader();
            while (itens.Read())
            {
                strTextoImagemBD = itens.GetValue(0).ToString();                                 
                iTamanhoConteudo = Convert.ToInt32(itens.GetValue(1).ToString());
                valor = itens.GetValue(2).ToString();
                retorno = retorno + strTextoImagemBD.Substring(0, iTamanhoConteudo);
            }
            itens.Close();
            list.Dispose();
            conn.Close();
            a[0] = retorno;
            a[1] = valor;
            return a;
        }

        /// <summary>
        /// Runs on the caller's connection, which must already be open and is left open. It returns
        /// true when at least one file row matches the code and type.
        /// </summary>
        public static bool existeArquivo(string codigo, string tipoArquivo, SqlCeConnection conn)
        {
            SqlCeCommand list = new SqlCeCommand("SELECT count(*) from INT_SAU_ArquivoDigital where ARQ_PRR_CODIGO = @codigo and ARQ_TIPO = @tipoArquivo", conn);
            list.Parameters.AddWithValue("@codigo", (object)codigo ?? DBNull.Value);
            list.Parameters.AddWithValue("@tipoArquivo", (object)tipoArquivo ?? DBNull.Value);
            int valor = Convert.ToInt32(list.ExecuteScalar().ToString());
            list.Dispose();
            bool retorno = false;
            if (valor > 0)
            {
                retorno = true;
            }
            return retorno;
        }

        /// <summary>
        /// Base64 text form of the bytes; StrToByteArray reverses it exactly.
        /// </summary>
        public static string ByteArrayToStr(byte[] dBytes)
        {
            string strPic = System.Convert.ToBase64String(dBytes);
            return strPic;
        }        

        public static byte[] StrToByteArray(string str)
        {
            return System.Convert.FromBase64String(str);
        }  

        /// <summary>
        /// Builds an ISO-8859-1 XML document with a UsuariosLista root, fixed ID and Protocolo
        /// children, the SQL text, and one Paciente element per person row in name order. Any
        /// database error is swallowed, and the document is returned with whatever nodes were added
        /// before the failure.
        /// </summary>
        public static XmlDocument retornaListaUsuarios(string itemFiltro, int opcaoFiltro)
        {
            XmlDocument xmldoc = new XmlDocument();
            XmlNode decNode = xmldoc.CreateXmlDeclaration("1.0", "ISO-8859-1", null);
            xmldoc.AppendChild(decNode);
            // decNode is reused as the root element, so every later child hangs under
            // UsuariosLista.
            decNode = xmldoc.CreateElement("UsuariosLista");
            xmldoc.AppendChild(decNode);
            novoItem(xmldoc, decNode, "ID", "PRTN01");
            novoItem(xmldoc, decNode, "Protocolo", "1");            
            string whrFiltro = string.Empty;

            // opcaoFiltro 1 filters on PES_NOME and any other value on PES_EMPRESA. A '%' in the
            // text switches equality to LIKE, e.g. "Ana%" with 1 gives " where PES_NOME like
            // @filtro". The text itself is sent as the @filtro parameter.
            if (!string.IsNullOrEmpty(itemFiltro))
            {
                string itemFiltroSQL;
                string likeSQL;
                if (opcaoFiltro == 1)
                {
                    itemFiltroSQL = "PES_NOME";
                }
                else
                {
                    itemFiltroSQL = "PES_EMPRESA";
                }
                if (itemFiltro.IndexOf("%") > -1)
                {
                    likeSQL = " like ";
                }
                else
                {
                    likeSQL = " = ";
                }
                whrFiltro = " where " + itemFiltroSQL + likeSQL + "@filtro";
            }

            // CONVERT style 103 returns the birth and admission dates as dd/mm/yyyy text.
            string sql = "select PES_CODIGO,PES_NOME,PES_IDENTIDADE,PES_CPF,PES_TELEFONE,CONVERT(nvarchar(10),PES_DATA_NASCIMENTO,103),PES_SEXO,PES_AUXILIAR,PES_RACA,PES_EMPRESA,PES_UNIDADE,PES_SETOR,PES_FUNCAO,CONVERT(nvarchar(10),PES_DATA_ADMISSAO,103) from INT_SAU_Pessoa " + whrFiltro + " order by PES_NOME";

            novoItem(xmldoc, decNode, "query", sql);
            try
            {
                SqlCeConnection conn = sqlConn();
                conn.Open();
                SqlCeCommand gCli = new SqlCeCommand(sql, conn);
                // The parameter is added only when the query contains @filtro, keeping the two in
                // step.
                if (!string.IsNullOrEmpty(itemFiltro))
                {
                    gCli.Parameters.AddWithValue("@filtro", itemFiltro);
                }
                SqlCeDataReader list = gCli.ExecuteReader();
                while (list.Read())
                {
                    // Column positions follow the select list order; empty values yield empty
                    // elements because novoItem skips empty text.
                    XmlNode pacienteNode = novoItem(xmldoc, decNode, "Paciente", null);
                    novoItem(xmldoc, pacienteNode, "Contrato", list.GetValue(0).ToString().Trim());
                    novoItem(xmldoc, pacienteNode, "Nome", list.GetValue(1).ToString().Trim());
                    novoItem(xmldoc, pacienteNode, "Identidade", list.GetValue(2).ToString().Trim());
                    novoItem(xmldoc, pacienteNode, "CPF", list.GetValue(3).ToString().Trim());
                    novoItem(xmldoc, pacienteNode, "Telefone", list.GetValue(4).ToString().Trim());
                    novoItem(xmldoc, pacienteNode, "Nascimento", list.GetValue(5).ToString().Trim());
                    novoItem(xmldoc, pacienteNode, "Sexo", list.GetValue(6).ToString().Trim());
                    novoItem(xmldoc, pacienteNode, "Auxiliar", list.GetValue(7).ToString().Trim());
                    novoItem(xmldoc, pacienteNode, "Raca", list.GetValue(8).ToString().Trim());
                    novoItem(xmldoc, pacienteNode, "Empresa", list.GetValue(9).ToString().Trim());
                    novoItem(xmldoc, pacienteNode, "Unidade", list.GetValue(10).ToString().Trim());
                    novoItem(xmldoc, pacienteNode, "Setor", list.GetValue(11).ToString().Trim());
                    novoItem(xmldoc, pacienteNode, "Função", list.GetValue(12).ToString().Trim());
                    novoItem(xmldoc, pacienteNode, "Admissão", list.GetValue(13).ToString().Trim());                 
                }
                gCli.Dispose();
                conn.Close();
            }
            catch (Exception)
            {                
            }
            return xmldoc;
        }

        /// <summary>
        /// Creates an element with no namespace, sets its text only when valor is non-empty,
        /// appends it to noPai and returns it so it can be used as a parent.
        /// </summary>
        protected static XmlNode novoItem(XmlDocument xmldoc, XmlNode noPai, string tag, string valor)
        {
            XmlNode noItem = xmldoc.CreateElement(null, tag, null);
            if (!string.IsNullOrEmpty(valor))
            {
                noItem.InnerText = valor;
            }
            noPai.AppendChild(noItem);
            return noItem;
        }

        /// <summary>
        /// Replaces "localhost" with a fixed address before calling testeComunicacao. Outcomes are
        /// reported only through message boxes, and every path returns true.
        /// </summary>
        public bool testeWebService(string host, string protocolo, int codigoCliente)
        {
            if (host == "localhost")
            {
                host = "192.168.10.2";
            }
            try
            {
                testeComunicacao(host, protocolo, codigoCliente);
                MessageBox.Show("WebService testado com sucesso!");
            }
            catch (Exception e)
            {
                MessageBox.Show(e.Message);
            }
            return true;
        }

        public int controlsVersion()
        {
            return 1;
        }

        public bool processamentoLocal()
        {
            return true;
        }

        /// <summary>
        /// Writes a one-page A4 PDF with a single paragraph into memory, passes its bytes to
        /// AssinaturaDigital.SignDetached and returns that result packed into a string.
        /// </summary>
        public string DocumentoAcesso()
        {
            iTextSharp.text.Document document = new iTextSharp.text.Document(iTextSharp.text.PageSize.A4);
            System.IO.MemoryStream memoryStream = new System.IO.MemoryStream();
            iTextSharp.text.pdf.PdfWriter writer = iTextSharp.text.pdf.PdfWriter.GetInstance(document, memoryStream);
            // Keeping the stream open after document.Close lets Position be set and the bytes be
            // read afterwards.
            writer.CloseStream = false;
            document.Open();            

            document.Add(new iTextSharp.text.Paragraph("Documento Acesso"));
            document.Close();
            memoryStream.Position = 0;

            byte[] arrSigned = AssinaturaDigital.SignDetached(memoryStream.ToArray(), false, "||");

            // Each pair of bytes becomes one UTF-16 unit as it is, lone surrogates included, so the text carries the signature unchanged.
            char[] unidades = new char[(arrSigned.Length + 1) / 2];
            // With an odd byte count the last char gets a zero second byte, e.g. 5 bytes give 3
            // chars.
            Buffer.BlockCopy(arrSigned, 0, unidades, 0, arrSigned.Length);
            return new string(unidades);
        }

        /// <summary>
        /// Turns the UTF-8 text into TripleDES ECB ciphertext with PKCS7 padding and returns it as
        /// Base64. With useHashing the key is the 16-byte MD5 of the key text; without it, the raw
        /// UTF-8 bytes are used, and the Key setter accepts only 16 or 24 bytes. Example: 10 input
        /// bytes pad to 16, which become 24 Base64 characters.
        /// </summary>
        public static string Encrypt(string toEncrypt, bool useHashing)
        {
            byte[] keyArray;
            byte[] toEncryptArray = UTF8Encoding.UTF8.GetBytes(toEncrypt);
            string key = "CHANGE_ME_CONFIG_KEY";

            if (useHashing)
            {
                MD5CryptoServiceProvider hashmd5 = new MD5CryptoServiceProvider();
                keyArray = hashmd5.ComputeHash(UTF8Encoding.UTF8.GetBytes(key));
                hashmd5.Clear();
            }
            else
                keyArray = UTF8Encoding.UTF8.GetBytes(key);

            TripleDESCryptoServiceProvider tdes = new TripleDESCryptoServiceProvider();
            tdes.Key = keyArray;
            tdes.Mode = CipherMode.ECB;
            tdes.Padding = PaddingMode.PKCS7;

            ICryptoTransform cTransform = tdes.CreateEncryptor();
            byte[] resultArray = cTransform.TransformFinalBlock(
                                 toEncryptArray, 0, toEncryptArray.Length);
            tdes.Clear();
            return Convert.ToBase64String(resultArray, 0, resultArray.Length);
        }

        /// <summary>
        /// Mirrors Encrypt, so useHashing must match the value used when encrypting. Bad Base64 or
        /// padding throws, and retornoArquivoConfiguracao catches that.
        /// </summary>
        public static string Decrypt(string cipherString, bool useHashing)
        {
            byte[] keyArray;
            byte[] toEncryptArray = Convert.FromBase64String(cipherString);
            string key = "CHANGE_ME_CONFIG_KEY";

            if (useHashing)
            {
                MD5CryptoServiceProvider hashmd5 = new MD5CryptoServiceProvider();
                keyArray = hashmd5.ComputeHash(UTF8Encoding.UTF8.GetBytes(key));
                hashmd5.Clear();
            }
            else
                keyArray = UTF8Encoding.UTF8.GetBytes(key);

            TripleDESCryptoServiceProvider tdes = new TripleDESCryptoServiceProvider();
            tdes.Key = keyArray;
            tdes.Mode = CipherMode.ECB;
            tdes.Padding = PaddingMode.PKCS7;

            ICryptoTransform cTransform = tdes.CreateDecryptor();
            byte[] resultArray = cTransform.TransformFinalBlock(
                                 toEncryptArray, 0, toEncryptArray.Length);
            tdes.Clear();
            return System.Text.UTF8Encoding.UTF8.GetString(resultArray);
        }

        /// <summary>
        /// Builds the service description address from the trimmed protocol and host, so " https "
        /// and "srv " still join cleanly. It creates an AssinaturaDigital instance through
        /// WebServiceAccessor and invokes testeComunicacao by name with the client code. On failure
        /// it shows a message and returns an empty string.
        /// </summary>
        public static string testeComunicacao(string host, string protocolo, int cliente)
        {
            string retornoService = string.Empty;
            try
            {
                string urlWebService = protocolo.Trim() + "://" + host.Trim() + "/ixverentools/AssinaturaDigital.asmx?wsdl";
                WebServiceAccessor wsa = new WebServiceAccessor(urlWebService);
                object service = wsa.CreateInstance("AssinaturaDigital");
                retornoService = (string)wsa.Invoke(service, "testeComunicacao", cliente);
            }
            catch (Exception ex)
            {               
                MessageBox.Show("Falha de comunicação. " + ex.Message);
            }            
            return retornoService;
        }

        /// <summary>
        /// Asks a fixed server for the download file of the given version, always passing 1 as the
        /// first argument, and returns the zlib-decompressed reply.
        /// </summary>
        public static byte[] retornaArquivoDownload(int versaoDownload)
        {
            byte[] retornoService = null;
            try
            {                
                WebServiceAccessor wsa = new WebServiceAccessor("http://vendor.example/ixverentools/AssinaturaDigital.asmx?wsdl");
                object service = wsa.CreateInstance("AssinaturaDigital");
                retornoService = (byte[])wsa.Invoke(service, "buscaArquivoDownload",1,versaoDownload);
            }
            catch (Exception ex)
            {
                MessageBox.Show("Erro ao buscar o arquivo. " + ex.Message);
            }
            return descomprimeArquivo(retornoService);
        }

        /// <summary>
        /// Returns the current update reference from the fixed server, or -99 when the call fails;
        /// the reply must be a boxed long for the cast to work.
        /// </summary>
        public static long retornaVersaoAtual()
        {
            long retorno = -99;
            try
            {
                WebServiceAccessor wsa = new WebServiceAccessor("http://vendor.example/ixverentools/AssinaturaDigital.asmx?wsdl");
                object service = wsa.CreateInstance("AssinaturaDigital");
                retorno = (long)wsa.Invoke(service, "referenciaAtualizacaoDownload",1);
            }
            catch (Exception ex)
            {
                MessageBox.Show("Falha de verificando versão. " + ex.Message);
            }
            return retorno;
        }        

        /// <summary>
        /// Fetches the timestamp server setting for the client and returns an empty string on any
        /// failure without showing a message.
        /// </summary>
        public static string buscaServidorCarimboTempo(string host, string protocolo,int codigoCliente)
        {
            string retorno = string.Empty, urlWebService;
            try
            {
                urlWebService = protocolo.Trim() + "://" + host.Trim() + "/ixverentools/AssinaturaDigital.asmx?wsdl";
                WebServiceAccessor wsa = new WebServiceAccessor(urlWebService);
                object service = wsa.CreateInstance("AssinaturaDigital");
                retorno = wsa.Invoke(service, "retornaServidorCarimboTempo", codigoCliente).ToString();
            }
            catch (Exception)
            {
                retorno = string.Empty;
            }
            return retorno;
        }

        /// <summary>
        /// Passes codigo, codigoCliente and tabela in that order to buscaDocumentoComprimido and
        /// returns the decompressed reply.
        /// </summary>
        public static byte[] buscaDocumento(int codigo, string host, string protocolo,int codigoCliente,int tabela)
        {
            byte[] retornoService = null;
            try
            {             
                string urlWebService = protocolo.Trim() + "://" + host.Trim() + "/ixverentools/AssinaturaDigital.asmx?wsdl";
                WebServiceAccessor wsa = new WebServiceAccessor(urlWebService);
                object service = wsa.CreateInstance("AssinaturaDigital");
                retornoService = (byte[])wsa.Invoke(service, "buscaDocumentoComprimido", codigo, codigoCliente,tabela);
            }
            catch (Exception ex)
            {
                MessageBox.Show("Erro ao buscar o arquivo. " + ex.Message);
            }
            return descomprimeArquivo(retornoService);
        }

        /// <summary>
        /// Compresses the file with AssinaturaDigital.comprimeArquivo before sending it to
        /// retornaDocumentoComprimido. The argument order is compressed file, codigo,
        /// assinaturaPaciente, codigoCliente, tabela. It returns false when the call fails, after
        /// showing a message.
        /// </summary>
        public static bool retornaDocumento(byte[] arquivo, int codigo, string host, bool assinaturaPaciente, string protocolo, int codigoCliente, int tabela)
        {
            bool retornoService = false;           
            try
            {             
                string urlWebService = protocolo.Trim() + "://" + host.Trim() + "/ixverentools/AssinaturaDigital.asmx?wsdl";
                WebServiceAccessor wsa = new WebServiceAccessor(urlWebService);
                object service = wsa.CreateInstance("AssinaturaDigital");

                retornoService = (bool)wsa.Invoke(service, "retornaDocumentoComprimido", AssinaturaDigital.comprimeArquivo(arquivo), codigo, assinaturaPaciente,codigoCliente,tabela);                    
                
               
            }
            catch (Exception ex)
            {
                MessageBox.Show("Erro ao retornar o arquivo. " + ex.Message);
            }            
            return retornoService;
        }

        /// <summary>
        /// Inflates zlib-format data (header, deflate body and checksum) in 4096-byte reads until
        /// Read returns 0. Example: a 10,000-byte result is read as 4096, 4096 and 1808, then 0.
        /// </summary>
        public static byte[] descomprimeArquivo(byte[] array)
        {
            MemoryStream memoryStreamOut = new MemoryStream();
            Ionic.Zlib.ZlibStream stream = new Ionic.Zlib.ZlibStream(new MemoryStream(array), Ionic.Zlib.CompressionMode.Decompress);

            byte[] buffer = new byte[4096];
            int n;
            while ((n = stream.Read(buffer, 0, buffer.Length)) > 0)
            {
                memoryStreamOut.Write(buffer, 0, n);
            }
            stream.Close();
            return memoryStreamOut.ToArray();
        }
    }
}
