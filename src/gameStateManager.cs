/*
 * Keeps the match-started flag. On the server, Update checks the live objects tagged Player each
 * frame; once every one's PlayerManager reports ready, it sets the flag and calls RpcStartGame so
 * clients set theirs. PlayerManager.getGameHasStarted reads the flag.
 */
using UnityEngine;
using UnityEngine.Networking;

public class gameStateManager : NetworkBehaviour
{
    private bool gameHasStarted;

    void Start()
    {
        gameHasStarted = false;
    }

    void Update()
    {
        // The server starts the match once every player is ready; it stays started.
        if (!isServer || gameHasStarted)
        {
            return;
        }

        GameObject[] players = GameObject.FindGameObjectsWithTag("Player");
        // Without this check, an empty scene would count as all players ready.
        if (players.Length == 0)
        {
            return;
        }
        foreach (GameObject player in players)
        {
            if (!player.GetComponent<PlayerManager>().getPlayerReadyState)
            {
                return;
            }
        }

        gameHasStarted = true;
        RpcStartGame();
    }

    [ClientRpc]
    private void RpcStartGame()
    {
        gameHasStarted = true;
    }

    public bool HasGameStarted { get { return gameHasStarted; } }
}
