// Small working replacement of the web game service: the HTTP front (POST http://game.example/*.php with form fields, JSON answers).
// Start: dotnet run --project stubs/WebGameServer -- --urls http://127.0.0.1:5080
// The game keeps its URLs; point the standard proxy setting at the server: HTTP_PROXY=http://127.0.0.1:5080
// (Kestrel answers the proxy-form request "POST http://game.example/getinput.php" by its path).
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Http;
using Microsoft.Extensions.DependencyInjection;

namespace WebGameServer;

public static class Server
{
	public const string DEFAULT_URL = "http://127.0.0.1:5080";

	/// <summary>
	/// Builds the server (not started); its WebGameService is the singleton in app.Services.
	/// Without --urls it listens on DEFAULT_URL; --urls http://127.0.0.1:0 takes a free port (read app.Urls after StartAsync).
	/// </summary>
	public static WebApplication Build(string[] args)
	{
		var builder = WebApplication.CreateBuilder(args);
		if (string.IsNullOrEmpty(builder.Configuration["urls"])) {
			builder.WebHost.UseUrls(DEFAULT_URL);
		}
		var service = new WebGameService();
		builder.Services.AddSingleton(service);
		var app = builder.Build();
		Map(app, "creategame.php", f => service.CreateGame(f["GameName"], f["AppName"]));
		Map(app, "getinput.php", f => service.GetInput(f["GameId"]));
		Map(app, "deletegame.php", f => service.DeleteGame(f["GameId"]));
		Map(app, "addoutput.php", f => service.AddOutput(f["gameId"], f["playerId"], f["output"]));
		Map(app, "joingame.php", f => service.JoinGame(f["GameName"], f["PlayerName"]));
		Map(app, "addinput.php", f => service.AddInput(f["GameId"], f["GameName"], f["PlayerId"], f["Input"]));
		return app;
	}

	public static void Main(string[] args)
	{
		Build(args).Run();
	}

	// A missing field reads as null (the form collection ignores the case of field names).
	static void Map(WebApplication app, string page, Func<IFormCollection, string> handle)
	{
		app.MapPost("/" + page, async (HttpRequest request) => {
			var form = request.HasFormContentType ? await request.ReadFormAsync() : FormCollection.Empty;
			return Results.Content(handle(form), "application/json");
		});
	}
}
