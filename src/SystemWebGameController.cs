/*
 * Lets phones join a local game through a web service: CreateGame posts a game name and stores the
 * returned GameId, and from then on GetInput, run manually or by the Update countdown, posts that
 * id. From each response it syncs the player dictionary and splits every input string into an
 * event name and data. It then calls the handlers registered under that upper-cased name.
 * SendOutput posts text to a single player, and destroying the object sends a delete request for
 * the active game. All requests are WWW form posts awaited in coroutines.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System;
using System.Text;
using SimpleJSON;

public class SystemWebGameController : Singleton<SystemWebGameController>
{
    /// <summary>
    /// Receives null when the game was created, otherwise a message built from the transport error,
    /// the response's Error entry or a parse failure.
    /// </summary>
    public delegate void CallbackGameCreate(string error);

    /// <summary>
    /// Receives null after a successful poll, otherwise the transport, Error-entry or parse
    /// message.
    /// </summary>
    public delegate void CallbackGetInput(string error);

    /// <summary>
    /// One entry per player id reported by the service; m_input collects every input string
    /// received for that player, HTML-decoded, in arrival order.
    /// </summary>
    public class WebPlayer
    {
        public uint m_id;
        public string m_name;
        public List<string> m_input = new List<string>();
    }

    /// <summary>
    /// Set true only after a successful creation; it gates polling and the destroy requests.
    /// </summary>
    bool m_gameActive;

    /// <summary>
    /// Seconds from the end of one poll to the start of the next; any negative value disables
    /// automatic polling, so GetInput must be called instead.
    /// </summary>
    [Tooltip("If -1 input must be polled manually")]
    [SerializeField]
    float m_inputPollMinTime = -1;

    /// <summary>
    /// Sentinel until CreateGame succeeds; sent as the game id with every later request.
    /// </summary>
    uint m_gameId = UInt32.MaxValue;

    string m_gameName = string.Empty;
    /// <summary>
    /// Countdown driven by Update: zero or more while waiting for the next automatic poll, and
    /// negative while a request is in flight, so polls never overlap.
    /// </summary>
    float m_inputPollMinTimer = -1;
    Dictionary<uint, WebPlayer> m_players = new Dictionary<uint, WebPlayer>();

    /// <summary>
    /// Keyed by upper-cased event name; each value is a multicast delegate taking the player id and
    /// the text after the first colon.
    /// </summary>
    private Dictionary<string, System.Action<int, string>> m_inputCallbacks = new Dictionary<string, System.Action<int, string>>();

    // Urls
    static readonly string URL_CREATEGAME = "http://game.example/creategame.php";
    static readonly string URL_GETINPUT = "http://game.example/getinput.php";
    static readonly string URL_DESTROYGAME = "http://game.example/deletegame.php";
    static readonly string URL_ADDOUTPUT = "http://game.example/addoutput.php";

    static readonly char[] ACTION_DELIMITER = new char[] { ':' };

    public bool GetGameActive()
    {
        return m_gameActive;
    }

    public string GetGameName()
    {
        return m_gameName;
    }

    public void CreateGame(string name, CallbackGameCreate callback = null)
    {
        StartCoroutine(CoroutineCreateGame(name, callback));
    }

    public List<WebPlayer> GetPlayers()
    {
        // Returns a copy, so callers can iterate while a poll adds or removes players.
        return new List<WebPlayer>(m_players.Values);
    }

    /// <summary>
    /// Unlike DestroyGame, returns the started request so the caller can yield on it; returns null
    /// when no game is active.
    /// </summary>
    public WWW StartDestroyGame()
    {
        if (m_gameActive)
        {
            // build and start the POST request
            WWWForm form = new WWWForm();
            form.AddField("GameId", m_gameId.ToString(), Encoding.UTF8);

            WWW destroyDl = new WWW(URL_DESTROYGAME, form);
            m_gameActive = false;

            return destroyDl;
        }
        return null;
    }

    /// <summary>
    /// Constructing the WWW starts the request; nothing here waits for it or reads its result.
    /// </summary>
    public void DestroyGame()
    {
        if (m_gameActive)
        {
            // build and start the POST request
            WWWForm form = new WWWForm();
            form.AddField("GameId", m_gameId.ToString(), Encoding.UTF8);

            new WWW(URL_DESTROYGAME, form);
            m_gameActive = false;
        }
    }

    IEnumerator CoroutineDestroyGame(WWW download)
    {
        // wait until the download is done:
        yield return download;


    }

    /// <summary>
    /// Runs one poll; with automatic polling enabled, the timer is re-armed when the poll finishes.
    /// </summary>
    public void GetInput(CallbackGetInput callbackGetInput = null)
    {
        StartCoroutine(CoroutineGetInput(callbackGetInput));
    }

    public string GetNextInput(int playerId)
    {
        return null;
    }

    public void SendOutput(uint playerId, string data)
    {
        StartCoroutine(CoroutineSendOutput(playerId, data));
    }

    /// <summary>
    /// Upper-casing matches ParseInput, which upper-cases incoming names, so registration is
    /// case-insensitive; another handler for an existing name is combined into that delegate.
    /// </summary>
    public void AddInputCallback(string eventName, System.Action<int, string> onInput)
    {
        eventName = eventName.ToUpper();
        System.Action<int, string> nul;
        if (m_inputCallbacks.TryGetValue(eventName, out nul))
        {
            m_inputCallbacks[eventName] += onInput;
        }
        else
        {
            m_inputCallbacks.Add(eventName, onInput);
        }
    }

    /// <summary>
    /// Removing the last handler leaves a null delegate under the key, which dispatch skips.
    /// </summary>
    public void RemoveInputCallback(string eventName, System.Action<int, string> onInput)
    {
        eventName = eventName.ToUpper();
        System.Action<int, string> nul;
        if (m_inputCallbacks.TryGetValue(eventName, out nul))
        {
            m_inputCallbacks[eventName] -= onInput;
        }
    }

    public void RemoveInputCallbacks(string eventName)
    {
        eventName = eventName.ToUpper();
        m_inputCallbacks.Remove(eventName);
    }

    IEnumerator CoroutineSendOutput(uint playerId, string data)
    {
        // build and start the POST request
        WWWForm form = new WWWForm();
        form.AddField("gameId", m_gameId.ToString(), Encoding.UTF8);
        form.AddField("playerId", playerId.ToString(), Encoding.UTF8);
        form.AddField("output", data, Encoding.UTF8);

        WWW download = new WWW(URL_ADDOUTPUT, form);

        // wait until the download is done:
        yield return download;

        Debug.Log(download.text);
    }

    /// <summary>
    /// The instance persists across scene loads, so the session and its callbacks outlive the scene
    /// that created them.
    /// </summary>
    void Awake()
    {
        SetSingleton();
        DontDestroyOnLoad(this);
    }

    /// <summary>
    /// Counts down only while the timer is armed; reaching zero starts one poll, and that poll
    /// re-arms the timer when it completes.
    /// </summary>
    void Update()
    {
        if (m_inputPollMinTimer >= 0.0f)
        {
            m_inputPollMinTimer -= Time.deltaTime;

            if (m_inputPollMinTimer <= 0.0f)
            {
                m_inputPollMinTimer = -1;
                GetInput();
            }
        }
    }

    IEnumerator CoroutineCreateGame(string gameName, CallbackGameCreate callback)
    {
        string error = null;

        // Stored before the request, so GetGameName returns this name even if creation fails.
        m_gameName = gameName;

        // create the form the send the POST request through
        WWWForm form = new WWWForm();
        form.AddField("GameName", gameName, Encoding.UTF8);
        form.AddField("AppName", "datetech", Encoding.UTF8);

        // build and start the POST request
        WWW download = new WWW(URL_CREATEGAME, form);

        // wait until the download is done:
        yield return download;

        if (!string.IsNullOrEmpty(download.error))
        {
            error = "Error creating game: " + download.error;
            Debug.Log(error);
        }
        else
        {
            // A parse exception and a reported Error entry both end up in error; GameId is read
            // only when neither occurs.
            try
            {
                JSONNode parsed = JSON.Parse(download.text);

                var error2 = parsed["Error"];
                if (error2 != null)
                {
                    error = "Error creating game: " + error2.Value;

                    Debug.Log("WebGameController: " + error);
                }
                else
                {
                    // Success
                    m_gameId = (uint)parsed["GameId"].AsInt;
                }
            }
            catch (Exception e)
            {
                error = "Error creating game: Ask alex...";
                Debug.Log("WebGameController: Exception: " + e.Message);
            }
        }

        // For next time
        if (string.IsNullOrEmpty(error))
        {
            Debug.Log("WebGameController: Created Game: " + gameName);
            m_gameActive = true;
            // Arming the timer here is what starts automatic polling.
            if (m_inputPollMinTime >= 0.0f)
            {
                m_inputPollMinTimer = m_inputPollMinTime;
            }
        }
        else
        {
            Debug.Log("WebGameController: Failed to create Game: " + gameName);
        }

        if (callback != null)
        {
            callback.Invoke(error);
        }
    }

    IEnumerator CoroutineGetInput(CallbackGetInput callback)
    {
        // Without an active game no request is made, the callback is not invoked and the timer is
        // not re-armed.
        if (!m_gameActive)
        {
            yield break;
        }

        string error = null;

        // create the form the send the POST request through
        WWWForm form = new WWWForm();
        form.AddField("GameId", m_gameId.ToString(), Encoding.UTF8);

        // build and start the POST request
        WWW wwwReq = new WWW(URL_GETINPUT, form);

        // wait until the download is done:
        yield return wwwReq;

        if (!string.IsNullOrEmpty(wwwReq.error))
        {
            error = "Error getting input: " + wwwReq.error;
            Debug.Log(error);
        }

        JSONNode parsed = null;
        if (string.IsNullOrEmpty(error))
        {
            try
            {
                parsed = JSON.Parse(wwwReq.text);
            }
            catch (Exception e)
            {
                error = "Error getting input: Ask alex...";
                Debug.Log("WebGameController: Exception: " + e.Message);
            }
        }

        if (string.IsNullOrEmpty(error))
        {
            var error2 = parsed["Error"];
            if (error2 != null)
            {
                error = "Error getting input: " + error2.Value;

                Debug.Log("WebGameController: " + error);
            }
        }

        // No error, we can parse !! \o/
        if (string.IsNullOrEmpty(error))
        {
            Dictionary<uint, bool> allPlayers = new Dictionary<uint, bool>();

            // Players arrive as a flat array of alternating id and name, e.g. [3,"Ann",7,"Bo"]:
            // i=0 reads id 3, ++i reads Ann, the loop moves to 2 for 7 and Bo, then i=4 fails i<3;
            // a trailing unpaired element is skipped.
            var players = parsed["Players"].AsArray;
            for (int i = 0; i < players.Count - 1; ++i)
            {
                uint playerId = (uint)players[i].AsInt;
                string playerName = players[++i].Value.DecodeHtmlChars();

                // Existing players keep their first name; only new ids are added.
                if (!m_players.ContainsKey(playerId))
                {
                    m_players.Add(playerId, new WebPlayer() { m_id = playerId, m_name = playerName });
                }
                allPlayers[playerId] = true;
            }

            // Ids missing from this response are collected first and removed afterwards, since a
            // Dictionary cannot be modified while it is enumerated.
            List<uint> removePlayers = new List<uint>();
            foreach (var player in m_players)
            {
                if (!allPlayers.ContainsKey(player.Key))
                {
                    removePlayers.Add(player.Key);
                }

            }
            foreach (var playerId in removePlayers)
            {
                m_players.Remove(playerId);
            }

            // Inputs use the same id/value pairing; each is stored on its player if that id is
            // known, and dispatched to the callbacks either way.
            var inputs = parsed["Inputs"].AsArray;
            for (int i = 0; i < inputs.Count - 1; ++i)
            {
                uint playerId = (uint)inputs[i].AsInt;
                string playerInput = inputs[++i].Value.DecodeHtmlChars();

                WebPlayer nul;
                if (m_players.TryGetValue(playerId, out nul))
                {
                    m_players[playerId].m_input.Add(playerInput);
                }

                string eventName;
                string eventData;
                // e.g. "jump:left" reaches the JUMP handlers with data "left".
                if (ParseInput(playerInput, out eventName, out eventData))
                {
                    System.Action<int, string> inputcall;
                    if (m_inputCallbacks.TryGetValue(eventName, out inputcall))
                    {
                        if (inputcall != null)
                        {
                            inputcall.Invoke((int)playerId, eventData);
                        }
                    }
                }
            }
        }

        // For next time
        if (m_inputPollMinTime >= 0.0f)
        {
            // Re-armed even after an error, so automatic polling keeps retrying.
            m_inputPollMinTimer = m_inputPollMinTime;
        }

        if (callback != null)
        {
            callback.Invoke(error);
        }
    }

    /// <summary>
    /// Splits at the first colon only: "vote:a:b" gives VOTE and "a:b", "ready" gives READY with
    /// null data, and null or empty input returns false.
    /// </summary>
    bool ParseInput(string input, out string eventName, out string data)
    {
        if (string.IsNullOrEmpty(input))
        {
            eventName = null;
            data = null;
            return false;
        }

        // should look like "EVENT_NAME:data" | eventName = EVENT_NAME
        eventName = null;

        string[] split = input.Split(ACTION_DELIMITER, 2);
        if (split.Length < 1)
        {
            eventName = null;
            data = null;
            return false;
        }

        eventName = split[0].ToUpper();
        if (split.Length > 1)
        {
            data = split[1];
        }
        else
        {
            data = null;
        }

        return true;
    }

    /// <summary>
    /// Compares the event name case-insensitively with the enum's member names; empty input or no
    /// match returns default(tEnum), so callers can't tell a match on the default member from a
    /// failure.
    /// </summary>
    public tEnum ParseInput<tEnum>(string input, out string data) where tEnum : struct, IConvertible
    {
        string eventName;
        if (!ParseInput(input, out eventName, out data))
        {
            // Returns default
            return default(tEnum);
        }

        // Trys to parse the enum
        foreach (tEnum e in System.Enum.GetValues(typeof(tEnum)))
        {
            if (e.ToString().ToUpper() == eventName.ToUpper())
            {
                return e;
            }
        }

        // Returns default
        return default(tEnum);
    }

    public void Test()
    {
        StartCoroutine(CoroutineGetInput(null));
    }

    void OnApplicationQuit()
    {

    }

    void OnDestroy()
    {
        // Sends the delete request for an active session when this object is destroyed.
        DestroyGame();
    }
}
