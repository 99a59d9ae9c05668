/*
 * Explosion effect that damages Player-tagged colliders in its sphere trigger, on the server only,
 * and destroys itself once every child particle system has finished.
 */
using UnityEngine;
using UnityEngine.Networking;

public class meteorExplosionBehavior : NetworkBehaviour  
{
    public float explosionDamage = 15f;
    private ParticleSystem[] particleSystems;
    private SphereCollider collider;
    void Start ()  
    {
        collider = GetComponent<SphereCollider>();
        particleSystems = this.GetComponentsInChildren<ParticleSystem>();
    }  
    
    void LateUpdate () {  
        for (int i = 0; i < particleSystems.Length; i++) {
            if (particleSystems[i].IsAlive()) break;
            if (i == particleSystems.Length - 1) {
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

            // Turned off after the first stay callback on the server, even one from a non-player
            // collider, so damage lands in a single physics step.
            collider.enabled = false;
        }


    }
}  
