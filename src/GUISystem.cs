/*
 * Refreshes HUD text every frame from PlayerManager. Before the game starts, it shows the ready
 * state and dash placeholders. Afterwards, it shows the player's HP and casts a ray from the
 * current gun barrel. The name and HP of a mob the ray hits are shown in the target fields.
 */
using UnityEngine;
using UnityEngine.UI;

public class GUISystem : MonoBehaviour
{
    public PlayerManager playerManager;

    [Header("textos da arma")]
    public Text playerHpText;
    public Text targetNameText;
    public Text targetCurrentHp;
    public Text targetMaxHp;

    //Variáveis do raycast
    RaycastHit raycastHit;
    int layerMask;
    
    void Start()
    {
        // Only bit 10 is set, so the raycast hits only colliders on layer index 10.
        layerMask = 1 << 10;
    }

    void Update()
    {
        weaponDisplay();
    }

    //Função atuliza os dados da GUI
    private void weaponDisplay ()
    {
       if(!playerManager.getGameHasStarted) 
        {
            if(playerManager.getPlayerReadyState)
            {
                playerHpText.text = "READY!";
            }
            else {
                playerHpText.text = "NOT READY!";
            }

            targetNameText.text = "Press R to set!";
            targetCurrentHp.text = "-----";
            targetMaxHp.text = "-----";
            // Returning here skips the HP and raycast display until the game has started.
            return;
        }
       playerHpText.text = playerManager.getCurrentHP.ToString();

        //Check na mira
        raycastHit = new RaycastHit();
        // The ray reaches 1000 units along the barrel's forward axis. A miss falls to the else
        // branch, which resets the target texts.
        if(Physics.Raycast(playerManager.GetCurrentGunBarrel().position, playerManager.GetCurrentGunBarrel().forward, out raycastHit, 1000f, layerMask))
        {
            //Checar se o target é um alvo válido.
            if(raycastHit.transform.tag == "specie" || raycastHit.transform.tag == "giant")
            {
                // Objects tagged specie or giant must carry a MobController, since each
                // GetComponent result is used directly.
                targetNameText.text = raycastHit.transform.GetComponent<MobController>().GetMobName;
                targetCurrentHp.text = raycastHit.transform.GetComponent<MobController>().getMobHp.ToString();
                targetMaxHp.text = raycastHit.transform.GetComponent<MobController>().getMobMaxHp.ToString();
            }
            else
            {
                targetNameText.text = "-----";
                targetCurrentHp.text = "-----";
                targetMaxHp.text = "-----";
            }
        }
        else
        {
            targetNameText.text = "-----";
            targetCurrentHp.text = "-----";
            targetMaxHp.text = "-----";
        }
    }
}
