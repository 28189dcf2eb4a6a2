/*
 * Runs one player colony: its health, the tentacles it launches, its mutation effects and its
 * death. Awake saves the inspector health as a base and builds a tentacle pool. Start scales
 * health by the shared stage multiplier and the upgrades, shrinks non-mother drones, registers
 * with ColonyManager and starts a 1.5-second auto-shoot check. When health reaches zero, Die is
 * called. A drone is destroyed at once, while the mother runs a timed sequence that raises
 * MotherColonyDiedEvent and finally GameOverEvent.
 */
using UnityEngine;
using System.Collections;
using Core.Audio;
using Core.Events;
using Core.Pooling;
using Cysharp.Threading.Tasks;
using DG.Tweening;

public class Colony : MonoBehaviour, IDamageable
{
    [Header("Stats")]
    public float maxHealth = 100f;
    /// <summary>
    /// Static, so one value is shared by every colony; UpdateHealthScaling writes it and
    /// ApplyInitialScaling reads it when a colony starts.
    /// </summary>
    public static float StageHPMultiplier = 1f;
    
    private float _currentHealth;
    /// <summary>
    /// The inspector maxHealth, captured in Awake before any scaling; later maxima are computed
    /// from it, so repeated scaling does not compound.
    /// </summary>
    private float _baseMaxHealth;

    [SerializeField]
    private bool _isMother = false;

    [Header("UI")]
    [SerializeField] private HealthBar _healthBar;

    [Header("Configuration")]
    [SerializeField] private GameConfig config;
    [SerializeField] private Tentacle tentaclePrefab;
    [SerializeField] private GameObject colonyPrefab;

    [SerializeField]
    [Range(0.1f, 1f)]
    private float _droneHealthMultiplier = 0.25f;

    [SerializeField]
    [Range(0.1f, 1f)]
    private float _droneDamageMultiplier = 0.5f;

    private UnityEngine.Pool.IObjectPool<Tentacle> _tentaclePool;
    private Collider2D _myCollider;
    private Coroutine _autoShootCoroutine;

    private bool _isDying = false;
    private bool _isEpicDeathStarted = false;

    void Awake()
    {
        _myCollider = GetComponent<Collider2D>();
        _baseMaxHealth = maxHealth;
        _currentHealth = _baseMaxHealth;

        if (_healthBar != null)
        {
            _healthBar.Hide();
        }

        // Unity's ObjectPool keeps up to 50 released tentacles and destroys any released beyond
        // that. With collectionCheck off, a double release is not caught.
        _tentaclePool = new UnityEngine.Pool.ObjectPool<Tentacle>(
            createFunc: () => Instantiate(tentaclePrefab, transform.position, Quaternion.identity),
            actionOnGet: t => t.gameObject.SetActive(true),
            actionOnRelease: t => t.gameObject.SetActive(false),
            actionOnDestroy: t => Destroy(t.gameObject),
            collectionCheck: false,
            defaultCapacity: 10,
            maxSize: 50
        );
    }

    void Start()
    {
        // Upgrade and stage scaling run first, then the drone factor multiplies the result.
        // Example: base 100, stage multiplier 1.5 and health level 2 give 100 × 1.5 × 1.3 = 195; a
        // drone then gets 195 × 0.25 = 48.75 and is drawn at 70% size.
        ApplyInitialScaling();

        if (!_isMother)
        {
            maxHealth *= _droneHealthMultiplier;
            _currentHealth = Mathf.Min(_currentHealth, maxHealth);
            if (_healthBar != null) _healthBar.UpdateBar(_currentHealth, maxHealth);
            transform.localScale *= 0.7f;
        }

        if (ColonyManager.Instance != null)
        {
            ColonyManager.Instance.RegisterColony(this);
        }

        StartAutoShootLoop();

        if (config != null && config.colonySpawnSound != null)
            EventBus<PlaySFXEvent>.Raise(new PlaySFXEvent(config.colonySpawnSound, null, config.colonySpawnVolume));
    }

    public void SetAsMother(bool state)
    {
        _isMother = state;
    }

    public bool IsMother => _isMother;

    private void ApplyInitialScaling()
    {
        float scale = 1f;
        // The Gameplay upgrade manager takes priority, with each health level adding 15%. The Core
        // manager's HealthMult is only a fallback, and with neither manager the scale is 1.
        var newMgr = Gameplay.Upgrades.UpgradeManager.Instance;
        if (newMgr != null)
        {
            scale = 1f + 0.15f * newMgr.HealthLevel;
        }
        else if (Core.Upgrades.UpgradeManager.Instance != null)
        {
            scale = Core.Upgrades.UpgradeManager.Instance.HealthMult;
        }

        float finalMult = StageHPMultiplier * scale;

        maxHealth = _baseMaxHealth * finalMult;
        _currentHealth = maxHealth;
    }

    // source — GameObject, that caused a damage (for example, enemy or other colony)
    public void TakeDamage(float amount, GameObject source = null)
    {
        if (_isDying) return;

        _currentHealth -= amount;

        EventBus<DamageTakenEvent>.Raise(new DamageTakenEvent(
            transform.position,
            amount,
            isColonyTarget: true,
            targetId: gameObject.GetInstanceID()
        ));

        if (_healthBar != null)
        {
            _healthBar.UpdateBar(_currentHealth, maxHealth);
        }

        // With the spikes mutation, 30% of each hit goes back to a damageable source, with this
        // colony passed as that hit's source; for example, 20 damage returns 6.
        if (MutationManager.Instance != null && MutationManager.Instance.HasMutation("mutation.spikes") && source != null)
        {
            IDamageable attacker = source.GetComponent<IDamageable>();
            if (attacker != null)
            {
                float returnDamage = amount * 0.3f;
                attacker.TakeDamage(returnDamage, gameObject);
            }
        }

        if (_currentHealth <= 0)
        {
            // A mother whose death sequence has already started is not sent to Die again.
            if (_isMother && _isEpicDeathStarted)
            {
                return;
            }

            Die();
        }
    }

    public void Heal(float amount)
    {
        if (amount <= 0f) return;

        _currentHealth += amount;

        if (_currentHealth > maxHealth)
        {
            _currentHealth = maxHealth;
        }

        if (_healthBar != null)
        {
            _healthBar.UpdateBar(_currentHealth, maxHealth);
        }
    }

    public void UpdateHealthScaling(float newMult)
    {
        // Keeps the health fraction while rescaling. Example: a drone at 30 of 48.75 with newMult
        // 2 and no Core upgrade manager gets a target of 100 × 2 × 1 × 0.25 = 50 and current
        // health 30 × 50 / 48.75 ≈ 30.8. Only the Core upgrade multiplier is read here.
        if (newMult <= 0f) return;

        float oldMax = maxHealth;

        float upgradeHealthMult = Core.Upgrades.UpgradeManager.Instance != null ?
                      Core.Upgrades.UpgradeManager.Instance.HealthMult : 1f;

        float targetMax = _baseMaxHealth * newMult * upgradeHealthMult * (_isMother ? 1f : _droneHealthMultiplier);

        // With an old maximum of 0 or less, the ratio is skipped to avoid dividing by zero, and
        // current health stays as it is.
        if (oldMax > 0)
        {
            _currentHealth *= (targetMax / oldMax);
        }

        maxHealth = targetMax;
        // The new multiplier becomes the shared value that colonies started later will read.
        StageHPMultiplier = newMult;

        if (_healthBar != null)
        {
            _healthBar.UpdateBar(_currentHealth, maxHealth);
        }
    }

    public void Die()
    {
        if (_isDying) return;

        // Death of Mother Colony
        if (_isMother)
        {
            // _isDying is set before the sequence starts, so TakeDamage and any further Die call
            // return early while it runs.
            _isDying = true;
            ExecuteEpicDeathSequence().Forget();
            return;
        }

        // With the lastgift mutation, a dying drone first damages nearby enemies.
        if (MutationManager.Instance != null && MutationManager.Instance.HasMutation("mutation.lastgift"))
        {
            ExecuteLastGift();
        }

        // Exceptions from the effect or the sound are swallowed, so the Destroy below still runs.
        try
        {
            if (config != null && config.colonyDeathVFX != null && PoolManager.Instance != null)
            {
                GameObject vfx = PoolManager.Instance.Spawn(config.colonyDeathVFX, transform.position, Quaternion.identity);
                if (vfx != null)
                {
                    vfx.transform.localScale *= 1f;
                }
            }

            if (config != null && config.colonyDeathSound != null)
            {
                EventBus<PlaySFXEvent>.Raise(new PlaySFXEvent(config.colonyDeathSound, null, 0.6f, UnityEngine.Random.Range(0.9f, 1.1f)));
            }
        }
        catch { }

        Destroy(gameObject);
    }

    /// <summary>
    /// Shakes for 3 seconds on unscaled time, then spawns the death effect at triple scale and
    /// raises MotherExplosionFinishedEvent; Destroy runs even if a step throws.
    /// </summary>
    private async UniTaskVoid RunMotherAgonyAndExplosionAsync()
    {
        try
        {
            // Shake
            float dur = 3f; // mother deathdelay
            transform.DOShakePosition(dur, 0.7f, 25, 90f, false, true).SetUpdate(true);

            await UniTask.Delay(System.TimeSpan.FromSeconds(dur), DelayType.UnscaledDeltaTime);
            
            if (config != null && config.colonyDeathVFX != null && PoolManager.Instance != null)
            {
                GameObject vfx = PoolManager.Instance.Spawn(config.colonyDeathVFX, transform.position, Quaternion.identity);
                if (vfx != null)
                {
                    vfx.transform.localScale *= 3f;
                }
            }

            EventBus<MotherExplosionFinishedEvent>.Raise(new MotherExplosionFinishedEvent());
        }
        catch { }

        Destroy(gameObject);
    }

    /// <summary>
    /// Marks the sequence started and raises MotherColonyDiedEvent at once; ColonyManager answers
    /// that event by killing the drones. It then shakes for 2 seconds and waits 3, plays the sound
    /// and effect, hides the object, waits 2 more seconds and raises GameOverEvent(false). The
    /// tween and the delays use unscaled time, so they still run when the time scale is zero.
    /// </summary>
    private async UniTaskVoid ExecuteEpicDeathSequence()
    {
        try
        {
            _isEpicDeathStarted = true;

            EventBus<MotherColonyDiedEvent>.Raise(new MotherColonyDiedEvent(transform.position));

            transform.DOShakePosition(2f, 0.4f, 10, 90f, false, true).SetUpdate(true);

            await UniTask.Delay(System.TimeSpan.FromSeconds(3), DelayType.UnscaledDeltaTime);

            if (config != null && config.colonyDeathVFX != null && PoolManager.Instance != null)
            {
                // The sound sits inside the effect check, so it plays only when the death effect
                // and the pool exist too.
                if (config.colonyDeathSound != null)
                {
                    EventBus<PlaySFXEvent>.Raise(new PlaySFXEvent(config.colonyDeathSound, null, 1f, 0.7f));
                }

                PoolManager.Instance.Spawn(config.colonyDeathVFX, transform.position, Quaternion.identity);
            }

            // Hiding instead of destroying lets the remaining delay and event run; the finally
            // block destroys the object whether the sequence completes or throws.
            gameObject.SetActive(false);

            await UniTask.Delay(System.TimeSpan.FromSeconds(2), DelayType.UnscaledDeltaTime);

            EventBus<GameOverEvent>.Raise(new GameOverEvent(false));
        }
        catch (System.Exception ex)
        {
            Debug.LogException(ex);
        }
        finally
        {
            Destroy(gameObject);
        }
    }

    /// <summary>
    /// Acts only on a mother that is already dying; otherwise it returns without destroying
    /// anything. It plays a death sound, shakes for 1.5 unscaled seconds, spawns a double-size
    /// effect, and destroys the colony even if a step throws.
    /// </summary>
    public async UniTask StartAgony()
    {
        if (!_isMother || !_isDying) return;

        try
        {
            if (config != null && config.colonyDeathSound != null)
            {
                EventBus<PlaySFXEvent>.Raise(new PlaySFXEvent(config.colonyDeathSound, null, 1.4f, 0.8f));
            }

            float dur = 1.5f;
            transform.DOShakePosition(dur, 0.8f, 30, 90f, false, true).SetUpdate(true);

            await UniTask.Delay(System.TimeSpan.FromSeconds(dur), DelayType.UnscaledDeltaTime);

            if (config != null && config.colonyDeathVFX != null && PoolManager.Instance != null)
            {
                GameObject vfx = PoolManager.Instance.Spawn(config.colonyDeathVFX, transform.position, Quaternion.identity);
                if (vfx != null)
                {
                    vfx.transform.localScale *= 2f;
                }
            }
        }
        catch { }

        Destroy(gameObject);
    }

    private void ExecuteLastGift()
    {
        if (config == null) return;
        // Each damageable collider on the enemy layer within lastGiftRadius takes lastGiftDamage,
        // so an enemy with two such colliders is hit twice.
        Collider2D[] hits = Physics2D.OverlapCircleAll(transform.position, config.lastGiftRadius, config.enemyLayer);
        foreach (Collider2D hit in hits)
        {
            IDamageable enemy = hit.GetComponent<IDamageable>();
            if (enemy != null)
            {
                enemy.TakeDamage(config.lastGiftDamage, gameObject);
            }
        }

        if (config.colonyExplosionVFX != null && PoolManager.Instance != null)
            PoolManager.Instance.Spawn(config.colonyExplosionVFX, transform.position, Quaternion.identity);
    }

    public void LaunchTentacle(Vector2 targetPos, bool isExpanding)
    {
        if (MutationManager.Instance != null && MutationManager.Instance.HasMutation("mutation.doubleblow"))
        {
            LaunchDoubleTentacle(targetPos, isExpanding);
            return;
        }

        SpawnSingleTentacle(targetPos, isExpanding);
    }

    private void SpawnSingleTentacle(Vector2 target, bool isExpanding)
    {
        Tentacle t = _tentaclePool.Get();
        t.transform.position = transform.position;

        // Drones pass _droneDamageMultiplier to the tentacle, while the mother passes 1.
        float multiplier = _isMother ? 1f : _droneDamageMultiplier;
        t.Initialize(transform.position, target, isExpanding, config, colonyPrefab, _tentaclePool, _myCollider, multiplier);
    }

    private void LaunchDoubleTentacle(Vector2 target, bool isExpanding)
    {
        // Both tentacles keep the original distance but are rotated ±15° around the colony.
        // Example: a target 10 units to the right gives targets near (9.66, -2.59) and (9.66,
        // 2.59) relative to the colony. A target at the colony itself gives distance 0, so both
        // tentacles aim at the colony.
        Vector2 dir = (target - (Vector2)transform.position).normalized;
        float dist = Vector2.Distance(transform.position, target);

        float baseAngle = Mathf.Atan2(dir.y, dir.x) * Mathf.Rad2Deg;

        float[] offsets = { -15f, 15f };

        foreach (float offset in offsets)
        {
            float angle = (baseAngle + offset) * Mathf.Deg2Rad;
            Vector2 newTarget = (Vector2)transform.position + new Vector2(Mathf.Cos(angle), Mathf.Sin(angle)) * dist;

            Tentacle t = _tentaclePool.Get();
            t.transform.position = transform.position;

            float multiplier = _isMother ? 1f : _droneDamageMultiplier;
            t.Initialize(transform.position, newTarget, isExpanding, config, colonyPrefab, _tentaclePool, _myCollider, multiplier);
        }
    }

    private void StartAutoShootLoop()
    {
        if (_autoShootCoroutine == null)
        {
            _autoShootCoroutine = StartCoroutine(AutoShootLoop());
        }
    }

    System.Collections.IEnumerator AutoShootLoop()
    {
        WaitForSeconds wait = new WaitForSeconds(1.5f);

        while (true)
        {
            yield return wait;

            // This check runs every 1.5 seconds for the life of the colony; without a
            // MutationManager or the autoshoot mutation, a tick does nothing.
            if (MutationManager.Instance == null) continue;

            if (MutationManager.Instance.HasMutation("mutation.autoshoot"))
            {
                TryAutoShoot();
            }
        }
    }

    private void TryAutoShoot()
    {
        if (config == null || config.slimeProjectilePrefab == null) return;

        // OverlapCircle returns a single enemy collider within autoShootRange, so only one target
        // is shot per tick.
        Collider2D hit = Physics2D.OverlapCircle(transform.position, config.autoShootRange, config.enemyLayer);

        if (hit != null)
        {
            GameObject obj = PoolManager.Instance.Spawn(config.slimeProjectilePrefab, transform.position, Quaternion.identity);
            SlimeProjectile p = obj.GetComponent<SlimeProjectile>();

            if (p != null)
            {
                // When the Gameplay upgrade manager exists, autoShootDamage is replaced by half
                // the upgraded tentacle damage; otherwise the configured value is used unchanged.
                float dmg = config.autoShootDamage;
                var mgr = Gameplay.Upgrades.UpgradeManager.Instance;
                if (mgr != null)
                {
                    dmg = mgr.GetTotalDamage(config.tentacleDamage);
                    dmg *= 0.5f; 
                }
                p.Initialize(hit.gameObject, dmg, 8f, gameObject);
            }
        }
    }

    void OnDestroy()
    {
        if (_autoShootCoroutine != null) StopCoroutine(_autoShootCoroutine);
        // Pooled tentacles are root objects: the inactive ones go with their colony.
        _tentaclePool?.Clear();

        // Outside a merge, this removes the colony from ColonyManager's set and broadcasts the new
        // count.
        if (ColonyManager.Instance != null)
            ColonyManager.Instance.UnregisterColony(this);
    }
}
