/*
 * Moves the player through a CharacterController, but only after PlayerManager gives local
 * confirmation. Before the game starts, R toggles the ready state. Each frame applies axis input
 * scaled by a sprint or aim multiplier. A jump coroutine then samples an AnimationCurve until the
 * controller is grounded or hits a ceiling.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class playerMove : MonoBehaviour
{
    [SerializeField] private PlayerManager playerM;
    // Inputs
    public string horizontalInputName;
    public string verticalInputName;

    //Movimentação
    public float moveSpeed;

    //Multiplicador de sprint do player
    private float speedMultiplier;
    public float speedMulti = 1.5f;

    //CacheVar
    private CharacterController charController;

    //Input Do pulo
    private bool isJumping;

    //Altura do pulo
    public AnimationCurve jumpFallOff;
    public float jumpMultiplier;

    //Tecla pra pular
    public KeyCode jumpKey;

    private gunController gunController;


    void Awake()
    {
        charController = GetComponent<CharacterController>();
        gunController = GetComponentInChildren<gunController>();
    }


    void Update()
    {
        // Without the local confirmation nothing below runs, so no input is read and no movement
        // happens.
        if(!playerM.getLocalConfirmation) return;
        
        //Confirmar se o player esta pronto e ativar o movimento
        if (!playerM.getGameHasStarted)
        {
            // Movement below still runs before the game starts; only the ready toggle is limited
            // to that phase.
            playerChangeReady();
        }

        //Movimentação WASD
        playerMovement();
    }

    private void playerMovement()
    {
        //Controle para o sprint do player.

        if(Input.GetKey(KeyCode.LeftShift) && !gunController.getIsAiming)
        {
            speedMultiplier = speedMulti;
        }
        else if(gunController.getIsAiming)
        {
            speedMultiplier = 0.75f;
        } 
        else
        {
            speedMultiplier = 1f;
        }

        //Movimentação atualizada
        float _zAxisIput = Input.GetAxis(verticalInputName) * moveSpeed * speedMultiplier;
        float _xAxisIput = Input.GetAxis(horizontalInputName) * moveSpeed * speedMultiplier;

        // Input follows the body's own axes, and diagonals are not normalized: both axes at 1 with
        // moveSpeed 4 gives about 5.66.
        Vector3 forwardMovement = transform.forward * _zAxisIput;
        Vector3 rightMovement = transform.right * _xAxisIput;
        
        //Aplicar a movimentação no player
        charController.SimpleMove(forwardMovement+rightMovement);

        //Input do pulo
        JumpInput();
    }

    private void playerChangeReady ()
    {
        if(Input.GetKeyDown(KeyCode.R))
        {
            playerM.changePlayerReady();
        }
    }

    private void JumpInput()
    {
        // isJumping stays true until the coroutine ends, which prevents a second jump from
        // starting mid-air.
        if(Input.GetKeyDown(jumpKey) && !isJumping)
        {
            isJumping = true;
            StartCoroutine(JumpEvent());
        }
    }

    private IEnumerator JumpEvent ()
    {
        // slopeLimit is raised to 90 for the jump and set back to 45 when the loop exits.
        charController.slopeLimit = 90.0f;
        float timeInAIr = 0.0f;

        // The do-while takes one step before testing isGrounded, because at launch the player is
        // grounded and a plain while loop would exit at once.
        do
        {
            float _jumpForce = jumpFallOff.Evaluate(timeInAIr); 
            // Only the rising motion comes from the curve; SimpleMove in playerMovement supplies
            // gravity.
            charController.Move(Vector3.up * _jumpForce * jumpMultiplier * Time.deltaTime);
            timeInAIr += Time.deltaTime;
            yield return null;
        }while(!charController.isGrounded && (charController.collisionFlags & CollisionFlags.Above) == 0);

        charController.slopeLimit = 45.0f;
        isJumping = false;
    }
}
