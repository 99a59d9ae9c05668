/*
 * Destroys its object once its own particle system is no longer alive.
 */
using UnityEngine;

public class flareBehavior: MonoBehaviour  
{  
    private ParticleSystem system;
    void Start ()  
    {
        system = this.GetComponent<ParticleSystem>();
    }  
    
    void Update () {  
        if (!system.IsAlive()) {
            Destroy(this.gameObject);
        }
    }  
}  
