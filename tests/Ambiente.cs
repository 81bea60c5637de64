/*
 * Sets up one shared environment for both test classes: a fresh local database, a local HTTP
 * server process, and a proxy that sends later web requests to that server. Dispose stops the
 * server and deletes its data folder. Parallel runs are turned off because the tests share the
 * working folder, the database, the config and log files, and the global proxy.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Net;
using Mono.Data.Sqlite;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace GarriRen.Tests
{
    /// <summary>
    /// Runs the tests as the program runs: from /, beside a dbColetor.sdf made from the shipped schema, with the
    /// web-service stand-in started on this machine and the vendor's host names reached through the proxy setting.
    /// </summary>
    public class Ambiente : IDisposable
    {
        public const string Host = "127.0.0.1:8099";
        public static readonly string PastaPrograma = Path.GetDirectoryName(typeof(Auxiliar).Assembly.Location);
        /// <summary>
        /// A new folder name for each fixture, handed to the server as --dados and deleted in
        /// Dispose.
        /// </summary>
        public readonly string Dados = Path.Combine(Path.GetTempPath(), "garriren-" + Guid.NewGuid());
        private Process servidor;

        public Ambiente()
        {
            Environment.CurrentDirectory = "/";
            string banco = Path.Combine(PastaPrograma, "dbColetor.sdf");
            // File.Delete does nothing when the file is missing, so the first run works too;
            // deleting it makes every run start from the schema and the rows below.
            File.Delete(banco);
            using (SqliteConnection conexao = new SqliteConnection("Data Source=" + banco))
            {
                conexao.Open();
                new SqliteCommand(File.ReadAllText(Path.Combine(PastaPrograma, "dbColetor.sql")) + @"
                    INSERT INTO INT_SAU_Pessoa (PES_CODIGO, PES_NOME, PES_EMPRESA, PES_DATA_NASCIMENTO) VALUES
                        (1, 'Carla Reis', 'Beta', '1990-01-31'), (2, 'Ana Costa', 'Acme', '1980-05-17'), (3, 'Bruno Dias', 'Acme', '1975-12-01');
                    INSERT INTO INT_SAU_ArquivoDigital VALUES (1, 5, 'ASS', 'png');
                    INSERT INTO INT_SAU_ArquivoConteudo VALUES (2, 1, 'p1bnRhcw==   ', 10), (1, 1, 'cGFydGVzIG', 10);", conexao).ExecuteNonQuery();
            }
            string standIn = Path.GetFullPath(Path.Combine(PastaPrograma, "../../../../stubs/AssinaturaDigital/bin", new DirectoryInfo(PastaPrograma).Parent.Name, "net10.0/AssinaturaDigital.dll"));
            this.servidor = Process.Start(new ProcessStartInfo("dotnet", "\"" + standIn + "\" --urls http://" + Host + " --dados \"" + this.Dados + "\" --Logging:LogLevel:Default=Warning") { UseShellExecute = false });
            // Polls until the server answers, allowing up to 200 failures 300 ms apart, about 60
            // seconds; the 201st failure escapes the filter and fails the fixture.
            for (int tentativa = 0; ; tentativa++)
            {
                try
                {
                    new WebClient().DownloadData("http://" + Host + "/files/4kb.txt");
                    break;
                }
                catch (WebException) when (tentativa < 200)
                {
                    System.Threading.Thread.Sleep(300);
                }
            }
            // Set only after the server is up, so the polling above does not go through it.
            WebRequest.DefaultWebProxy = new WebProxy("http://" + Host);
        }

        public void Dispose()
        {
            this.servidor.Kill();
            Directory.Delete(this.Dados, true);
        }
    }

    [CollectionDefinition("GarriRen")]
    public class ColecaoGarriRen : ICollectionFixture<Ambiente>
    {
    }
}
