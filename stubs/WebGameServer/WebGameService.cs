// Small working replacement of the web game service: the games, their players, inputs and outputs, kept in memory.
using System.Text;
using System.Text.Encodings.Web;
using System.Text.Json;

namespace WebGameServer;

/// <summary>
/// One method per endpoint; each takes the form fields as posted (null when missing) and returns the JSON answer.
/// Errors are answered as {"Error":"..."}. Thread-safe.
/// </summary>
public class WebGameService
{
	class Game
	{
		public int m_id;
		public string m_name = "";
		public int m_nextPlayerId = 1;
		public Dictionary<int, string> m_players = new();
		public List<(int playerId, string text)> m_inputs = new();
		public Dictionary<int, List<string>> m_outputs = new();
	}

	static readonly JsonSerializerOptions JSON_OPTIONS = new() { Encoder = JavaScriptEncoder.UnsafeRelaxedJsonEscaping };

	readonly object m_lock = new();
	readonly Dictionary<int, Game> m_games = new();
	int m_nextGameId = 1;

	// creategame.php: GameName, AppName -> {"GameId":n}
	public string CreateGame(string? gameName, string? appName)
	{
		lock (m_lock) {
			if (string.IsNullOrWhiteSpace(gameName)) {
				return Error("Game name missing");
			}
			if (FindGame(null, gameName) != null) {
				return Error("Game name already in use");
			}
			var game = new Game { m_id = m_nextGameId++, m_name = gameName.Trim() };
			m_games.Add(game.m_id, game);
			return Json(new { GameId = game.m_id });
		}
	}

	// getinput.php: GameId -> {"Players":[id,"name",...],"Inputs":[id,"text",...]}, the inputs since the last poll, HTML-encoded
	public string GetInput(string? gameId)
	{
		lock (m_lock) {
			var game = FindGame(gameId, null);
			if (game == null) {
				return Error("Unknown game");
			}
			var players = new List<object>();
			foreach (var player in game.m_players) {
				players.Add(player.Key);
				players.Add(HtmlEncode(player.Value));
			}
			var inputs = new List<object>();
			foreach (var input in game.m_inputs) {
				inputs.Add(input.playerId);
				inputs.Add(HtmlEncode(input.text));
			}
			game.m_inputs.Clear();
			return Json(new { Players = players, Inputs = inputs });
		}
	}

	// deletegame.php: GameId -> {"Ok":true}
	public string DeleteGame(string? gameId)
	{
		lock (m_lock) {
			var game = FindGame(gameId, null);
			if (game == null) {
				return Error("Unknown game");
			}
			m_games.Remove(game.m_id);
			return Ok();
		}
	}

	// addoutput.php: gameId, playerId, output -> {"Ok":true}; kept for that player
	public string AddOutput(string? gameId, string? playerId, string? output)
	{
		lock (m_lock) {
			var game = FindGame(gameId, null);
			if (game == null) {
				return Error("Unknown game");
			}
			int id = FindPlayer(game, playerId);
			if (id < 0) {
				return Error("Unknown player");
			}
			if (!game.m_outputs.TryGetValue(id, out var outputs)) {
				outputs = new List<string>();
				game.m_outputs.Add(id, outputs);
			}
			outputs.Add(output ?? "");
			return Ok();
		}
	}

	// joingame.php (audience): GameName (any case), PlayerName -> {"PlayerId":n}
	public string JoinGame(string? gameName, string? playerName)
	{
		lock (m_lock) {
			var game = FindGame(null, gameName);
			if (game == null) {
				return Error("Unknown game");
			}
			if (string.IsNullOrWhiteSpace(playerName)) {
				return Error("Player name missing");
			}
			int id = game.m_nextPlayerId++;
			game.m_players.Add(id, playerName.Trim());
			return Json(new { PlayerId = id });
		}
	}

	// addinput.php (audience): GameId or GameName, PlayerId, Input -> {"Ok":true}
	public string AddInput(string? gameId, string? gameName, string? playerId, string? input)
	{
		lock (m_lock) {
			var game = FindGame(gameId, gameName);
			if (game == null) {
				return Error("Unknown game");
			}
			int id = FindPlayer(game, playerId);
			if (id < 0) {
				return Error("Unknown player");
			}
			game.m_inputs.Add((id, input ?? ""));
			return Ok();
		}
	}

	// By id when one is given, otherwise by name, ignoring case.
	Game? FindGame(string? gameId, string? gameName)
	{
		if (!string.IsNullOrEmpty(gameId)) {
			return int.TryParse(gameId, out int id) && m_games.TryGetValue(id, out var game) ? game : null;
		}
		if (string.IsNullOrWhiteSpace(gameName)) {
			return null;
		}
		return m_games.Values.FirstOrDefault(g => string.Equals(g.m_name, gameName.Trim(), StringComparison.OrdinalIgnoreCase));
	}

	static int FindPlayer(Game game, string? playerId)
	{
		return int.TryParse(playerId, out int id) && game.m_players.ContainsKey(id) ? id : -1;
	}

	// The five characters HTML reserves, as the game's DecodeHtmlChars turns them back.
	static string HtmlEncode(string text)
	{
		var sb = new StringBuilder(text.Length);
		foreach (char c in text) {
			switch (c) {
				case '&': sb.Append("&amp;"); break;
				case '<': sb.Append("&lt;"); break;
				case '>': sb.Append("&gt;"); break;
				case '"': sb.Append("&quot;"); break;
				case '\'': sb.Append("&#39;"); break;
				default: sb.Append(c); break;
			}
		}
		return sb.ToString();
	}

	static string Json(object value) => JsonSerializer.Serialize(value, JSON_OPTIONS);
	static string Ok() => Json(new { Ok = true });
	static string Error(string message) => Json(new { Error = message });
}
