/// <summary>
/// Static game-wide values, which Example.Start resets to false and 0 for each new game.
/// </summary>
public static class GameState
{
    public static bool gameInProgress;
    public static int numPlayersConnected;
    public static bool GamePaused;
}
