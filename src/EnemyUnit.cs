/*
 * Pooled enemy that targets the nearest colony, walks to it, and hits it on a cooldown. OnEnable
 * resets per-life state each time an instance is reused, and Init supplies the wave manager and
 * the pool. Update handles retargeting and attacks on frame time. FixedUpdate moves the
 * Rigidbody2D with optional GroundMover steering and EvasiveMover wiggle, and nudges the body when
 * it stops making progress. Die runs once per life, hands out rewards and effects, then returns
 * the instance to the pool or destroys it.
 */
using Core.Audio;
using Core.Events;
using Core.Pooling;
using UnityEngine;
using UnityEngine.Pool;

[RequireComponent(typeof(Rigidbody2D))]
public class EnemyUnit : MonoBehaviour, IDamageable
{
    // --- UI & CONFIG ---
    [Header("UI")]
    [SerializeField] private HealthBar _healthBar;
    
    [Header("Configuration")]
    [SerializeField] private GameConfig _config;

    // --- REWARDS ---
    [Header("Rewards")] public int biomassReward = 10;

    // --- STATS ---
    [Header("Stats")] 
    public float moveSpeed = 2f;
    public float damage = 5f;
    public float attackRate = 1f;
    public float attackRange = 1.5f;
    public float maxHealth = 10f;

    // --- INTERNAL ---
    private float _currentHealth;
    /// <summary>
    /// An attack fires once Time.time reaches this value plus attackRate.
    /// </summary>
    private float _lastAttackTime;
    private Transform _targetTransform;
    private IDamageable _targetDamageable;
    private Rigidbody2D _rb;
    private WaveManager _manager;
    private IObjectPool<EnemyUnit> _poolReference;
    /// <summary>
    /// Keeps Die from running twice in one life, for example when two hits land after health has
    /// already reached zero.
    /// </summary>
    private bool _isDying = false;
    
    // --- SMART AI COMPONENTS ---
    private EvasiveMover _evasiveMover;
    private GroundMover _groundMover;
    
    // --- ANTI-STUCK & RETARGET ---
    private float _retargetTimer;
    private const float _retargetInterval = 0.5f;
    
    private float _stuckCheckTimer;
    private const float _stuckCheckInterval = 1f;
    /// <summary>
    /// Below this distance moved per one-second check, while still out of attack range, the body
    /// receives an impulse of antiStuckImpulse in a random direction.
    /// </summary>
    [SerializeField] private float antiStuckThreshold = 0.1f;
    [SerializeField] private float antiStuckImpulse = 1.5f;
    private Vector2 _lastPosForStuck;

    void Awake()
    {
        _rb = GetComponent<Rigidbody2D>();
        // Physics torque cannot spin the body. The tilt is written straight to _rb.rotation in
        // FixedUpdate.
        _rb.freezeRotation = true;

        // Get AI Components
        _evasiveMover = GetComponent<EvasiveMover>();
        // Both movers are optional. Without GroundMover the unit heads straight at the target, and
        // without EvasiveMover there is no wiggle or tilt.
        _groundMover = GetComponent<GroundMover>();
    }

    private void OnEnable()
    {
        // Reused instances keep old values, so each life restarts here. The first attack time is
        // pushed up to attackRate into the future, so the earliest hit lands between attackRate
        // and 2×attackRate after spawning.
        _currentHealth = maxHealth;

        // Стагнация атаки при спавне
        _lastAttackTime = Time.time + Random.Range(0f, attackRate);
        _isDying = false;

        // ВАЖНО: Если хелсбар от прошлого юнита залип, сбрасываем его
        if (_healthBar != null)
        {
            _healthBar.Hide();
        }

        // Reset cooldowns
        _retargetTimer = 0f;
        _stuckCheckTimer = 0f;
        // The stuck check starts from the spawn position, not from where the previous life ended.
        _lastPosForStuck = _rb != null ? _rb.position : (Vector2)transform.position;

        // A target is found at once so the first FixedUpdate can already move.
        FindNearestTarget();

        // Rotation reset
        _rb.rotation = 0f;
    }

    /// <summary>
    /// Must be called after taking the unit from the pool. Without a pool Die falls back to
    /// Destroy, and without a manager the wave is not notified.
    /// </summary>
    public void Init(WaveManager manager, IObjectPool<EnemyUnit> pool)
    {
        _manager = manager;
        _poolReference = pool;
    }

    void Update()
    {
        // Таймер ретаргета
        _retargetTimer += Time.deltaTime;

        // Re-scan for targets periodically (e.g., if nest is destroyed)
        if (_retargetTimer >= _retargetInterval)
        {
            _retargetTimer = 0f;
            // Retargeting every 0.5 s lets the unit switch to a closer colony, or to another one
            // when the current target is destroyed.
            FindNearestTarget(); 
        }

        // Fallback if no target found
        if (_targetTransform == null || _targetDamageable == null)
        {
            // With no target the search repeats every frame and attacking is skipped.
            FindNearestTarget();
            return;
        }

        float distance = Vector2.Distance(transform.position, _targetTransform.position);
        // The range check is inclusive, so a distance equal to attackRange already counts as in
        // range.
        if (distance <= attackRange)
        {
            Attack();
        }
    }

    void FixedUpdate()
    {
        if (_targetTransform == null) return;

        // Таймер зависания
        _stuckCheckTimer += Time.fixedDeltaTime;
        
        Vector2 currentPos = _rb.position;
        float distance = Vector2.Distance(transform.position, _targetTransform.position);

        // Проверка на зависание (Anti-Stuck): если юнит почти не сдвинулся за интервал, даём ему толчок
        if (_stuckCheckTimer >= _stuckCheckInterval)
        {
            // Compares the current position with the one saved a second earlier. For example, 0.05
            // units moved is under the 0.1 threshold, so a unit still 3 units from its target gets
            // a kick.
            float distSinceLastCheck = Vector2.Distance(currentPos, _lastPosForStuck);
            _lastPosForStuck = currentPos;
            _stuckCheckTimer = 0f;

            if (distSinceLastCheck < antiStuckThreshold && distance > attackRange)
            {
                Vector2 randomKick = Random.insideUnitCircle;
                // insideUnitCircle can return zero, which would normalize to no push, so up is
                // used instead.
                if (randomKick == Vector2.zero) randomKick = Vector2.up;
                randomKick.Normalize();
                
                _rb.AddForce(randomKick * antiStuckImpulse, ForceMode2D.Impulse);
            }
        }

        // --- MOVEMENT ---
        if (distance > attackRange)
        {
            // 1. Ground Directing (Navigation around obstacles)
            Vector2 moveDirection;
            if (_groundMover != null)
            {
                // GroundMover returns the first probe direction whose body-wide cast is clear, or
                // the direct heading if all are blocked.
                moveDirection = _groundMover.GetSmartDirection(_targetTransform.position);
            }
            else
            {
                moveDirection = ((Vector2)_targetTransform.position - _rb.position).normalized;
            }

            // 2. Evasion (Lateral wave-like tension)
            if (_evasiveMover != null)
            {
                moveDirection = _evasiveMover.ApplyEvadeOffset(moveDirection);
            }
            
            // At moveSpeed 2 and a 0.02 s fixed step, the unit advances 0.04 units per physics
            // step.
            Vector2 nextPosition = _rb.position + (moveDirection * moveSpeed * Time.fixedDeltaTime);
            _rb.MovePosition(nextPosition);
            
            // --- VISUALS ---
            float targetVisualAngle = 0f;
            
            // The tilt swings ±15° in step with the evasive wave. MoveTowardsAngle caps the turn
            // at 200° per second.
            if (_evasiveMover != null)
            {
                // Визуально наклоняем юнита
                targetVisualAngle = Mathf.Sin(Time.time * _evasiveMover.waveFrequency) * 15f;
            }
            
            _rb.rotation = Mathf.MoveTowardsAngle(_rb.rotation, targetVisualAngle, 200f * Time.fixedDeltaTime);
        }
        else
        {
            // В зоне атаки
            _rb.linearVelocity = Vector2.zero;
            // Inside attack range, velocity is zeroed so impulses or pushes cannot drift the unit,
            // and the tilt eases back to 0 at 100° per second.
            _rb.angularVelocity = 0f;
            
            _rb.rotation = Mathf.MoveTowardsAngle(_rb.rotation, 0f, 100f * Time.fixedDeltaTime);
        }
    }

    /// <summary>
    /// When no colony exists the previous target references are kept, and Unity's null check on a
    /// destroyed colony then sends Update into the search branch.
    /// </summary>
    void FindNearestTarget()
    {
        // Now using ColonyManager to find ALL nests
        Colony closestColony = ColonyManager.Instance.GetNearestColony(transform.position);

        if (closestColony != null)
        {
            _targetTransform = closestColony.transform;
            // The IDamageable is cached once per retarget instead of being looked up on every
            // attack.
            _targetDamageable = closestColony.GetComponent<IDamageable>();
        }
    }

    void Attack()
    {
        if (Time.time >= _lastAttackTime + attackRate)
        {
            if (_targetTransform == null) return;

            // Use the saved _targetDamageable to avoid garbage collection / interface lookup per frame
            // Note: Ensure the target (Colony) implements IDamageable on the object you're referencing.
            _targetDamageable.TakeDamage(damage, gameObject);
            _lastAttackTime = Time.time;
        }
    }

    public void TakeDamage(float amount, GameObject source = null)
    {
        _currentHealth -= amount;
        
        // The event is raised before the death check, so the killing hit is reported too.
        EventBus<DamageTakenEvent>.Raise(new DamageTakenEvent(transform.position, amount, false, gameObject.GetInstanceID()));

        if (_healthBar != null)
        {
            _healthBar.UpdateBar(_currentHealth, maxHealth);
        }

        // Overkill leaves health negative, which still satisfies this check.
        if (_currentHealth <= 0)
        {
            Die();
        }
    }

    public void Die()
    {
        if (_isDying) return;
        _isDying = true;
        
        if (_manager != null)
        {
            _manager.OnEnemyDied();
        }
        
        // Listeners get the death position and the unit's maxHealth.
        EventBus<EnemyDiedEvent>.Raise(new EnemyDiedEvent(transform.position, maxHealth));
        
        if (BiomassManager.Instance != null)
        {
            BiomassManager.Instance.AddBiomass(biomassReward);
        }

        // Visual & Audio effects via PoolManager
        if (_config != null)
        {
            if (_config.enemyDeathVFX != null && PoolManager.Instance != null)
            {
                PoolManager.Instance.Spawn(
                    _config.enemyDeathVFX,
                    transform.position,
                    Quaternion.identity,
                    null
                );
            }

            if (_config.enemyDeathSound != null)
            {
                // Each death sound gets a random pitch between 0.8 and 1.2.
                EventBus<PlaySFXEvent>.Raise(new PlaySFXEvent(
                    _config.enemyDeathSound,
                    null,
                    _config.enemyDeathVolume,
                    UnityEngine.Random.Range(0.8f, 1.2f)));
            }
        }

        if (_poolReference != null)
        {
            // A pooled instance is handed back for reuse instead of being destroyed.
            _poolReference.Release(this);
        }
        else
        {
            Destroy(gameObject);
        }
    }
}
