// Starts the ELDEDEX Data Server replacement: dotnet run --project stubs/EldedexServer -- --urls http://127.0.0.1:5080
using Microsoft.Extensions.Hosting;

EldedexServer.Server.Start(args).App.WaitForShutdown();
