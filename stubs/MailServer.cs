// Stand-in for the SMTP server, for tries and tests only: SmtpServer on 127.0.0.1, port 587, offering STARTTLS with a
// self-signed certificate for localhost that it makes at start and writes out as a PEM file.
// Each message it accepts is saved as an .eml file in its folder, after an X-Envelope-To line naming its recipients.
using System.Buffers;
using System.Net;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using SmtpServer;
using SmtpServer.Protocol;
using SmtpServer.Storage;

namespace Stubs;

public class MailServer : MessageStore
{
    readonly string folder;

    public MailServer(string folder)
    {
        this.folder = Directory.CreateDirectory(folder).FullName;
    }

    /// <summary>Listens until the token is cancelled.</summary>
    public Task StartAsync(string certificatePem, CancellationToken cancellationToken)
    {
        var request = new CertificateRequest("CN=localhost", RSA.Create(2048), HashAlgorithmName.SHA256, RSASignaturePadding.Pkcs1);
        var names = new SubjectAlternativeNameBuilder();
        names.AddDnsName("localhost");
        request.CertificateExtensions.Add(names.Build());
        var certificate = request.CreateSelfSigned(DateTimeOffset.Now.AddDays(-1), DateTimeOffset.Now.AddYears(1));
        File.WriteAllText(certificatePem, certificate.ExportCertificatePem());

        var options = new SmtpServerOptionsBuilder().ServerName("localhost")
            .Endpoint(endpoint => endpoint.Endpoint(new IPEndPoint(IPAddress.Loopback, 587)).Certificate(certificate))
            .Build();
        var services = new SmtpServer.ComponentModel.ServiceProvider();
        services.Add(this);
        return new SmtpServer.SmtpServer(options, services).StartAsync(cancellationToken);
    }

    /// <summary>
    /// Every message is saved to a file and answered Ok; nothing is relayed or delivered, unlike a
    /// real SMTP server.
    /// </summary>
    public override async Task<SmtpResponse> SaveAsync(ISessionContext context, IMessageTransaction transaction,
        ReadOnlySequence<byte> buffer, CancellationToken cancellationToken)
    {
        var path = Path.Combine(folder, $"{DateTime.Now:yyyyMMdd-HHmmss-fff}-{Guid.NewGuid():N}.eml");
        var envelope = $"X-Envelope-To: {string.Join(", ", transaction.To.Select(to => $"{to.User}@{to.Host}"))}\r\n";
        await File.WriteAllBytesAsync(path, [.. System.Text.Encoding.ASCII.GetBytes(envelope), .. buffer.ToArray()], cancellationToken);
        return SmtpResponse.Ok;
    }
}
