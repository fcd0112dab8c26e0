// Stand-in for the product's web site: the two connector APIs over HTTPS on localhost, from site.json.
// At start it makes a self-signed certificate for localhost and writes its PEM to --CertFile (the connector
// trusts it through SSL_CERT_FILE). It also stands in for the remote machine: a TCP listener on
// --MachinePort that holds each session open until the client closes it.
using System.Net;
using System.Net.Sockets;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Text.Json.Nodes;

var builder = WebApplication.CreateBuilder(args);
var site = JsonNode.Parse(File.ReadAllText(Path.Combine(AppContext.BaseDirectory, "site.json")));
var port = builder.Configuration.GetValue("Port", 5443);
var machinePort = builder.Configuration.GetValue("MachinePort", 33890);
var certFile = builder.Configuration["CertFile"] ?? Path.Combine(Path.GetTempPath(), "fenlelio-site.pem");

using var key = RSA.Create(2048);
var request = new CertificateRequest("CN=localhost", key, HashAlgorithmName.SHA256, RSASignaturePadding.Pkcs1);
var names = new SubjectAlternativeNameBuilder();
names.AddDnsName("localhost");
request.CertificateExtensions.Add(names.Build());
var certificate = request.CreateSelfSigned(DateTimeOffset.Now.AddDays(-1), DateTimeOffset.Now.AddYears(1));
File.WriteAllText(certFile, certificate.ExportCertificatePem());
builder.WebHost.ConfigureKestrel(kestrel => kestrel.ListenLocalhost(port, listen => listen.UseHttps(certificate)));

var machine = new TcpListener(IPAddress.Loopback, machinePort);
machine.Start();
_ = Task.Run(async () =>
{
    while (true)
    {
        var session = await machine.AcceptTcpClientAsync();
        _ = session.GetStream().CopyToAsync(Stream.Null).ContinueWith(_ => session.Dispose());
    }
});

var app = builder.Build();
app.MapGet("/api/Connectors/GetConnection", (Guid connectionId, string decryptionKey) =>
{
    var connection = site["connections"].AsArray().FirstOrDefault(c => Guid.Parse((string)c["id"]) == connectionId);
    if (connection == null)
    {
        return Results.Text($"Connection {connectionId} not found", statusCode: 404);
    }

    return (string)connection["key"] == decryptionKey ? Results.Json(connection) : Results.Text("Wrong decryption key", statusCode: 403);
});
app.MapGet("/api/Connectors/GetRdpSessionConfiguration", (Guid userId) =>
{
    var configuration = site["rdpConfigurations"][userId.ToString()];
    return configuration == null
        ? Results.Text($"No RDP configuration for user {userId}", statusCode: 404)
        : Results.Json(new JsonObject { ["rdpConfiguration"] = configuration.DeepClone() });
});
Console.WriteLine($"Certificate: {certFile}; remote machine: 127.0.0.1:{machinePort}");
app.Run();
