/*
 * Accumulates how many seconds colliders tagged Player spend inside this trigger, with a reset and
 * a linked sub-area for callers.
 */
using UnityEngine;

public class AreaUsage : MonoBehaviour
{
    private BoxCollider _areaTrigger;
    [SerializeField]
    private float _timeOnArea;

    public GameObject _subArea;
    // Start is called before the first frame update
    void Start()
    {
        _areaTrigger = GetComponent<BoxCollider>();
        _timeOnArea = 0f;
    }

    public float GetAreaUsedTime {
        get { return _timeOnArea; }
    }

    private void OnTriggerStay(Collider other)
    {
        // Unity calls this once per overlapping collider each physics step, so two players inside
        // add time twice as fast.
        if (other.tag == "Player")
        {
            _timeOnArea += Time.deltaTime;
        }
    }

    public void ResetTimer()
    {
        _timeOnArea = 0f;
    }

    public GameObject GetSubArea {
        get { return _subArea; }
    }
}
