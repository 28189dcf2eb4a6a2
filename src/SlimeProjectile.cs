/*
 * A homing projectile that moves toward its target each frame and damages it through IDamageable
 * on arrival or on trigger contact. After a hit it returns to the pool, or is destroyed when no
 * PoolManager exists. Initialize must be called first to set target, damage, speed and owner and
 * to activate the object.
 */
using UnityEngine;
using Core.Pooling;

public class SlimeProjectile : MonoBehaviour
{
    private float _speed = 8f;
    private GameObject _target;
    private float _damage;
    private GameObject _owner;

    public void Initialize(GameObject target, float damage, float speed, GameObject owner)
    {
        _target = target;
        _damage = damage;
        _speed = speed;
        _owner = owner;
        gameObject.SetActive(true);
    }

    private void Update()
    {
        // A destroyed target compares equal to null, so from then on the projectile keeps flying
        // straight along its local right axis.
        if (_target == null)
        {
            // Fly forward if target lost
            transform.position += transform.right * _speed * Time.deltaTime;
            return;
        }

        Vector3 direction = _target.transform.position - transform.position;
        if (direction.magnitude < 0.1f)
        {
             HitTarget();
             return;
        }

        Vector3 move = direction.normalized * _speed * Time.deltaTime;
        transform.position += move;
    }

    private void HitTarget()
    {
        if (_target != null)
        {
            var damageable = _target.GetComponent<IDamageable>();
            if (damageable != null)
            {
                damageable.TakeDamage(_damage, _owner);
            }
        }

        if (PoolManager.Instance != null)
            PoolManager.Instance.Despawn(gameObject);
        else
            Destroy(gameObject);
    }

    /// <summary>
    /// Without a target, any damageable collider counts as a hit. With a target, only that target's
    /// collider does.
    /// </summary>
    private void OnTriggerEnter2D(Collider2D other)
    {
        // Hit logic if touching a target directly without straight lock
        if (_target != null && other.gameObject != _target) return;
        
        var damageable = other.GetComponent<IDamageable>();
        if (damageable != null)
        {
            damageable.TakeDamage(_damage, _owner);
            if (PoolManager.Instance != null)
                PoolManager.Instance.Despawn(gameObject);
            else
                Destroy(gameObject);
        }
    }
}
