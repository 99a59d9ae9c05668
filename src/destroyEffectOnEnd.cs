using UnityEngine;

public class destroyEffectOnEnd: MonoBehaviour  
{  
    private ParticleSystem[] systems;
    void Start ()  
    {
        systems = this.GetComponentsInChildren<ParticleSystem>();
    }  
    
    void Update () {  
        // The object is removed only when every child system has zero particles; any live particle
        // stops the check.
        for (int i = 0; i < systems.Length; i++) {
            if (systems[i].particleCount > 0) break;
            if (i == systems.Length - 1) {
                Destroy(this.gameObject);
            }
        }
    }  
}  
