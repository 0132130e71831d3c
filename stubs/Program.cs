// Stand-ins for the servers the worker service talks to, for tries and tests only:
// SQL Server (TdsServer, on 127.0.0.1, port 1433 unless --port says otherwise), loaded with the .sql files named,
// and the SMTP server (MailServer, on 127.0.0.1:587), saving mail in the folder mail/
// and its certificate in localhost.pem, both in the current folder.
using Stubs;

var port = 1433;
var scripts = new List<string>();
for (var i = 0; i < args.Length; i++)
{
    if (args[i] == "--port")
        port = int.Parse(args[++i]);
    else
        scripts.Add(args[i]);
}

var sqlServer = new TdsServer(port);
foreach (var script in scripts)
    sqlServer.Load(script);
sqlServer.Start();
Console.WriteLine($"SQL Server stand-in listening on 127.0.0.1:{port}");

var mailServer = new MailServer("mail").StartAsync("localhost.pem", CancellationToken.None);
Console.WriteLine($"SMTP stand-in listening on 127.0.0.1:587, saving mail in {Path.GetFullPath("mail")}");

await mailServer;
