/*
 * Listens for DamageTakenEvent on the event bus while enabled and keeps at most one live damage
 * popup per target id. A hit on a target whose popup is still active adds to that popup's total.
 * Otherwise a new popup is spawned from the pool, tinted by side, and recorded until its sequence
 * completes and removes the entry by id.
 */
using System.Collections.Generic;
using UnityEngine;
using Core.Events;
using Core.Pooling;

/// <summary>
/// Hasar event'lerini dinler ve hasar popup'larını spawn eder.
/// Sahnede bir kez yerleştirin.
/// </summary>
public class DamagePopupManager : MonoBehaviour
{
    [Header("Prefab")]
    public GameObject damagePopupPrefab;

    [Header("Colors")]
    public Color enemyColor = Color.red;
    public Color colonyColor = Color.cyan;

    public static DamagePopupManager Instance { get; private set; }

    /// <summary>
    /// Maps target id to its live popup. Entries are removed by HandlePopupFinished and
    /// UnregisterPopup, and both run when a popup's sequence completes, so removing an already
    /// absent key must stay a no-op.
    /// </summary>
    private Dictionary<int, DamagePopup> _activePopups = new Dictionary<int, DamagePopup>();

    private void Awake()
    {
        // A second manager destroys its whole GameObject, so only the first instance ever binds to
        // damage events.
        if (Instance == null) Instance = this; else Destroy(gameObject);
    }

    private IEventBinding<DamageTakenEvent> _binding;
    private void OnEnable()
    {
        _binding = EventBus<DamageTakenEvent>.Bind(OnDamageTaken);
    }

    private void OnDisable()
    {
        _binding?.Unbind();
    }

    private void OnDamageTaken(DamageTakenEvent evt)
    {
        int id = evt.targetId;
        // An entry whose popup is destroyed or inactive is dropped and falls through to spawning a
        // fresh popup instead of adding to it.
        if (_activePopups.TryGetValue(id, out var existing))
        {
            // If existing is destroyed/despawned or missing, remove mapping and create fresh
            if (existing == null || existing.gameObject == null || !existing.gameObject.activeInHierarchy)
            {
                _activePopups.Remove(id);
            }
            else
            {
                existing.AddAmount(evt.amount);
                return;
            }
        }

        // Without a prefab or pool nothing is shown and no mapping is stored, so the next hit on
        // this target tries to spawn again.
        if (damagePopupPrefab == null || PoolManager.Instance == null) return;

        GameObject popupObj = PoolManager.Instance.Spawn(damagePopupPrefab, evt.position, Quaternion.identity, null);
        if (popupObj == null) return;
        var popup = popupObj.GetComponent<DamagePopup>();
        if (popup == null) return;

        // The callback is reassigned on every spawn, so a pooled popup reused for another target
        // reports to this manager with its new id.
        popup.OnFinished = (targetId) => HandlePopupFinished(targetId);
        Color color = evt.isColony ? colonyColor : enemyColor;
        popup.Setup(evt.amount, color, id);
        _activePopups[id] = popup;
    }

    private void HandlePopupFinished(int targetId)
    {
        _activePopups.Remove(targetId);
    }

    public void UnregisterPopup(int targetId)
    {
        if (_activePopups.ContainsKey(targetId))
        {
            _activePopups.Remove(targetId);
        }
    }
}
