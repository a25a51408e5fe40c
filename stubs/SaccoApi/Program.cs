// Stands in for the Sacco's server. Run it with
//   dotnet run --project stubs/SaccoApi -- --urls http://127.0.0.1:5080
// and point the app at it with SACCO_API_URL=http://127.0.0.1:5080/api/ (see SaccoServer.cs for
// starting it inside a test process).
await SaccoApi.SaccoServer.Build(args).RunAsync();
