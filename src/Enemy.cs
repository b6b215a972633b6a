/*
 * Base class holding what enemies share: name, points, key and lock lists, a target, and the
 * state-machine fields that subclasses drive. It also tracks whether the object is on screen.
 */
using UnityEngine;

public class Enemy : MonoBehaviour
{
    public enum State
    {
        /// <summary>
        /// NONE is the enum's zero value, so State fields start as NONE unless set.
        /// </summary>
        NONE,

        HIDE,
        ENTER,
        WAIT,

        IDLE,
        PATROL,
        ALERT,
        CHASE,
        STRAFE,
        ATTACK,
        ATTACK2,
        SHOOT,
        GETHIT,
        DEATH,
        DEAD,
        RETREAT,
        SUMMON,
        CHARGING,
        CHARGED,
        SPECIAL,
        STUNNED_START,
        STUNNED_IDLE,
        STUNNED_GETHIT,
        STUNNED_END,
        FALL,
        WARNING,
        DIALOG,
    }

    public string enemyName;
    public int taskNum = -1;
    public int points;
    public int[] keyForLocks;
    public bool keysLockOnStart;
    public int[] unlocks;
    [HideInInspector]
    public bool keysLocked;
    public Transform target;
    public float targetDistance;
    [HideInInspector]
    public bool visible;
    [HideInInspector]
    public float damage;
    [HideInInspector]
    public float scale;
    [HideInInspector]
    public bool spawned;
    [HideInInspector]
    public bool chasing;
    [HideInInspector]
    public State stateCurrent;
    public State stateNext;
    protected State stateSpawn;
    protected State statePrevious;
    protected State stateChange;
    protected State substate;

    void OnBecameVisible()
    {
        // Unity calls these only for a Renderer on this object, when any camera starts or stops
        // seeing it.
        visible = true;
    }

    void OnBecameInvisible()
    {
        visible = false;
    }
}
