// Fast accessors for Systems

public static class Systems
{
    /// <summary>
    /// Each property looks up its singleton on every access; nothing is cached here.
    /// </summary>
    public static SystemMain Main { get { return Singleton<SystemMain>.Get; } }
    public static SystemPlayers Players { get { return Singleton<SystemPlayers>.Get; } }
    public static SystemInput Input { get { return Singleton<SystemInput>.Get; } }
    /// <summary>
    /// Audio is reached through SingletonAuto rather than Singleton.
    /// </summary>
    public static SystemAudio Audio { get { return SingletonAuto<SystemAudio>.Get; } }
    public static SystemDebug Debug { get { return Singleton<SystemDebug>.Get; } }
    public static SystemSave Save { get { return Singleton<SystemSave>.Get; } }
    public static SystemTime Time { get { return Singleton<SystemTime>.Get; } }
    public static SystemWebGameController WebGameController { get { return Singleton<SystemWebGameController>.Get; } }

    /// <summary>
    /// Reaches SystemMain's options data on every access.
    /// </summary>
    public static SystemMain.OptionsData OptionsData { get { return Singleton<SystemMain>.Get.GetOptionsData(); } }

    public static Game Game { get { return Singleton<Game>.Get; } }

    /// <summary>
    /// Initialised, Valid, Enabled and Active all return the same
    /// Singleton&lt;SystemPlayers&gt;.GetValid() result, and IsNull returns its negation; none of
    /// them checks the other systems.
    /// </summary>
    public static bool Initialised
    {
        get
        {
            return Singleton<SystemPlayers>.GetValid();
        }
    }

    public static bool Valid
    {
        get
        {
            return Singleton<SystemPlayers>.GetValid();
        }
    }

    public static bool Enabled
    {
        get
        {
            return Singleton<SystemPlayers>.GetValid();
        }
    }

    public static bool Active
    {
        get
        {
            return Singleton<SystemPlayers>.GetValid();
        }
    }

    public static bool IsNull
    {
        get
        {
            return !Singleton<SystemPlayers>.GetValid();
        }
    }
}
