/*
 * Signs with the first certificate in the current user's personal store that has a private key, in
 * two forms: a detached CMS signature over raw bytes, and a signature embedded inside a stored
 * PDF. For the PDF, assinarDocumento fetches the file through Auxiliar and reserves room for the
 * signature. It then signs every byte outside that room with the same CMS routine, writes the
 * result into the room and sends the file back. geraDocumentoSistema builds a document as a PDF or
 * as UTF-8 text and sends it the same way, and comprimeArquivo zlib-compresses a byte array.
 */
using System;
using System.IO;
using System.Security.Cryptography.Pkcs;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using System.Windows.Forms;
using iTextSharp.text;
using iTextSharp.text.pdf;
using Org.BouncyCastle.X509;

namespace GarriRen
{
    class AssinaturaDigital
    {
        /// <summary>
        /// The user's certificate is the first one with a private key in the personal store; without one the user is told
        /// and null is returned.
        /// </summary>
        static X509Certificate2 certificadoUsuario()
        {
            X509Store store = new X509Store(StoreName.My, StoreLocation.CurrentUser);
            store.Open(OpenFlags.ReadOnly);
            X509Certificate2 certificado = null;
            // When several certificates have private keys, enumeration order decides which one
            // wins; the tests pick theirs the same way, so both agree.
            foreach (X509Certificate2 cert in store.Certificates)
            {
                if (cert.HasPrivateKey)
                {
                    certificado = cert;
                    break;
                }
            }
            // Closing the store does not stop the chosen certificate from being used for signing
            // afterwards.
            store.Close();
            if (certificado == null)
            {
                MessageBox.Show("Nenhum certificado digital encontrado.");
            }
            return certificado;
        }

        /// <summary>
        /// A detached CMS signature of conteudo with the user's certificate; empty when there is no certificate.
        /// No caller asks for a timestamp, so carimboTempo and servidorCarimboTempo are not used.
        /// </summary>
        public static byte[] SignDetached(byte[] conteudo, bool carimboTempo, string servidorCarimboTempo)
        {
            X509Certificate2 certificado = certificadoUsuario();
            if (certificado == null)
            {
                return new byte[0];
            }
            return assinaCms(conteudo, certificado);
        }

        static byte[] assinaCms(byte[] conteudo, X509Certificate2 certificado)
        {
            // Passing true makes the signature detached: Encode leaves conteudo out, so a verifier
            // needs the same bytes alongside it.
            SignedCms cms = new SignedCms(new ContentInfo(conteudo), true);
            // The signature is made with the certificate's private key; certificadoUsuario only
            // returns certificates that have one.
            cms.ComputeSignature(new CmsSigner(certificado));
            return cms.Encode();
        }

        /// <summary>
        /// Signs the stored PDF inside itself and sends it back; tipoAssinatura 2 is the patient's signature.
        /// </summary>
        public static bool assinarDocumento(int codigoDocumento, int tipoAssinatura, string host, string protocolo, int codigoCliente)
        {
            X509Certificate2 certificado = certificadoUsuario();
            if (certificado == null)
            {
                return false;
            }
            PdfReader reader = new PdfReader(Auxiliar.buscaDocumento(codigoDocumento, host, protocolo, codigoCliente, 1));
            MemoryStream assinado = new MemoryStream();
            // The null char keeps the PDF's own version, and the signed file is built in assinado.
            PdfStamper stamper = PdfStamper.CreateSignature(reader, assinado, '\0');
            PdfSignatureAppearance aparencia = stamper.SignatureAppearance;
            // No private key goes to iText, only the certificate converted from its DER bytes to a
            // BouncyCastle one; the signature itself is made below by assinaCms.
            aparencia.SetCrypto(null, new Org.BouncyCastle.X509.X509Certificate[] { new X509CertificateParser().ReadCertificate(certificado.RawData) }, null, PdfSignatureAppearance.SelfSigned);
            PdfSignature dicionario = new PdfSignature(PdfName.AdobePpklite, new PdfName("adbe.pkcs7.detached"));
            dicionario.Date = new PdfDate(aparencia.SignDate);
            dicionario.Name = certificado.GetNameInfo(X509NameType.SimpleName, false);
            aparencia.CryptoDictionary = dicionario;
            // The CMS must fit in these 8192 bytes, or Array.Copy below throws.
            int tamanhoAssinatura = 8192;
            System.util.NullValueDictionary<PdfName, int> reserva = new System.util.NullValueDictionary<PdfName, int>();
            // Contents is written as hex between angle brackets, so 8192 bytes reserve 8192 × 2 +
            // 2 = 16386 characters in the file.
            reserva[PdfName.Contents] = tamanhoAssinatura * 2 + 2;
            // PreClose writes the file with the placeholder and fixes the byte range the signature
            // will cover, so it must run before RangeStream is read.
            aparencia.PreClose(reserva);

            // The range stream's Read returns -1, not 0, at its end.
            Stream intervalo = aparencia.RangeStream;
            // The range stream yields every byte of the file except the reserved Contents, which
            // is exactly what the CMS must sign.
            MemoryStream conteudo = new MemoryStream();
            byte[] buffer = new byte[4096];
            int n;
            while ((n = intervalo.Read(buffer, 0, buffer.Length)) > 0)
            {
                conteudo.Write(buffer, 0, n);
            }
            // The array starts zero-filled, so a shorter CMS leaves trailing zeros that pad the
            // placeholder to its reserved size.
            byte[] assinatura = new byte[tamanhoAssinatura];
            byte[] cms = assinaCms(conteudo.ToArray(), certificado);
            Array.Copy(cms, assinatura, cms.Length);
            PdfDictionary atualizacao = new PdfDictionary();
            atualizacao.Put(PdfName.Contents, new PdfString(assinatura).SetHexWriting(true));
            // Close puts the hex signature into the placeholder and finishes assinado; until then
            // assinado is incomplete.
            aparencia.Close(atualizacao);

            // The signed bytes go back under the same codigoDocumento they were fetched from, so
            // the next fetch returns the signed file, as the tests check.
            return Auxiliar.retornaDocumento(assinado.ToArray(), codigoDocumento, host, tipoAssinatura == 2, protocolo, codigoCliente, 1);
        }

        /// <summary>
        /// Builds the document from its data, as a PDF or as text, while a progress bar moves through the lines, and sends it
        /// under codigoBase.
        /// </summary>
        public static bool geraDocumentoSistema(string codigoBase, string codigoAuxiliar, string codigoModelo, string revisao, string nome, string dataReferencia, string usuario, string tipoDocumento, string host, string protocolo, int codigoCliente, bool geraPDF)
        {
            string[] linhas = { nome, "Tipo: " + tipoDocumento, "Modelo: " + codigoModelo, "Revisão: " + revisao, "Data de referência: " + dataReferencia, "Usuário: " + usuario, "Código auxiliar: " + codigoAuxiliar };
            // The bar's range is the number of lines, seven, and it advances once per line below.
            frmBarraProgresso barra = new frmBarraProgresso(linhas.Length);
            barra.Show();

            // The Document is created in both modes, but it is opened, filled and closed only when
            // geraPDF is set.
            Document document = new Document(PageSize.A4);
            MemoryStream memoryStream = new MemoryStream();
            StringBuilder texto = new StringBuilder();
            if (geraPDF)
            {
                // The writer must be attached before Open, and it writes the PDF into
                // memoryStream.
                PdfWriter.GetInstance(document, memoryStream);
                document.Open();
            }
            foreach (string linha in linhas)
            {
                if (geraPDF)
                    document.Add(new Paragraph(linha));
                else
                    texto.AppendLine(linha);
                barra.barraProgresso.Value++;
                // Lets the window repaint the bar while this work runs on the UI thread.
                Application.DoEvents();
            }
            if (geraPDF)
                document.Close();
            // Text mode ends each line with AppendLine's Environment.NewLine and encodes the
            // result as UTF-8 with no byte-order mark.
            byte[] documento = geraPDF ? memoryStream.ToArray() : Encoding.UTF8.GetBytes(texto.ToString());

            // codigoBase must be numeric, or Convert.ToInt32 throws before anything is sent; false
            // is the flag assinarDocumento passes for any tipoAssinatura other than 2.
            bool retorno = Auxiliar.retornaDocumento(documento, Convert.ToInt32(codigoBase), host, false, protocolo, codigoCliente, 1);
            barra.Close();
            return retorno;
        }

        public static byte[] comprimeArquivo(byte[] array)
        {
            MemoryStream memoryStreamOut = new MemoryStream();
            // ZlibStream wraps the deflate data in the zlib header and checksum.
            Ionic.Zlib.ZlibStream stream = new Ionic.Zlib.ZlibStream(memoryStreamOut, Ionic.Zlib.CompressionMode.Compress);
            stream.Write(array, 0, array.Length);
            // Close flushes the last compressed block, so it must come before ToArray; empty input
            // still yields the header and checksum.
            stream.Close();
            return memoryStreamOut.ToArray();
        }
    }
}
