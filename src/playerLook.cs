using UnityEngine;

public class playerLook : MonoBehaviour
{
    public string mouseXInputName, mouseYInputName;
    public float mouseSensitivity;

    //Variáveis base para a rotação da câmera na vertical  
    public float minXAxisAngle;
    public float maxXAxisAngle;
    private float xAxisClamp;

    //Cache do transform
    public Transform playerBody;

    void Awake()
    {
        //Lockmouse
        LockCursor();

        xAxisClamp = 0.0f;
    }
    
    void Update()
    {
        //Rotina para a câmera rodar com o player.
        cameraRotation();
    }

    private void LockCursor ()
    {
        Cursor.lockState = CursorLockMode.Locked;
        Cursor.visible = false;
    }

    private void cameraRotation()
    {
        float mouseX = Input.GetAxis(mouseXInputName) * mouseSensitivity * Time.deltaTime;
        float mouseY = Input.GetAxis(mouseYInputName) * mouseSensitivity * Time.deltaTime;

        //Clamp da camera que roda no eixo Y
        xAxisClamp += mouseY;
        if(xAxisClamp > maxXAxisAngle)
        {
            xAxisClamp = maxXAxisAngle;
            // Input is zeroed at the limit; the stored total is what sets the rotation.
            mouseY = 0.0f;
        } 
        else if(xAxisClamp < minXAxisAngle) 
        {
            xAxisClamp = minXAxisAngle;
            mouseY = 0.0f;
        }

        //Aplicando a rotação das variáveis
        transform.localRotation = Quaternion.Euler(-xAxisClamp, 0,0);
        playerBody.Rotate(Vector3.up * mouseX);

        //Corrige possíveis bugs de movimentação 
        playerBody.rotation = Quaternion.Euler(0, playerBody.rotation.eulerAngles.y, 0);
    }   
}
