/*
 * Attack effect: on the server each Player-tagged collider in its sphere trigger takes
 * explosionDamage, after which the trigger is switched off.
 */
using UnityEngine;
using UnityEngine.Networking;

public class species003AttackEffect : NetworkBehaviour
{
    public float explosionDamage = 15f;
    private ParticleSystem[] particleSystems;
    private SphereCollider collider;
    void Start()
    {
        collider = GetComponent<SphereCollider>();
        particleSystems = this.GetComponentsInChildren<ParticleSystem>();
    }

    void LateUpdate()
    {
        // The effect object lives until no child particle system is playing or holding particles.
        for (int i = 0; i < particleSystems.Length; i++)
        {
            if (particleSystems[i].IsAlive()) break;
            if (i == particleSystems.Length - 1)
            {
                Destroy(this.gameObject);
            }
        }
    }

    void OnTriggerStay(Collider other)
    {
        if (isServer)
        {
            if (other.tag == "Player")
            {
                other.GetComponent<PlayerManager>().TakeDmg(explosionDamage);
            }

            // Disabled on the first stay callback on the server, whatever collider caused it, so
            // later physics steps deal no further damage.
            collider.enabled = false;
        }


    }
}
