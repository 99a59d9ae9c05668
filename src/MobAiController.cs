/*
 * Drives a mob through three states kept in _mobStateIndex: 0 picks a landing point and falls to
 * it like a meteor, 1 chases and attacks a player with the NavMeshAgent, and 2 glides back to the
 * spawner before the cycle starts over. Start must run before AIUpdate, since it caches the
 * players, the server area controller and the agent. Targets are chosen by lowest current HP, and
 * line of sight is a raycast whose first hit must be tagged Player. Outside code reads the attack
 * and moving flags and the state through the getters.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.AI;

public class MobAiController : MonoBehaviour
{

    /// <summary>
    /// 0 is the meteor fall, 1 the fight and 2 the jump back; any other value makes AIUpdate do
    /// nothing.
    /// </summary>
    private short _mobStateIndex;
    private GameObject _mobGameObject;
    [SerializeField]
    private NavMeshAgent _navMeshAgent;

    private int _layerMask;

    /// <summary>
    /// False until a landing point on the NavMesh has been found; the fall waits for it, and
    /// landing sets it back to false for the next meteor.
    /// </summary>
    private bool _aiCalculationDone;

    /// <summary>
    /// Filled once in Start from objects tagged Player, so players that appear later are never
    /// targeted; the single-player branches read index 0, so at least one must exist.
    /// </summary>
    private GameObject[] _playersInGame;
    /// <summary>
    /// Rebuilt for each new meteor from the players whose line of sight is clear.
    /// </summary>
    private List<GameObject> _visiblePlayers;
    private OnServerAIController _serverAIController;

    private GameObject _mostUsedArea;

    private RaycastHit _raycastHit;
    private NavMeshHit _navMeshHit;

    /// <summary>
    /// Chosen in the meteor state; the fight state compares other players against it, so it must
    /// already be set when state 1 begins.
    /// </summary>
    private GameObject _targetPlayer;

    private Vector3 _aiTargetPosition;
    /// <summary>
    /// Per-second fall velocity: a unit vector toward the landing point scaled by _fallVelocity.
    /// </summary>
    private Vector3 _fallDirection;
    private Vector3 _targetDirection;

    private NavMeshPath _meshPath;

    /// <summary>
    /// Speed of the meteor fall, and also the per-second Lerp rate of the jump back.
    /// </summary>
    public float _fallVelocity;

    /// <summary>
    /// Counts down from _timeToFall; the mob hovers in place until it reaches zero.
    /// </summary>
    private float _timeToFallTimer;
    public float _timeToFall;

    private bool _mobIsMoving;
    private bool _mobIsSetToAttack;

    // Start is called before the first frame update
    void Start()
    {
        // Bits 9 and 10 set, 512 + 1024 = 1536; the inversion below makes every raycast in this
        // class skip those two layers and hit all others.
        _layerMask = (1 << 9) + (1 << 10);
        _layerMask = ~_layerMask;

        _mobStateIndex = 0;
        _aiCalculationDone = false;

        // The mob is the parent holding MobController; all movement and raycasts use its transform
        // rather than this one.
        _mobGameObject = GetComponentInParent<MobController>().gameObject;

        _playersInGame = GameObject.FindGameObjectsWithTag("Player");
        _visiblePlayers = new List<GameObject>();

        _serverAIController = GameObject.FindGameObjectWithTag("AIController").GetComponent<OnServerAIController>();

        _navMeshAgent = GetComponentInParent<NavMeshAgent>();

        // The agent stays off during the fall and the jump, which move the transform directly, and
        // the fight state switches it on.
        _navMeshAgent.enabled = false;

        _meshPath = new NavMeshPath();

        _mobIsMoving = false;
        _mobIsSetToAttack = false;
    }

    // Called once per frame by MobController on the server; not named Update, so Unity does not
    // run it a second time.
    public void AIUpdate()
    {
        _raycastHit = new RaycastHit();
        switch (_mobStateIndex) {
            case 0:
                MeteorStateUpdate();
                break;
            case 1:
                FightStateUpdate();
                break;
            case 2:
                JumpStateUpdate();
                break;
        }
    }

    private void MeteorStateUpdate()
    {
        // The first branch repeats every frame until a landing point is found; after that the
        // second branch waits out the delay and then falls.
        if (!_aiCalculationDone)
        {
            // Because these are reset here, the fall delay restarts every frame for as long as the
            // point search keeps failing.
            _timeToFallTimer = _timeToFall;
            _mobIsMoving = false;
            _mobIsSetToAttack = false;
            _navMeshAgent.enabled = false;
            _visiblePlayers.Clear();
            _targetPlayer = null;
            // With several players the target is chosen by HP; with one, it is simply that player.
            if (_playersInGame.Length > 1)
            {
                foreach (GameObject playerObj in _playersInGame)
                {
                    // A player counts as visible only if the first collider the ray reaches before
                    // it is tagged Player.
                    if (Physics.Raycast(_mobGameObject.transform.position, playerObj.transform.position-_mobGameObject.transform.position, out _raycastHit, Vector3.Distance(_mobGameObject.transform.position, playerObj.transform.position), _layerMask) && _raycastHit.collider.tag == "Player")
                    {
                        _visiblePlayers.Add(playerObj);
                    }
                }

                if(_visiblePlayers.Count > 0)
                {
                    // Keeps the visible player with the lowest current HP; on a tie the earlier
                    // one in the list stays.
                    for (int i = 0; i < _visiblePlayers.Count; i++)
                    {
                        if (i == 0) {
                            _targetPlayer = _visiblePlayers[i];
                        }
                        else if (_targetPlayer.GetComponent<PlayerManager>().getCurrentHP > _visiblePlayers[i].GetComponent<PlayerManager>().getCurrentHP)
                        {
                            _targetPlayer = _visiblePlayers[i];
                        }
                    }
                }
                else
                {
                    // With no one visible, start from a random player and switch only to one with
                    // strictly lower HP, so among equal HP the random pick stays. Example: HPs 50,
                    // 30, 30 with a random start at index 2 ends on index 2, since index 1's 30 is
                    // not lower.
                    for (int i = 0; i < _playersInGame.Length; i++)
                    {
                        if (i == 0)
                        {
                            _targetPlayer = _playersInGame[Random.Range(0, _playersInGame.Length)];
                        }
                        if (_targetPlayer.GetComponent<PlayerManager>().getCurrentHP > _playersInGame[i].GetComponent<PlayerManager>().getCurrentHP)
                        {
                            _targetPlayer = _playersInGame[i];
                        }
                    }
                }

                // If the ray reaches the player, land 1 to 2 units behind them; if something else
                // blocks it, aim at the server's most used area. If the ray hits nothing,
                // _aiTargetPosition keeps the value it already had.
                if (Physics.Raycast(_mobGameObject.transform.position, _targetPlayer.transform.position - _mobGameObject.transform.position, out _raycastHit, Vector3.Distance(_mobGameObject.transform.position, _targetPlayer.transform.position), _layerMask))
                {
                    Debug.Log(_raycastHit.collider.transform.name);
                    if (_raycastHit.collider.tag == "Player")
                    {
                        _aiTargetPosition = _targetPlayer.transform.position;
                        // -forward points out of the player's back, so the landing is behind the
                        // way they face.
                        _aiTargetPosition += Random.Range(1f, 2f) * -_targetPlayer.transform.forward;

                    }
                    else
                    {
                        _mostUsedArea = _serverAIController.GetMostUsedArea;
                        // The point on the area's box nearest the target player.
                        _aiTargetPosition = _mostUsedArea.transform.GetComponent<BoxCollider>().ClosestPoint(_targetPlayer.transform.position);
                        // If that point is also blocked from the mob, use the sub-area's box when
                        // the area has child objects, otherwise a random spot on the top face of
                        // the area's bounds.
                        if (Physics.Raycast(_mobGameObject.transform.position, _aiTargetPosition - _mobGameObject.transform.position, out _raycastHit, Vector3.Distance(_mobGameObject.transform.position, _aiTargetPosition), _layerMask))
                        {
                            if (_mostUsedArea.transform.childCount > 0)
                            {
                                _aiTargetPosition = _mostUsedArea.GetComponent<AreaUsage>().GetSubArea.GetComponent<BoxCollider>().ClosestPoint(_targetPlayer.transform.position);
                            }
                            else
                            {
                                _aiTargetPosition = new Vector3(Random.Range(_mostUsedArea.GetComponent<BoxCollider>().bounds.min.x, _mostUsedArea.GetComponent<BoxCollider>().bounds.max.x),
                                                                _mostUsedArea.GetComponent<BoxCollider>().bounds.max.y,
                                                                Random.Range(_mostUsedArea.GetComponent<BoxCollider>().bounds.min.z, _mostUsedArea.GetComponent<BoxCollider>().bounds.max.z));
                            }
                        }
                    }
                }
            }
            else
            {
                // Same landing rules, with the only player as the target.
                _targetPlayer = _playersInGame[0];
                if (Physics.Raycast(_mobGameObject.transform.position, _targetPlayer.transform.position - _mobGameObject.transform.position, out _raycastHit, Vector3.Distance(_mobGameObject.transform.position, _targetPlayer.transform.position), _layerMask))
                {
                    Debug.Log(_raycastHit.collider.transform.name);
                    if (_raycastHit.collider.tag == "Player")
                    {
                        _aiTargetPosition = _targetPlayer.transform.position;
                        _aiTargetPosition += Random.Range(1f, 2f) * -_targetPlayer.transform.forward;
                    }
                    else
                    {
                        _mostUsedArea = _serverAIController.GetMostUsedArea;
                        _aiTargetPosition = _mostUsedArea.transform.GetComponent<BoxCollider>().ClosestPoint(_targetPlayer.transform.position);
                        if (Physics.Raycast(_mobGameObject.transform.position, _aiTargetPosition - _mobGameObject.transform.position, out _raycastHit, Vector3.Distance(_mobGameObject.transform.position, _aiTargetPosition), _layerMask))
                        {
                            if (_mostUsedArea.transform.childCount > 0)
                            {
                                _aiTargetPosition = _mostUsedArea.GetComponent<AreaUsage>().GetSubArea.GetComponent<BoxCollider>().ClosestPoint(_playersInGame[0].transform.position);
                            }
                            else
                            {
                                _aiTargetPosition = new Vector3(Random.Range(_mostUsedArea.GetComponent<BoxCollider>().bounds.min.x, _mostUsedArea.GetComponent<BoxCollider>().bounds.max.x),
                                                                _mostUsedArea.GetComponent<BoxCollider>().bounds.max.y,
                                                                Random.Range(_mostUsedArea.GetComponent<BoxCollider>().bounds.min.z, _mostUsedArea.GetComponent<BoxCollider>().bounds.max.z));
                            }
                        }
                    }
                }
            }
            // The landing point must lie within 2 units of the NavMesh; otherwise the calculation
            // stays undone and runs again next frame.
            if (NavMesh.SamplePosition(_aiTargetPosition, out _navMeshHit, 2f, NavMesh.AllAreas))
            {
                _aiTargetPosition = _navMeshHit.position;
                _fallDirection = _aiTargetPosition - _mobGameObject.transform.position;
                // Normalized so the fall speed is _fallVelocity whatever the distance to the target.
                _fallDirection = Vector3.Normalize(_fallDirection);
                // Example: a target 30 units straight below with _fallVelocity 15 gives (0, -15,
                // 0), so the fall lasts about 2 seconds.
                _fallDirection *= _fallVelocity;

                _aiCalculationDone = true;
            }
        }
        else
        {
            if (_timeToFallTimer <= 0)
            {
                // Landing is declared within 1 unit of the target; until then the mob moves by
                // _fallDirection scaled by the frame time.
                if (Vector3.Distance(_mobGameObject.transform.position, _aiTargetPosition) <= 1f)
                {
                    // Places the mob on the nearest NavMesh point within 2 units, so the agent
                    // that the fight state enables starts on the mesh.
                    NavMesh.SamplePosition(_mobGameObject.transform.position, out _navMeshHit, 2f, NavMesh.AllAreas);
                    _mobGameObject.transform.position = _navMeshHit.position;
                    _mobStateIndex = 1;
                    _aiCalculationDone = false;
                    _mobGameObject.GetComponent<MobController>().MeteorExplosion();
                    // If the snapped position is more than 200 units from the landing target, the
                    // mob jumps back instead of fighting.
                    if (Vector3.Distance(_aiTargetPosition, _mobGameObject.transform.position) > 200f)
                    {
                        _mobStateIndex = 2;
                    }
                }
                else
                {
                    _mobGameObject.transform.position += _fallDirection * Time.deltaTime;
                }

            }
            else
            {
                // Counts down until the timer is at or below zero; the fall begins on the
                // following frame.
                _timeToFallTimer -= Time.deltaTime;
            }
        }
        
    }

    private void FightStateUpdate()
    {
        // Enabled on every frame of this state; the other states switch it off.
        _navMeshAgent.enabled = true;

        if (_playersInGame.Length > 1)
        {
            // Switches to any player with strictly lower HP than the current target, so the target
            // changes whenever someone else becomes weaker.
            for (int i = 0; i < _playersInGame.Length; i++)
            {
                if (_playersInGame[i].GetComponent<PlayerManager>().getCurrentHP < _targetPlayer.GetComponent<PlayerManager>().getCurrentHP)
                {
                    _targetPlayer = _playersInGame[i];
                }
            }

            // Within attack range the choice rests on line of sight; out of range the mob chases.
            if (Vector3.Distance(_mobGameObject.transform.position, _targetPlayer.transform.position) <= _mobGameObject.GetComponent<MobController>().GetMobRange)
            {
                // If the ray hits nothing this frame, nothing changes.
                if (Physics.Raycast(_mobGameObject.transform.position, _targetPlayer.transform.position - _mobGameObject.transform.position, out _raycastHit, Vector3.Distance(_mobGameObject.transform.position, _targetPlayer.transform.position), _layerMask)) {
                    if (_raycastHit.transform.tag == "Player")
                    {
                        // In range and in sight: stop the agent, turn toward the player on the
                        // horizontal plane and attack on every frame this holds.
                        if (!_navMeshAgent.isStopped)
                        {
                            _navMeshAgent.isStopped = true;
                        }

                        _targetDirection = _targetPlayer.transform.position-_mobGameObject.transform.position;
                        // Vector3.Lerp clamps its factor to 1; with angularSpeed 120 and a 0.02
                        // second frame the factor is 2.4, so the mob faces the player at once,
                        // while smaller products turn it only partway.
                        _mobGameObject.transform.forward = Vector3.Lerp(_mobGameObject.transform.forward, new Vector3(_targetDirection.x,0f,_targetDirection.z), Time.deltaTime * _navMeshAgent.angularSpeed);

                        _mobIsSetToAttack = true;
                        _mobIsMoving = false;

                        AttackRoutine();
                    }
                    else
                    {
                        _mobIsMoving = true;
                        _mobIsSetToAttack = false;

                        // In range but blocked: walk a path to the player. A path that cannot
                        // reach the player is not applied, and once the agent is within 1 unit of
                        // its current destination the mob jumps back.
                        _navMeshAgent.CalculatePath(_targetPlayer.transform.position, _meshPath);

                        if (_meshPath.status == NavMeshPathStatus.PathComplete)
                        {
                            _navMeshAgent.path = _meshPath;

                            if (_navMeshAgent.isStopped)
                            {
                                _navMeshAgent.isStopped = false;
                            }
                        }
                        else if (Vector3.Distance(_navMeshAgent.transform.position, _navMeshAgent.destination) < 1f)
                        {
                            _mobStateIndex = 2;
                        }
                    }
                }
            }
            else
            {
                // Out of range with more than twice the mob range left on the agent's current
                // path: jump back instead of chasing. Example: range 5 and 12 units remaining
                // gives 12 > 10, so state 2.
                if (_navMeshAgent.remainingDistance > _mobGameObject.GetComponent<MobController>().GetMobRange*2)
                {
                    _mobStateIndex = 2;
                }
                else
                {
                    _navMeshAgent.CalculatePath(_targetPlayer.transform.position, _meshPath);

                    // A complete path is followed; an incomplete one is still applied so the agent
                    // moves as far as it can, and coming within 0.5 units of its end switches to
                    // the jump state.
                    if (_meshPath.status == NavMeshPathStatus.PathComplete)
                    {
                        _mobIsSetToAttack = false;
                        _mobIsMoving = true;
                        _navMeshAgent.path = _meshPath;

                        if (_navMeshAgent.isStopped)
                        {
                            _navMeshAgent.isStopped = false;
                        }
                    }
                    else
                    {
                        _navMeshAgent.CalculatePath(_targetPlayer.transform.position, _meshPath);
                        _navMeshAgent.path = _meshPath;
                        if (_navMeshAgent.isStopped)
                        {
                            _navMeshAgent.isStopped = false;
                        }
                        if (Vector3.Distance(_navMeshAgent.transform.position, _navMeshAgent.destination) < 0.5f)
                        {
                            _mobStateIndex = 2;
                        }

                    }
                }
            }
        }
        else
        {
            // Same range, sight and path rules as above, but without the remaining-distance check,
            // so out of range only reaching the end of an incomplete path leads to the jump back.
            _targetPlayer = _playersInGame[0];

            if (Vector3.Distance(_mobGameObject.transform.position, _targetPlayer.transform.position) <= _mobGameObject.GetComponent<MobController>().GetMobRange)
            {
                if (Physics.Raycast(_mobGameObject.transform.position, _targetPlayer.transform.position - _mobGameObject.transform.position, out _raycastHit, Vector3.Distance(_mobGameObject.transform.position, _targetPlayer.transform.position), _layerMask))
                {
                    if (_raycastHit.transform.tag == "Player")
                    {
                        if (!_navMeshAgent.isStopped)
                        {
                            _navMeshAgent.isStopped = true;
                        }

                        _targetDirection = _targetPlayer.transform.position - _mobGameObject.transform.position;
                        _mobGameObject.transform.forward = Vector3.Lerp(_mobGameObject.transform.forward, new Vector3(_targetDirection.x, 0f, _targetDirection.z), Time.deltaTime * _navMeshAgent.angularSpeed);

                        _mobIsSetToAttack = true;
                        _mobIsMoving = false;

                        AttackRoutine();
                    }
                    else
                    {
                        _mobIsMoving = true;
                        _mobIsSetToAttack = false;

                        _navMeshAgent.CalculatePath(_targetPlayer.transform.position, _meshPath);

                        if (_meshPath.status == NavMeshPathStatus.PathComplete)
                        {
                            _navMeshAgent.path = _meshPath;

                            if (_navMeshAgent.isStopped)
                            {
                                _navMeshAgent.isStopped = false;
                            }
                        }
                        else if (Vector3.Distance(_navMeshAgent.transform.position, _navMeshAgent.destination) < 1f)
                        {
                            _mobStateIndex = 2;
                        }
                    }
                }
            }
            else
            {
                _navMeshAgent.CalculatePath(_targetPlayer.transform.position, _meshPath);

                if (_meshPath.status == NavMeshPathStatus.PathComplete)
                {
                    _mobIsSetToAttack = false;
                    _mobIsMoving = true;
                    _navMeshAgent.path = _meshPath;

                    if (_navMeshAgent.isStopped)
                    {
                        _navMeshAgent.isStopped = false;
                    }
                }
                else
                {
                    _navMeshAgent.CalculatePath(_targetPlayer.transform.position, _meshPath);
                    _navMeshAgent.path = _meshPath;
                    if (_navMeshAgent.isStopped)
                    {
                        _navMeshAgent.isStopped = false;
                    }
                    if (Vector3.Distance(_navMeshAgent.transform.position, _navMeshAgent.destination) < 0.5f)
                    {
                        _mobStateIndex = 2;
                    }

                }
            }
        }
    }

    private void JumpStateUpdate()
    {
        // Clears both flags and turns the agent off, because the mob is moved directly back to its
        // spawner.
        _mobIsMoving = false;
        _mobIsSetToAttack = false;
        _navMeshAgent.enabled = false;
        _aiTargetPosition = _mobGameObject.GetComponent<MobController>().GetMobSpawnerPosition.position;
        // Within 1 unit of the spawner the mob returns to the meteor state.
        if (Vector3.Distance(_mobGameObject.transform.position, _aiTargetPosition) < 1f)
        {
            _mobStateIndex = 0;
        }
        else
        {
            // Covers a fixed fraction of the remaining distance each frame, so it slows as it
            // nears: with _fallVelocity 10 and a 0.02 second frame it moves 20% per frame, 50
            // units becoming 40, then 32.
            _mobGameObject.transform.position = Vector3.Lerp(_mobGameObject.transform.position, _aiTargetPosition, _fallVelocity * Time.deltaTime);
        }
    }

    /// <summary>
    /// True while the fight state has the player in range and in sight.
    /// </summary>
    public bool IsInAttackPosition {
        get { return _mobIsSetToAttack; }
    }

    public bool IsMobMoving {
        get { return _mobIsMoving; }
    }

    public short GetMobAIState {
        get { return _mobStateIndex; }
    }

    /// <summary>
    /// The meteor landing point, or the spawner position during the jump back.
    /// </summary>
    public Vector3 GetTargetPosition
    {
        get { return _aiTargetPosition; }
    }

    /// <summary>
    /// Write-only; setting it changes state on the next AIUpdate without resetting any other field,
    /// so state 1 still needs a chosen target player.
    /// </summary>
    public short ForceMobState {
        set { _mobStateIndex = value; }
    }

    /// <summary>
    /// Called on every frame that the attack conditions hold.
    /// </summary>
    private void AttackRoutine()
    {
        _mobGameObject.GetComponent<MobController>().MobAttack();
    }
}
