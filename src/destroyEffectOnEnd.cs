using UnityEngine;

public class destroyEffectOnEnd: MonoBehaviour  
{  
    private ParticleSystem[] systems;
    void Start ()  
    {
        systems = this.GetComponentsInChildren<ParticleSystem>();
    }  
    
    void Update () {  
        // The object is removed only when no child system is alive; one still playing or holding
        // particles stops the check.
        for (int i = 0; i < systems.Length; i++) {
            if (systems[i].IsAlive()) break;
            if (i == systems.Length - 1) {
                Destroy(this.gameObject);
            }
        }
    }  
}  
