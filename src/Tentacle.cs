using System.Collections.Generic;
using Core.Pooling;
using Core.Upgrades;
using UnityEngine;
using UnityEngine.Pool;

/// <summary>
/// A straight line grows from start to target. In attack mode it damages along its length and at
/// its end. In expand mode it spawns a colony at its end. It is then returned to the pool.
/// </summary>
[RequireComponent(typeof(LineRenderer))]
public class Tentacle : MonoBehaviour
{
    private LineRenderer _lineRenderer;
    private GameConfig _config;
    private IObjectPool<Tentacle> _pool;

    // Stats values (initial copy from config + upgrades)
    private float _damageValue;
    private float _speedValue;
    private float _widthValue;

    // State
    private Vector2 _startPos;
    private Vector2 _targetPos;
    private Vector2 _currentHeadPos;
    private bool _isExpanding;
    private GameObject _colonyPrefab;
    private bool _isActive;
    private Collider2D _sourceCollider; // Source to ignore self-damage

    /// <summary>
    /// Enemy instance IDs already damaged by this launch. The cast spans the whole line every
    /// frame, so without this an enemy under the line would take damage each frame.
    /// </summary>
    private readonly HashSet<int> _hitTargets = new();

    private void Awake()
    {
        _lineRenderer = GetComponent<LineRenderer>();
        // Point 0 is the start and point 1 is the moving head.
        _lineRenderer.positionCount = 2;
    }

    public void Initialize(Vector2 start, Vector2 target, bool isExpanding, GameConfig config, GameObject colonyPrefab, IObjectPool<Tentacle> pool, Collider2D sourceCollider, float damageMultiplier = 1.0f)
    {
        _startPos = start;
        _config = config;
        _colonyPrefab = colonyPrefab;
        _pool = pool;
        _sourceCollider = sourceCollider;

        _isExpanding = isExpanding;
        _isActive = true;
        // Must be cleared because pooled instances are reused.
        _hitTargets.Clear();
        
        // Apply upgrade stats at moment of creation
        float rangeMult = 1.0f; // Дефолт, если менеджера нет (например в редакторе), иначе множитель
        if (UpgradeManager.Instance != null)
        {
            // Config damage 10 × DamageMult 1.5 × damageMultiplier 2 gives 30.
            _damageValue = _config.tentacleDamage * UpgradeManager.Instance.DamageMult * damageMultiplier;
            _speedValue = _config.tentacleSpeed * UpgradeManager.Instance.SpeedMult;
            _widthValue = UpgradeManager.Instance.GetTotalWidth(_config.tentacleWidth);
            rangeMult = UpgradeManager.Instance.RangeMult;
        }
        else
        {
            _damageValue = _config.tentacleDamage * damageMultiplier;
            _speedValue = _config.tentacleSpeed;
            _widthValue = _config.tentacleWidth;
        }

        // Расчет предельной дистанции щупалец (стрельба)
        float maxRange = _config.expandDistanceLimit * rangeMult;
        Vector2 dir = target - start;

        // Clamp target to the maximum range
        if (dir.magnitude > maxRange)
        {
            // A click 20 units away with an 18-unit range lands 18 units along the same direction,
            // so the colony may appear short of the click.
            _targetPos = start + dir.normalized * maxRange;
        }
        else
        {
            _targetPos = target;
        }

        _currentHeadPos = start;

        _lineRenderer.startWidth = _widthValue;
        _lineRenderer.endWidth = _widthValue;
        // Reading renderer.material gives this renderer its own material instance, so colors don't
        // leak between tentacles.
        _lineRenderer.material.color = isExpanding ? _config.expandColor : _config.attackColor;

        UpdateLinePositions();

        // Тентакль стреляет
        if (_config != null && _config.tentacleShootSound != null)
        {
            // Pitch is randomised between 0.9 and 1.1 so repeated shots sound different.
            Core.Events.EventBus<Core.Audio.PlaySFXEvent>.Raise(new Core.Audio.PlaySFXEvent(
                _config.tentacleShootSound, 
                null, 
                _config.tentacleShootVolume, 
                Random.Range(0.9f, 1.1f)
            ));
        }
    }

    private void Update()
    {
        if (!_isActive) return;

        // Moving tip (head of tentacle)
        // Используем _speedValue из апгрейдов
        float moveStep = _speedValue * Time.deltaTime;
        // MoveTowards never overshoots, which the arrival check below relies on.
        _currentHeadPos = Vector2.MoveTowards(_currentHeadPos, _targetPos, moveStep);

        UpdateLinePositions();

        // Фиксированное поведение, без «биения»
        if (!_isExpanding)
        {
            // Expand tentacles pass through enemies and obstacles without stopping.
            DetectCollisions();
        }

        // Check for arrival at target
        if (_isActive && (_currentHeadPos - _targetPos).sqrMagnitude < 0.001f)
        {
            OnTargetReached();
        }
    }

    private void UpdateLinePositions()
    {
        // Рисуем всегда ровный, согласно перемещению «головы»
        _lineRenderer.SetPosition(0, _startPos);
        _lineRenderer.SetPosition(1, _currentHeadPos);
    }

    private void DetectCollisions()
    {
        Vector2 dir = _currentHeadPos - _startPos;
        float dist = dir.magnitude;

        // Check only if tentacle has extended
        if (dist < 0.01f) return;

        // Tentacle collision width = Width / 2
        float checkRadius = _widthValue * 0.5f;

        int layerMask = _config.enemyLayer | _config.obstructionLayer;

        // Hits are handled in array order. The first obstruction in that order despawns the
        // tentacle, skips the remaining hits and the arrival.
        var hits = Physics2D.CircleCastAll(_startPos, checkRadius, dir.normalized, dist, layerMask);

        foreach (var hit in hits)
        {
            // Skipping the launcher's collider keeps it from counting as an obstruction or a
            // target of its own tentacle.
            if (hit.collider == _sourceCollider) continue;

            GameObject hitObj = hit.collider.gameObject;

            // Hit obstacle - stop the tentacle
            if (((1 << hitObj.layer) & _config.obstructionLayer) != 0)
            {
                Despawn();
                return;
            }

            // Hit target that takes damage
            if (((1 << hitObj.layer) & _config.enemyLayer) != 0)
            {
                int hitId = hitObj.GetInstanceID();

                if (!_hitTargets.Contains(hitId))
                {
                    // Используем интерфейс IDamageable
                    IDamageable damageable = hitObj.GetComponent<IDamageable>();
                    if (damageable != null)
                    {
                        // Передаем объект, который выпустил щупальце (Owner)
                        GameObject source = _sourceCollider != null ? _sourceCollider.gameObject : gameObject;
                        damageable.TakeDamage(_damageValue, source);
                        
                        _hitTargets.Add(hitId);

                        // Spawn impact VFX via PoolManager for impact FX
                        if (_config != null && _config.tentacleImpactVFX != null && PoolManager.Instance != null)
                        {
                            PoolManager.Instance.Spawn(_config.tentacleImpactVFX, hit.point, Quaternion.identity);
                        }
                    }
                }
            }
        }
    }

    private void OnTargetReached()
    {
        // Play impact effects for standard attacks
        if (!_isExpanding && _config != null && _config.tentacleImpactVFX != null)
        {
            if (PoolManager.Instance != null)
            {
                PoolManager.Instance.Spawn(_config.tentacleImpactVFX, _targetPos, Quaternion.identity);
            }

            if (_config.tentacleHitSound != null)
            {
                Core.Events.EventBus<Core.Audio.PlaySFXEvent>.Raise(new Core.Audio.PlaySFXEvent(
                    _config.tentacleHitSound, 
                    null, 
                    _config.tentacleHitVolume, 
                    1.0f // Базовый питч
                ));
            }
        }

        if (UpgradeManager.Instance != null && _config != null)
        {
            // Force update tentacle width according to global upgrades at moment of hit/retract
            float finalWidth = UpgradeManager.Instance.GetTotalWidth(_config.tentacleWidth);
            _lineRenderer.startWidth = finalWidth;
            _lineRenderer.endWidth = finalWidth;
        }

        // Cleared before spawning or damaging so Update stops running this logic.
        _isActive = false; // Stop main logic

        if (_isExpanding)
        {
            // Check space WITHOUT animations
            if (!IsSpaceOccupied())
            {
                // Create colony instantly.
                GameObject obj = Instantiate(_config != null && _config.droneColonyPrefab != null ? _config.droneColonyPrefab : _colonyPrefab, _targetPos, Quaternion.identity);
                Colony newCol = obj != null ? obj.GetComponent<Colony>() : null;
                if (newCol != null) newCol.SetAsMother(false);
            }
        }
        else
        {
            // Attack: Deal damage
            DealDamage();
        }
        
        Despawn();
    }

    private bool IsSpaceOccupied()
    {
        return Physics2D.OverlapCircle(_targetPos, _config.minColonySpacing, _config.obstructionLayer) != null;
    }

    private void DealDamage()
    {
        // Only the first enemy collider within 0.5 units of the end is damaged, unless the line
        // already hit it.
        Collider2D col = Physics2D.OverlapCircle(_targetPos, 0.5f, _config.enemyLayer);
        if (col != null && col != _sourceCollider && !_hitTargets.Contains(col.gameObject.GetInstanceID()))
        {
            IDamageable damageable = col.GetComponent<IDamageable>();
            if (damageable != null)
            {
                // Передаем источник
                GameObject source = _sourceCollider != null ? _sourceCollider.gameObject : gameObject;
                damageable.TakeDamage(_damageValue, source);
            }
        }
    }
    private void Despawn()
    {
        // Cleared so a released instance stops in Update until Initialize runs again.
        _isActive = false;
        if (_pool != null) _pool.Release(this);
        else Destroy(gameObject);
    }
}
