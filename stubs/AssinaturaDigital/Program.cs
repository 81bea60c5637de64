// Stand-in for the signature web service (/ixverentools/AssinaturaDigital.asmx) that GarriRen calls, which can't be had
// here: the operations GarriRen invokes, over SOAP with SoapCore, keeping documents and update files in a data folder
// (--dados), plus /files/4kb.txt for the connection check. Start: dotnet AssinaturaDigital.dll --urls http://127.0.0.1:8090 --dados DIR
using System.IO.Compression;
using System.ServiceModel;
using SoapCore;

var builder = WebApplication.CreateBuilder(args);
builder.Services.AddSoapCore();
builder.Services.AddSingleton(new AssinaturaDigital(builder.Configuration["dados"] ?? "dados"));
var app = builder.Build();
((IApplicationBuilder)app).UseSoapEndpoint<AssinaturaDigital>("/ixverentools/AssinaturaDigital.asmx", new SoapEncoderOptions(), SoapSerializer.XmlSerializer);
app.MapGet("/files/4kb.txt", () => new string('0', 4096));
app.Run();

[ServiceContract(Namespace = "http://tempuri.org/")]
public class AssinaturaDigital(string dados)
{
    [OperationContract]
    public string testeComunicacao(int codigoCliente) => "Comunicação estabelecida com o cliente " + codigoCliente + ".";

    /// <summary>Update files are kept as atualizacao/SISTEMA/VERSAO; -1 when there is none.</summary>
    [OperationContract]
    public long referenciaAtualizacaoDownload(int sistema) =>
        Directory.GetFiles(Pasta("atualizacao", sistema)).Select(f => long.Parse(Path.GetFileName(f))).DefaultIfEmpty(-1).Max();

    [OperationContract]
    public byte[] buscaArquivoDownload(int sistema, int versao) => Comprime(File.ReadAllBytes(Path.Combine(Pasta("atualizacao", sistema), versao.ToString())));

    [OperationContract]
    public string retornaServidorCarimboTempo(int codigoCliente) => File.ReadAllText(Path.Combine(Pasta("carimbo"), codigoCliente.ToString())).Trim();

    [OperationContract]
    public byte[] buscaDocumentoComprimido(int codigo, int codigoCliente, int tabela) => Comprime(File.ReadAllBytes(Path.Combine(Pasta("documentos", codigoCliente, tabela), codigo.ToString())));

    [OperationContract]
    public bool retornaDocumentoComprimido(byte[] arquivo, int codigo, bool assinaturaPaciente, int codigoCliente, int tabela)
    {
        using var saida = new MemoryStream();
        new ZLibStream(new MemoryStream(arquivo), CompressionMode.Decompress).CopyTo(saida);
        File.WriteAllBytes(Path.Combine(Pasta("documentos", codigoCliente, tabela), codigo.ToString()), saida.ToArray());
        return true;
    }

    string Pasta(params object[] partes) => Directory.CreateDirectory(Path.Combine([dados, .. partes.Select(p => p.ToString())])).FullName;

    static byte[] Comprime(byte[] conteudo)
    {
        using var saida = new MemoryStream();
        using (var zlib = new ZLibStream(saida, CompressionLevel.Optimal)) zlib.Write(conteudo);
        return saida.ToArray();
    }
}
