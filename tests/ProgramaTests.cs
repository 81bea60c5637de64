/*
 * Tests Auxiliar's local features, the main window and the reader test screen, all sharing the
 * Ambiente fixture. Several tests read the program's log.txt and find the line from their own call
 * by a timestamp set days back, which no other call writes. The helpers drive the window through
 * its named controls. Popups are closed from a timer, because opening one blocks.
 */
using System;
using System.Data;
using System.Data.SqlServerCe;
using System.IO;
using System.Linq;
using System.Net;
using System.Windows.Forms;
using System.Xml;
using DPUruNet;
using Xunit;

namespace GarriRen.Tests
{
    [Collection("GarriRen")]
    public class ProgramaTests
    {
        private static string Log()
        {
            // log.txt is read from beside the program's assembly, not from the working folder.
            return File.ReadAllText(Path.Combine(Ambiente.PastaPrograma, "log.txt"));
        }

        [Fact]
        public void VerificacaoDeConexaoDistingueSemConexaoDeConectadoERegistraAmbas()
        {
            // Setting the time a day back makes this timestamp unique in the log, so the Contains
            // checks can only match this test's lines.
            DateTime agora = DateTime.Now.AddDays(-1);
            try
            {
                // A proxy on port 9 of this machine, where nothing listens in this setup, forces
                // the -1 result; finally restores the shared proxy even when the assertion fails.
                WebRequest.DefaultWebProxy = new WebProxy("http://127.0.0.1:9");
                Assert.Equal(-1, Auxiliar.CheckInternetSpeed(agora));
            }
            finally
            {
                WebRequest.DefaultWebProxy = new WebProxy("http://" + Ambiente.Host);
            }
            // One second later, through the working proxy, the result must fall between 0 and 1.
            Assert.InRange(Auxiliar.CheckInternetSpeed(agora.AddSeconds(1)), 0, 1);
            // A log line is the event name padded to 20 characters, a space, and the time given to
            // the call.
            Assert.Contains("ConectionFail".PadRight(20) + " " + agora.ToString(), Log());
            Assert.Contains("InternetSpeed".PadRight(20) + " " + agora.AddSeconds(1).ToString(), Log());
        }

        private static string[] Pesquisa(frmMain tela, string filtro, string opcao)
        {
            tela.Controls["txtFiltro"].Text = filtro;
            ((RadioButton)tela.Controls[opcao]).Checked = true;
            ((Button)tela.Controls["btnPesquisar"]).PerformClick();
            DataTable pacientes = (DataTable)((DataGridView)tela.Controls["dgvPacientes"]).DataSource;
            // A null DataSource means no Paciente table came back, which counts as no names.
            return pacientes == null ? new string[0] : pacientes.Rows.Cast<DataRow>().Select(r => (string)r["Nome"]).ToArray();
        }

        [Fact]
        public void ColetorListaTodosEFiltraPorNomeOuEmpresaExatosOuComPorcento()
        {
            frmMain tela = new frmMain(0);
            tela.Show();
            DataTable todos = (DataTable)((DataGridView)tela.Controls["dgvPacientes"]).DataSource;
            // Rows come back sorted by name, whatever order Ambiente inserted them in.
            Assert.Equal(new[] { "Ana Costa", "Bruno Dias", "Carla Reis" }, todos.Rows.Cast<DataRow>().Select(r => (string)r["Nome"]));
            Assert.Equal("17/05/1980", todos.Rows[0]["Nascimento"]);
            Assert.Equal(new[] { "Bruno Dias" }, Pesquisa(tela, "Bruno Dias", "rbNome"));
            // Without % the filter must match the whole value, so Bruno alone finds nothing.
            Assert.Empty(Pesquisa(tela, "Bruno", "rbNome"));
            Assert.Equal(new[] { "Ana Costa", "Bruno Dias" }, Pesquisa(tela, "Acme", "rbEmpresa"));
            // Worked example: %et% matches only the company Beta; %r% below matches Bruno Dias and
            // Carla Reis, while Ana Costa has no r.
            Assert.Equal(new[] { "Carla Reis" }, Pesquisa(tela, "%et%", "rbEmpresa"));
            Assert.Equal(new[] { "Bruno Dias", "Carla Reis" }, Pesquisa(tela, "%r%", "rbNome"));
            tela.Close();
        }

        [Fact]
        public void ModoOnlineAbreNoNavegadorOServidorDaConfiguracao()
        {
            frmMain tela = new frmMain(1);
            // These values come from the config.aux shipped beside the program.
            Assert.Equal("http://127.0.0.1:8090", objConfig.servidor);
            Assert.Equal("127.0.0.1:8090", objConfig.webService);
            Assert.Equal("scanner", objConfig.pastaScanner);
            Assert.IsType<frmMain.ScriptManager>(((WebBrowser)tela.Controls["webBrowser1"]).ObjectForScripting);
        }

        private static void FechaPopup(Action<frmPopup> acao)
        {
            // A Forms timer ticks on the UI thread, so it still fires inside ShowDialog's modal
            // loop; it checks every 100 ms and acts once, on the first open popup.
            Timer relogio = new Timer { Interval = 100 };
            relogio.Tick += (s, e) =>
            {
                frmPopup popup = Application.OpenForms.OfType<frmPopup>().FirstOrDefault();
                if (popup != null)
                {
                    relogio.Stop();
                    acao(popup);
                }
            };
            relogio.Start();
        }

        [Fact]
        public void PopupDevolveOItemEscolhidoOuNuloQuandoPedeAtualizacao()
        {
            frmMain tela = new frmMain(1);
            tela.Show();
            frmMain.ScriptManager pagina = (frmMain.ScriptManager)((WebBrowser)tela.Controls["webBrowser1"]).ObjectForScripting;
            string url = "http://" + Ambiente.Host + "/files/4kb.txt";

            // The timer is armed before abrePopup because ShowDialog blocks this test until the
            // popup closes.
            FechaPopup(popup => new frmPopup.ScriptManager(popup).registraSelecao("7", "Audiometria"));
            objItem item = pagina.abrePopup(url, "hdnExame", "upExame");
            // The return target passed to abrePopup comes back together with the pick.
            Assert.Equal(new[] { "7", "Audiometria", "hdnExame", "upExame" }, new[] { item.codigo, item.item, item.variavelRetorno, item.uPanel });

            FechaPopup(popup => new frmPopup.ScriptManager(popup).fechaAtualiza());
            Assert.Null(pagina.abrePopup(url, "hdnExame", "upExame"));
            tela.Close();
        }

        [Fact]
        public void ConfiguracaoGravadaVoltaNosItens()
        {
            string arquivo = Path.Combine(Ambiente.PastaPrograma, "config.aux");
            // The file is restored in finally so that other tests keep the shipped configuration.
            byte[] original = File.ReadAllBytes(arquivo);
            try
            {
                XmlDocument config = new XmlDocument();
                config.LoadXml("<Config><Aplicacao Servidor=\"https://saude.example/sistema/login.aspx\" Pasta=\"digitalizados\" WebService=\"saude.example\" Atualizacao=\"2\"/></Config>");
                Assert.True(Auxiliar.gravaArquivoConfiguracao(config));
                string[] itens = Auxiliar.retornaItensConfiguracao();
                // Item 0 is the Servidor value with its last path segment removed.
                Assert.Equal(new[] { "https://saude.example/sistema", "digitalizados", "saude.example", "2" }, new[] { itens[0], itens[4], itens[5], itens[6] });
            }
            finally
            {
                File.WriteAllBytes(arquivo, original);
            }
        }

        private static int AbertosNoBanco()
        {
            // Counts this process's open file descriptors that point at dbColetor.sdf; it reads
            // /proc, so it works only on Linux.
            return Directory.GetFiles("/proc/self/fd").Count(f => (Mono.Unix.UnixPath.TryReadLink(f) ?? "").EndsWith("dbColetor.sdf"));
        }

        [Fact]
        public void ArquivoGuardadoEmPartesVoltaInteiroSemDeixarOBancoAbertoEExisteSoNoTipoGuardado()
        {
            int abertos = AbertosNoBanco();
            string[] arquivo = Auxiliar.montaArquivo("5", "ASS");
            // An equal count before and after shows that montaArquivo closed its connection.
            Assert.Equal(abertos, AbertosNoBanco());
            // In Ambiente the part whose first column is 2 is inserted before the one with 1 and
            // carries trailing spaces, yet the joined text must come out whole.
            Assert.Equal("partes juntas", System.Text.Encoding.ASCII.GetString(Auxiliar.StrToByteArray(arquivo[0])));
            Assert.Equal("png", arquivo[1]);
            SqlCeConnection conexao = Auxiliar.sqlConn();
            conexao.Open();
            Assert.True(Auxiliar.existeArquivo("5", "ASS", conexao));
            // Existence depends on the type as well: record 5 is stored only as ASS.
            Assert.False(Auxiliar.existeArquivo("5", "FOTO", conexao));
            conexao.Close();
        }

        [Fact]
        public void IdadeMudaNoAniversario()
        {
            DateTime aniversario = DateTime.Today.AddYears(-40);
            // A birthday today gives 40; a birthday tomorrow has not arrived yet, so the age is
            // 39.
            Assert.Equal(40, Auxiliar.retornaIdade(aniversario));
            Assert.Equal(39, Auxiliar.retornaIdade(aniversario.AddDays(1)));
        }

        [Fact]
        public void CodigoDaGuiaConfereODigitoModulo11()
        {
            Assert.True(Auxiliar.validaCodigoGuia("123545"));
            // Changing a single digit, the fourth, must break the check.
            Assert.False(Auxiliar.validaCodigoGuia("123645"));
            Assert.Equal(0, Auxiliar.DigitoModulo11(6));
            // A 17-digit input must be rejected with an Exception.
            Assert.Throws<Exception>(() => Auxiliar.DigitoModulo11(12345678901234567));
        }

        [Fact]
        public void UsoDeBandaRegistraOQueFoiRecebidoEntreDuasChamadas()
        {
            DateTime antes = DateTime.Now.AddDays(-2), depois = antes.AddSeconds(1);
            Auxiliar.CheckBandwidthUsage(antes);
            // A null Proxy bypasses the shared proxy, so the download really crosses the network
            // and shows up in the usage.
            using (WebClient cliente = new WebClient { Proxy = null })
            {
                cliente.DownloadData("http://deb.debian.org/debian/dists/bookworm/InRelease");
            }
            Auxiliar.CheckBandwidthUsage(depois);
            string linha = Log().Split('\n').Single(l => l.StartsWith("BandwidthUsage".PadRight(20) + " " + depois.ToString()));
            // The usage value starts at character 52 of the log line and must be above zero.
            Assert.True(double.Parse(linha.Substring(52)) > 0, linha);
        }

        [Fact]
        public void TesteAbreOLeitorOBotaoReiniciaOLeitorAbertoEOStatusCalibraQuemPrecisa()
        {
            teste tela = new teste();
            Reader leitor = ReaderCollection.GetReaders()[0];
            // Starting the reader busy lets the click show that it resets the reader to ready.
            leitor.Status.Status = Constants.ReaderStatuses.DP_STATUS_BUSY;
            tela.Show();
            ((Button)tela.Controls["button1"]).PerformClick();
            Assert.Equal(Constants.ReaderStatuses.DP_STATUS_READY, leitor.Status.Status);
            leitor.Status.Status = Constants.ReaderStatuses.DP_STATUS_NEED_CALIBRATION;
            // With calibration needed, GetStatus must leave the reader ready again.
            tela.GetStatus();
            Assert.Equal(Constants.ReaderStatuses.DP_STATUS_READY, leitor.Status.Status);
            tela.Close();
        }
    }
}
