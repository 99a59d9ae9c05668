/*
 * Keeps an open or closed flag and feeds it to the Animator's isOpen bool every frame. On the
 * server, each toggle is pushed to the clients.
 */
using UnityEngine;
using UnityEngine.Networking;

public class toyBoxController : NetworkBehaviour
{
    private bool _isToyBoxOpened;

    public Animator _toyBoxAnimator;
    // Start is called before the first frame update
    void Start()
    {
        _isToyBoxOpened = false;
    }

    // Update is called once per frame
    void Update()
    {
        _toyBoxAnimator.SetBool("isOpen", _isToyBoxOpened);   
    }


    public void ChangeToyBoxState ()
    {
        _isToyBoxOpened = !_isToyBoxOpened;
        if(isServer)
        {
            RpcUpdateToyBoxState(_isToyBoxOpened);
        }
    }

    public bool getIsOpenState { get { return _isToyBoxOpened;}}

    [ClientRpc]
    private void RpcUpdateToyBoxState (bool newState)
    {
        // Sets the flag to the server's value rather than toggling it.
        _isToyBoxOpened = newState;
    }
}
