using UnityEngine;
using UnityEngine.Networking;

public class PlayerManager : NetworkBehaviour
{
    //Vida do player
    [Header("Vida maxima")]
    public float maxHP = 100f;
    private float currentHP;

    private bool playerReady;

    //Identificação do player na partida
    public int playerID;
    public int kills;

    //Pontos da arma: D (dano), R (alcance) e S (velocidade).
    [Header("Pontos da arma")]
    public int weaponD;
    public int weaponR;
    public int weaponS;
    public float baseDamage;
    public float baseRange;

    public Transform gunBarrel;

    private gameStateManager gameState;

    void Start()
    {
        currentHP = maxHP;
        gameState = GameObject.Find("gameStateManager").GetComponent<gameStateManager>();

        // Every player is the same prefab, so on a copy that is not this machine's player the
        // parts that read this machine's mouse and the cameras are turned off.
        if (!isLocalPlayer)
        {
            GetComponentInChildren<gunController>().enabled = false;
            GetComponentInChildren<playerLook>().enabled = false;
            foreach (Camera cam in GetComponentsInChildren<Camera>())
            {
                cam.enabled = false;
            }
        }
    }

    public float getCurrentHP { get { return currentHP; } }

    public bool getPlayerReadyState { get { return playerReady; } }

    public bool getGameHasStarted { get { return gameState.HasGameStarted; } }

    public bool getLocalConfirmation { get { return isLocalPlayer; } }

    public int getPlayerID { get { return playerID; } }

    public void getWeaponStatus(ref int d, ref int r, ref int s)
    {
        d = weaponD;
        r = weaponR;
        s = weaponS;
    }

    public Transform GetCurrentGunBarrel()
    {
        return gunBarrel;
    }

    //Tomar dano no servidor
    public void TakeDmg(float dmgAmount)
    {
        currentHP -= dmgAmount;
        RpcUpdatePlayerHp(currentHP);
    }

    public void changePlayerReady()
    {
        CmdChangePlayerReady();
    }

    public void playerShoot()
    {
        CmdPlayerShoot();
    }

    public void playerKillConfirm()
    {
        kills++;
    }

    [Command]
    private void CmdChangePlayerReady()
    {
        playerReady = !playerReady;
        RpcUpdatePlayerReady(playerReady);
    }

    [Command]
    private void CmdPlayerShoot()
    {
        // Mob layer only, as the GUI aim; damage and range add the weapon points to their bases.
        RaycastHit raycastHit;
        if (Physics.Raycast(gunBarrel.position, gunBarrel.forward, out raycastHit, baseRange + weaponR, 1 << 10))
        {
            if (raycastHit.transform.tag == "specie" || raycastHit.transform.tag == "giant")
            {
                raycastHit.transform.GetComponent<MobController>().TakeDamage(baseDamage + weaponD, playerID);
            }
        }
    }

    [ClientRpc]
    private void RpcUpdatePlayerHp(float cHp)
    {
        if (!isServer)
        {
            currentHP = cHp;
        }
    }

    [ClientRpc]
    private void RpcUpdatePlayerReady(bool ready)
    {
        if (!isServer)
        {
            playerReady = ready;
        }
    }
}
