// Stand-in for the sync server: dotnet run --project stubs/SyncServer --urls http://127.0.0.1:5080
SyncServer.SyncServerApp.Build(args).Run();
