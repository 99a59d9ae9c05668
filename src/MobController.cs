using UnityEngine;
using UnityEngine.AI;
using UnityEngine.Networking;

public class MobController : NetworkBehaviour
{
    public enum mobType {giant02, species001, species003, species005}

    //Identificação do Mob
    public string mobName;

    // Hp do mob tipado como float
    [Header("Vida maxima")]
    public float maxHP;
    private float currentHP;

    //Range do mob
    public float mobRange;

    //Prefab de particula do alvo
    public ParticleSystem targetPositionIdicator;

    //Prefab das particulas da metereo
    public ParticleSystem meteorSParticleSystem;

    [SerializeField]private GameObject explosionPrefab;
    [SerializeField] private GameObject mobAttackObject;
    private GameObject objToSpawn;

    //Controle do mob
    public GameObject AIController;
    private MobAiController mobAiController;
    private short currentMobState;
    private bool mobIsMoving;
    private Vector3 targetPosition;

    //Aparência com a mira
    private MeshRenderer mobMeshrender;

    //Posição do Spawn
    private Transform mobSpawn;

    //Agent do NavMesh
    private NavMeshAgent mobAgent;

    //Controle do tipo do Mob
    public mobType mob;

    private float attackTimer;
    public float timeToAttaque;
    public float attaqueInterval;
    // Start is called before the first frame update
    void Start()
    {
        //Get Components to Mob
        mobMeshrender = GetComponent<MeshRenderer>();
        // The agent is switched off on every instance here, including the server; movement comes
        // from the AI controller, not this agent.
        mobAgent = GetComponent<NavMeshAgent>();
        
        //NavMesh da client precisa ser desligado 
        mobAgent.enabled = false;

        //Ligar partículas
        targetPositionIdicator.Play();
        meteorSParticleSystem.Play();

        // Only the server owns HP and AI state; clients get them through the ClientRpc calls
        // below, and their own AI object is destroyed.
        if(isServer)
        {
            //HP no servidor
            currentHP = maxHP;
            RpcUpdateMobHp(currentHP);

            //AI do Mob
            mobAiController = AIController.GetComponent<MobAiController>();
            RpcupdateMobState(mobAiController.GetMobAIState);

            //Block to do spawning function
            mobSpawn = GameObject.Find("mobSpawner").transform;

            //Boolean para Controlar se o mob Esta se Movendo

            mobIsMoving = mobAiController.IsMobMoving;
            RpcUpdateMobIsMoving(mobIsMoving);
        }
        else
        {
            // Full HP until the server's RpcUpdateMobHp arrives, so LateUpdate does not destroy a
            // living mob.
            currentHP = maxHP;

            //Destruir Componente de AI do Mob
            Destroy(AIController);
        }
    }

    void Update ()
    {
        if(isServer)
        {
            //Update mob controller
            mobAiController.AIUpdate();

            //Updata mob state
            currentMobState = mobAiController.GetMobAIState;
            RpcupdateMobState(currentMobState); 

            // targetPosition is refreshed only in state 0; in other states the last value keeps
            // being sent, so the indicator and explosion point stay put.
            if(currentMobState == 0)
            {
                targetPosition = mobAiController.GetTargetPosition;

            }
            // Sent every frame, so clients follow the target with no separate change check.
            RpcSetTargetIndicator(targetPosition);
        }
        // States 0 and 2 hide the mesh and show the meteor particles; every other state shows the
        // mesh and stops both particle systems.
        if (currentMobState == 0 || currentMobState == 2)
        {
            //Remove a mesh
            mobMeshrender.enabled = false;

            //Movendo o target idicator
            if(currentMobState == 0)
            {
                targetPositionIdicator.transform.position = targetPosition;
                if (!targetPositionIdicator.isPlaying) { 
                    targetPositionIdicator.Play();
                }
            }
            else
            {
                if(targetPositionIdicator.isPlaying)
                {
                    targetPositionIdicator.Stop();
                }
            }

            if(!meteorSParticleSystem.isPlaying){
                meteorSParticleSystem.Play();
            }
        }
        else
        {
            //Parar as Particulas
            if(targetPositionIdicator.isPlaying)
            {
                targetPositionIdicator.Stop();
            }
            if(meteorSParticleSystem.isPlaying)
            {
                meteorSParticleSystem.Stop();
            }

            //Ativa Mesh
            mobMeshrender.enabled = true;
        }
    }

    /// <summary>
    /// Runs after Update, so a mob whose HP reached zero this frame still gets its last state and
    /// RPCs sent before it is destroyed.
    /// </summary>
    void LateUpdate ()
    {
        //Destruir o mob sem vida
        if(currentHP <= 0f)
        {
            Destroy(gameObject);
        }
    }


    //Seus métodos esta aqui
    [ClientRpc]
    private void RpcUpdateMobHp(float cHp)
    {
        // The server already holds the value it sent, so only clients overwrite their copy.
        if(!isServer){
            currentHP = cHp;
        }
    }
    
    [ClientRpc]
    private void RpcupdateMobState(short mobState)
    {
        if(!isServer){
            currentMobState = mobState;
        }
    }

    [ClientRpc]
    private void RpcUpdateMobIsMoving (bool serverIsMobMoving){
        if(!isServer){
            mobIsMoving = serverIsMobMoving;
        }
    }

    [ClientRpc]
    private void RpcSetTargetIndicator (Vector3 targetPosition)
    {
        // Unlike the other RPCs this one is not guarded, and on the server it writes back the
        // value it just sent.
        this.targetPosition = targetPosition;
    }

    public float getMobHp {get { return currentHP;}}

    public float getMobMaxHp {get { return maxHP;}}

    public string GetMobName { get { return mobName;}}

    public float GetMobRange {get { return mobRange;}}

    public Transform GetMobSpawnerPosition { get {return mobSpawn;}}

    //Tomar dano e matar
    public void TakeDamage (float dmgAmount, int playerID)
    {
        // A mob already at zero HP is dead and takes no more hits, so its kill is credited once.
        if(currentHP <= 0f) return;
        Debug.Log("damage taked: "+dmgAmount);
        // No lower clamp: HP may go negative, and any value at or below zero counts as dead in
        // LateUpdate.
        currentHP -= dmgAmount;
        if(currentHP <= 0f)
        {
            GameObject[] playerGameObjectsAtScreen = GameObject.FindGameObjectsWithTag("Player");
            foreach (GameObject player in playerGameObjectsAtScreen)
            {
                // The kill is credited to every tagged Player whose ID matches the attacker, so
                // duplicate IDs would each get a kill.
                if(player.GetComponent<PlayerManager>().getPlayerID == playerID)
                    player.GetComponent<PlayerManager>().playerKillConfirm();
            }
        }
        // Sent after the kill check so clients still see the final, possibly negative, HP.
        RpcUpdateMobHp(currentHP);
    }

    public void MeteorExplosion () {
        // Sets the position on the prefab asset itself before cloning, so the clone starts at the
        // target; the prefab keeps that position afterwards.
        objToSpawn = explosionPrefab;
        objToSpawn.transform.position = targetPosition;
        objToSpawn = Instantiate(objToSpawn);
        NetworkServer.Spawn(objToSpawn);
    }

    public void MobAttack() 
    {
        switch (mob)
        {
            case mobType.giant02: 
                // attackTimer only grows while this branch runs, so the delay counts only the
                // frames MobAttack is called on.
                if(attackTimer >= timeToAttaque)
                {
                    attackTimer = 0;
                    objToSpawn = mobAttackObject;
                    // Spawns one unit above the mob's pivot, facing the way the mob faces.
                    objToSpawn.transform.position = transform.position + transform.up;
                    objToSpawn.transform.forward = transform.forward;
                    objToSpawn = Instantiate(objToSpawn);
                    NetworkServer.Spawn(objToSpawn);

                    //Mudando o estado do mob para se manter
                    mobAiController.ForceMobState = 2;
} 
                else 
                {
                    attackTimer += Time.deltaTime;
                }
                break;
            case mobType.species001: 

                break;
            case mobType.species003:
                // This type explodes: the attack object is spawned at the mob and the mob destroys
                // itself at once.
                objToSpawn = mobAttackObject;
                objToSpawn.transform.position = transform.position;
                objToSpawn = Instantiate(objToSpawn);
                NetworkServer.Spawn(objToSpawn);

                Destroy(gameObject);
                break;
            default:
                break;
        }
    }
}
