/*
 * Keeps the set of mutation ids bought during the current stage and answers lookups through
 * HasMutation. One persistent instance is created before the first scene loads, and any duplicate
 * destroys itself in Awake. Purchase events add ids and a stage start clears them all. Each enemy
 * death heals the colony nearest to it while vampirism is active.
 */
using System.Collections.Generic;
using Core;
using Core.Events;
using UnityEngine;

public class MutationManager : MonoBehaviour
{
    public static MutationManager Instance { get; private set; }
    /// <summary>
    /// Because this is a set, buying the same id twice adds nothing.
    /// </summary>
    private readonly HashSet<string> _activeMutations = new();

    [RuntimeInitializeOnLoadMethod(RuntimeInitializeLoadType.BeforeSceneLoad)]
    private static void EnsureExists()
    {
        if (Instance == null)
        {
            var obj = new GameObject("_MutationManager");
            DontDestroyOnLoad(obj);
            obj.AddComponent<MutationManager>(); // Awake will set Instance
        }
    }

    private void Awake()
    {
        if (Instance != null && Instance != this)
        {
            Destroy(gameObject);
            return;
        }

        Instance = this;
        DontDestroyOnLoad(gameObject);
    }

    private void OnEnable()
    {
        EventBus<MutationPurchasedEvent>.Bind(OnMutationPurchased);
        EventBus<StageStartedEvent>.Bind(OnStageStarted);
        EventBus<EnemyDiedEvent>.Bind(OnEnemyDied);
    }

    private void OnDisable()
    {
        EventBus<MutationPurchasedEvent>.Unbind(OnMutationPurchased);
        EventBus<StageStartedEvent>.Unbind(OnStageStarted);
        EventBus<EnemyDiedEvent>.Unbind(OnEnemyDied);
    }

    public bool HasMutation(string id)
    {
        return _activeMutations.Contains(id);
    }

    private void OnMutationPurchased(MutationPurchasedEvent evt)
    {
        if (string.IsNullOrEmpty(evt.MutationId)) return;
        _activeMutations.Add(evt.MutationId);
    }

    private void OnStageStarted(StageStartedEvent evt)
    {
        _activeMutations.Clear();
    }

    private void OnEnemyDied(EnemyDiedEvent evt)
    {
        if (!HasMutation("mutation.vampirism")) return;
        
        // Healing is based on the dead enemy's max health, not the colony's. For example, an enemy
        // with 50 max health restores 5 to whichever colony is nearest its death position.
        var nearest = ColonyManager.Instance?.GetNearestColony(evt.Position);
        if (nearest == null) return;
        
        // Heal nearest colony by 10% of Max Health
        float healAmount = evt.MaxHealth * 0.1f; 
        nearest.Heal(healAmount);
    }
}
