/*
 * Tests the calls that go to the web service, and the signing code, all against the local server
 * that Ambiente starts. Some tests write files under the fixture's Dados folder, which the server
 * reads, before calling Auxiliar. Documents are sent with retornaDocumento or built through a
 * popup's script manager, then fetched back with buscaDocumento for checking.
 */
using System;
using System.IO;
using System.Linq;
using System.Security.Cryptography.Pkcs;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using iTextSharp.text.pdf;
using Xunit;

namespace GarriRen.Tests
{
    [Collection("GarriRen")]
    public class ServicoTests
    {
        private readonly Ambiente ambiente;

        public ServicoTests(Ambiente ambiente)
        {
            // xUnit passes in the shared fixture, which is used here for its Dados folder.
            this.ambiente = ambiente;
        }

        [Fact]
        public void TesteDeComunicacaoDevolveATextoDoServico()
        {
            Assert.Contains("42", Auxiliar.testeComunicacao(Ambiente.Host, "http", 42));
        }

        [Fact]
        public void AtualizacaoTrazAMaiorVersaoEOArquivoDela()
        {
            string pasta = Directory.CreateDirectory(Path.Combine(this.ambiente.Dados, "atualizacao", "1")).FullName;
            File.WriteAllText(Path.Combine(pasta, "9"), "antiga");
            // Worked example: versions 9 and 12 must compare as numbers, so 12 wins even though
            // the text 9 sorts after 12.
            File.WriteAllText(Path.Combine(pasta, "12"), "atual");
            Assert.Equal(12L, Auxiliar.retornaVersaoAtual());
            Assert.Equal("atual", Encoding.ASCII.GetString(Auxiliar.retornaArquivoDownload(12)));
        }

        [Fact]
        public void CarimboDeTempoTrazOEnderecoDoClienteOuVazio()
        {
            string pasta = Directory.CreateDirectory(Path.Combine(this.ambiente.Dados, "carimbo")).FullName;
            File.WriteAllText(Path.Combine(pasta, "3"), "http://carimbo.example/tsa\n");
            // The file's trailing newline is not part of the result, and client 4, which has no
            // file, gives an empty string.
            Assert.Equal("http://carimbo.example/tsa", Auxiliar.buscaServidorCarimboTempo(Ambiente.Host, "http", 3));
            Assert.Equal(string.Empty, Auxiliar.buscaServidorCarimboTempo(Ambiente.Host, "http", 4));
        }

        [Fact]
        public void DocumentoDevolvidoVoltaIgualDaBusca()
        {
            // All 5003 bytes must come back unchanged.
            byte[] documento = Encoding.UTF8.GetBytes(new string('x', 5000) + "fim");
            Assert.True(Auxiliar.retornaDocumento(documento, 77, Ambiente.Host, false, "http", 1, 1));
            Assert.Equal(documento, Auxiliar.buscaDocumento(77, Ambiente.Host, "http", 1, 1));
        }

        private static X509Certificate2 Certificado()
        {
            X509Store store = new X509Store(StoreName.My, StoreLocation.CurrentUser);
            store.Open(OpenFlags.ReadOnly);
            // Same choice as the program makes: the first certificate in the personal store that
            // has a private key.
            return store.Certificates.Cast<X509Certificate2>().First(c => c.HasPrivateKey);
        }

        private static frmPopup.ScriptManager Popup(out frmPopup popup)
        {
            // Each call shows a new popup; the script manager's document calls close it, which the
            // tests check with IsDisposed.
            popup = new frmPopup();
            popup.Show();
            return new frmPopup.ScriptManager(popup);
        }

        [Fact]
        public void DocumentoDoSistemaEhGeradoEmPdfOuTexto()
        {
            frmPopup popup;
            Popup(out popup).geraDocumentoSistema("81", "A-5", "M-2", "3", "Atestado de Saúde Ocupacional", "01/12/2026", "medico", "ASO", Ambiente.Host, "http", 1, true);
            Assert.True(popup.IsDisposed);
            PdfReader pdf = new PdfReader(Auxiliar.buscaDocumento(81, Ambiente.Host, "http", 1, 1));
            // The page content holds the text as a literal string, so the name is searched there,
            // cut off before its accented letter.
            Assert.Contains("(Atestado de Sa", Encoding.GetEncoding(1252).GetString(pdf.GetPageContent(1)));

            Popup(out popup).geraDocumentoSistema("82", "A-5", "M-2", "3", "Ficha clínica", "01/12/2026", "medico", "FC", Ambiente.Host, "http", 1, false);
            // Text mode must give exactly the seven lines, in order, each ended by the platform's
            // newline.
            Assert.Equal("Ficha clínica\r\nTipo: FC\r\nModelo: M-2\r\nRevisão: 3\r\nData de referência: 01/12/2026\r\nUsuário: medico\r\nCódigo auxiliar: A-5\r\n".Replace("\r\n", Environment.NewLine),
                Encoding.UTF8.GetString(Auxiliar.buscaDocumento(82, Ambiente.Host, "http", 1, 1)));
        }

        [Fact]
        public void DocumentoAssinadoTemAssinaturaValidaDoCertificadoDoUsuario()
        {
            frmPopup popup;
            Popup(out popup).geraDocumentoSistema("83", "", "", "", "Laudo", "", "", "", Ambiente.Host, "http", 1, true);
            // Type 2 signs the PDF made just above as the patient's signature.
            Popup(out popup).assinarDocumento(83, 2, Ambiente.Host, "http", 1);
            Assert.True(popup.IsDisposed);
            AcroFields campos = new PdfReader(Auxiliar.buscaDocumento(83, Ambiente.Host, "http", 1, 1)).AcroFields;
            string nome = campos.GetSignatureNames().Cast<string>().Single();
            // VerifySignature checks the CMS against the signed byte range, and the signer must be
            // the user's certificate.
            PdfPkcs7 assinatura = campos.VerifySignature(nome);
            Assert.True(assinatura.Verify());
            Assert.Equal(Certificado().RawData, assinatura.SigningCertificate.GetEncoded());
        }

        [Fact]
        public void DocumentoAcessoEhUmaAssinaturaCmsDestacada()
        {
            string texto = new Auxiliar().DocumentoAcesso();
            // The string carries the signature's bytes two per char, so copying the chars back
            // gives twice as many bytes as the text has characters.
            byte[] bytes = new byte[texto.Length * 2];
            Buffer.BlockCopy(texto.ToCharArray(), 0, bytes, 0, bytes.Length);
            SignedCms cms = new SignedCms();
            cms.Decode(bytes);
            // Because the signature is detached, the signed content is not inside the CMS.
            Assert.Empty(cms.ContentInfo.Content);
            Assert.Equal(Certificado().RawData, cms.SignerInfos.Cast<SignerInfo>().Single().Certificate.RawData);
        }
    }
}
