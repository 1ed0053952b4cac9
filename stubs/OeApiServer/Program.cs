// Runs the stand-in token server: dotnet run --project stubs/OeApiServer -- [port] [expires_in]
using System;
using System.Threading;
using OeApiServer;

var port = args.Length > 0 ? int.Parse(args[0]) : 5080;
var expiresIn = args.Length > 1 ? int.Parse(args[1]) : 3600;
using var server = new TokenServer(port, expiresIn);
server.Start();
Console.WriteLine($"Token server listening on http://localhost:{port}/");
Thread.Sleep(Timeout.Infinite);
