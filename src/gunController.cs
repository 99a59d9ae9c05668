/*
 * Drives the local gun every frame. Holding the right mouse button lerps the gun toward aimMarker
 * and narrows the camera FOV toward minFOV; releasing it lerps back to sideMarker and a 60-degree
 * FOV. The left mouse button fires through PlayerManager once the fireReadyIn cooldown reaches
 * zero, then reloads the cooldown with chargeTime. chargeTime is recomputed every frame from the
 * weapon stats PlayerManager writes back through refs, so it follows stat changes.
 */
using UnityEngine;

public class gunController : MonoBehaviour
{
    private PlayerManager playerManager;

    private Transform gunTransform;
    private Camera mainCam;

    [Header("Tranforms dos marcadores")]
    public Transform sideMarker;
    public Transform aimMarker;

    private bool isAiming;

    public float gunMoveSpeed = 2f;
    public float camZoomSpeed = 2f;

    //Ateração do Field of view caso o player estaja alterando a mira 
    [Header("FieldOfView Minimo")]
    public float minFOV = 30f;
    private float resetFOV = 60.0f;

    [Header("Base charge Time")]
    public float baseChargeTime;

    //Variáveis com os valores que definem as características da arma.
    private int weaponD, weaponR, weaponS;

    private float chargeTime;
    private float fireReadyIn;


    void Start()
    {
        mainCam = GetComponentInParent<Camera>();
        gunTransform = GetComponent<Transform>();
        playerManager = gameObject.GetComponentInParent<PlayerManager>();
        // This call needs playerManager, which is found on the line above, because it reads
        // through it.
        setWeaponValues();
        fireReadyIn = 0;
    }

    // Update is called once per frame
    void Update()
    {
        gunCommand();
        Adjusts();

        //Pegar os valores de alteração atulizados.
        setWeaponValues();
    }

    private void gunCommand()
    {
        //Aiming inputs
        if (Input.GetMouseButton(1))
        {
            isAiming = true;
        }
        else
        {
            isAiming = false;
        }

        // The cooldown drops by frame time and is then clamped to exactly 0. The fire check
        // compares with ==, so without the clamp a negative value would block firing.
        if(fireReadyIn > 0)
        {
            fireReadyIn -= Time.deltaTime;
        }
        else
        {
            fireReadyIn = 0;
        }

        //Firing input
        if (Input.GetMouseButton(0) && fireReadyIn == 0)
        {
            FireGun();
        }
    }

    private void FireGun()
    {
        playerManager.playerShoot();

        // A chargeTime of zero or less is clamped to 0 on the next frame, so holding the button
        // fires every frame.
        fireReadyIn = chargeTime;
    }

    private void Adjusts()
    {
        if(!isAiming)
        {
            // Each Lerp step closes only part of the remaining gap, so the gun snaps onto the
            // marker once it is within 0.001.
            if(Vector3.Distance(gunTransform.position, sideMarker.position) > 0.001f)
            {
                gunTransform.position = Vector3.Lerp(gunTransform.position, sideMarker.position, Time.deltaTime * gunMoveSpeed);
            }
            else
            {
                gunTransform.position = sideMarker.position;
            }

            // The FOV eases back up to resetFOV and is pinned there once it reaches or passes it.
            if(mainCam.fieldOfView < resetFOV)
            {
                mainCam.fieldOfView = Mathf.Lerp(mainCam.fieldOfView, resetFOV, Time.deltaTime * camZoomSpeed);
            }
            else
            {
                mainCam.fieldOfView = resetFOV;
            }
        }
        else
        {
            if(Vector3.Distance(gunTransform.position, aimMarker.position) > 0.001f)
            {
                gunTransform.position = Vector3.Lerp(gunTransform.position, aimMarker.position, Time.deltaTime * gunMoveSpeed);
            }
            else
            {
                gunTransform.position = aimMarker.position;
            }

            if(mainCam.fieldOfView > minFOV)
            {
                mainCam.fieldOfView = Mathf.Lerp(mainCam.fieldOfView, minFOV, Time.deltaTime * camZoomSpeed);
            }
            else
            {
                mainCam.fieldOfView =  minFOV;
            }
        }
    }

    private void GetGunFR()
    {
        // For example, baseChargeTime 1 with D=2, R=1 and S=1 gives 1 + 3 - 2 = 2 seconds between
        // shots.
        chargeTime = baseChargeTime + (weaponD + weaponR) - (weaponS*2);
    }

    public bool getIsAiming { get { return isAiming; } }

    //Função para pegar os dados atualizados da arma.
    public void setWeaponValues ()
    {
        // The ref parameters let PlayerManager write the three stats straight into these fields.
        playerManager.getWeaponStatus(ref weaponD, ref weaponR, ref weaponS);
        GetGunFR();
    }
}
