/*
 * Runs only on the server, tracking which child area detector has collected the most player time
 * so that mobs can aim at it. On clients it destroys the detector root and itself. Once the game
 * starts it enables the detectors, picks the leading area every frame and zeroes all area timers
 * every _resetInterval seconds, so the ranking reflects recent play.
 */
using UnityEngine;
using UnityEngine.Networking;

public class OnServerAIController : NetworkBehaviour
{

    private GameObject[] _aiAreaDetectors;

    public GameObject _aiAreaDetection;

    public gameStateManager gameState;

    [SerializeField]
    private GameObject _mostUsedArea;

    [SerializeField]
    private float _topTimeOnArea;

    private float _timeToNextReset;

    public float _resetInterval;

    // Start is called before the first frame update
    void Start()
    {
        // Clients also destroy the detectors, so player time is counted only on the server.
        if (!isServer)
        {
            Destroy(_aiAreaDetection);

            Destroy(gameObject);
            return;
        }

        // Only direct children are cached, and each must carry an AreaUsage component.
        _aiAreaDetectors = new GameObject[_aiAreaDetection.transform.childCount];
        for (int i = 0; i < _aiAreaDetection.transform.childCount; i++)
        {
            _aiAreaDetectors[i] = _aiAreaDetection.transform.GetChild(i).gameObject;
        }

        // Stays off until gameState reports the game has started, so no time is counted before
        // then.
        _aiAreaDetection.SetActive(false);
    }

    // Update is called once per frame
    void Update()
    {
        if (gameState.HasGameStarted)
        {
            if (!_aiAreaDetection.activeInHierarchy)
            {
                _aiAreaDetection.SetActive(true);
            }
            CalclateMostUsedArea();
            if (_timeToNextReset >= _resetInterval)
            {
                ResetAllTimers();
            }
            else
            {
                _timeToNextReset += Time.deltaTime;
            }
        }
    }

    private void CalclateMostUsedArea()
    {
        _topTimeOnArea = 0f;
        foreach (GameObject obj in _aiAreaDetectors)
        {
            // The >= test lets later detectors win ties; when all are at zero, as right after a
            // reset, the last child becomes the most used area.
            if (obj.GetComponent<AreaUsage>().GetAreaUsedTime >= _topTimeOnArea)
            {
                _topTimeOnArea = obj.GetComponent<AreaUsage>().GetAreaUsedTime;
                _mostUsedArea = obj;
            }
        }
    }

    private void ResetAllTimers()
    {
        _timeToNextReset = 0f;
        foreach (GameObject obj in _aiAreaDetectors)
        {
            obj.GetComponent<AreaUsage>().ResetTimer();
        }
    }

    public GameObject GetMostUsedArea {
        get { return _mostUsedArea; }
    }
}
