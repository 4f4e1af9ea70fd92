// Stand-in for the app's own server, which is not in the repository: see ApiHost.
ZalratorApi.ApiHost.Build(args).Run();
