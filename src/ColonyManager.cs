/*
 * Tracks the live player colonies in a set and broadcasts ColonyCountChangedEvent when the count
 * changes. Colonies add and remove themselves, and the _isMerging flag mutes those calls while the
 * manager rebuilds the set itself. When the mother dies, the set is emptied and each drone is
 * killed 100 ms apart. At stage 1 the first mother is spawned; at stages 2 to 4 every colony is
 * replaced by one new mother.
 */
using System.Collections.Generic;
using Core.Events;
using Cysharp.Threading.Tasks;
using UnityEngine;

public class ColonyManager : MonoBehaviour
{
    public static ColonyManager Instance { get; private set; }

    private readonly HashSet<Colony> _colonies = new HashSet<Colony>();
    private bool _isMerging = false;

    public int ColonyCount => _colonies.Count;

    /// <summary>
    /// Returns the live set itself, not a copy, so callers see later changes.
    /// </summary>
    public IEnumerable<Colony> GetAllColonies()
    {
        return _colonies;
    }

    void Awake()
    {
        if (Instance != null && Instance != this) { Destroy(this); return; }
        Instance = this;
    }

    // Регистрация: при слиянии колония регистрируется без отправки события
    public void RegisterColony(Colony colony)
    {
        // The HashSet ignores a colony that is already registered, but the count event is still
        // raised.
        if (_isMerging)
        {
            _colonies.Add(colony);
            return;
        }
        _colonies.Add(colony);
        EventBus<ColonyCountChangedEvent>.Raise(new ColonyCountChangedEvent(_colonies.Count));
    }

    // Удаление: при слиянии удаление не ведёт к рекурсивному вызову OnMotherColonyDied
    public void UnregisterColony(Colony colony)
    {
        // During a merge the merging code has already cleared the set, so nothing is removed and
        // no event fires.
        if (_isMerging)
        {
            return;
        }
        _colonies.Remove(colony);
        EventBus<ColonyCountChangedEvent>.Raise(new ColonyCountChangedEvent(_colonies.Count));
    }

    private void OnEnable()
    {
        EventBus<StageStartedEvent>.Bind(OnStageStarted);
        EventBus<MotherColonyDiedEvent>.Bind(OnMotherColonyDied);
    }

    private void OnDisable()
    {
        EventBus<StageStartedEvent>.Unbind(OnStageStarted);
        EventBus<MotherColonyDiedEvent>.Unbind(OnMotherColonyDied);
    }

    private void OnMotherColonyDied(MotherColonyDiedEvent evt)
    {
        HandleMotherCollapseAsync(evt).Forget();
    }

    private async UniTaskVoid HandleMotherCollapseAsync(MotherColonyDiedEvent evt)
    {
        Debug.Log("[ColonyManager] Mother colony died - initiating empire collapse (cascade).");
        _isMerging = true;

        // The code iterates a copy and clears the set first, so drones unregistering while they
        // die cannot change the collection being looped over. The mother is skipped, and a failure
        // on one drone does not stop the rest.
        var colonies = new List<Colony>(_colonies);
        _colonies.Clear();

        foreach (var colony in colonies)
        {
            if (colony == null) continue;
            try
            {
                if (!colony.IsMother)
                {
                    await UniTask.Delay(100, DelayType.UnscaledDeltaTime);
                    colony.Die();
                }
            }
            catch { }
        }

        _isMerging = false;
        EventBus<ColonyCountChangedEvent>.Raise(new ColonyCountChangedEvent(_colonies.Count));
    }

    private void OnStageStarted(StageStartedEvent evt)
    {
        // Events without a config are ignored, and stage numbers outside 1 to 4 change nothing.
        if (evt.Config == null) return;

        if (evt.StageNumber == 1)
        {
            // Stage 1 spawns at the object named [PLAYER_START], or at the origin if there is
            // none.
            GameObject start = GameObject.Find("[PLAYER_START]");
            Vector3 spawnPos = start != null ? start.transform.position : Vector3.zero;

            GameObject prefab = evt.Config != null ? evt.Config.ColonyPrefab : null;
            if (prefab == null)
            {
                Debug.LogError("ColonyPrefab не назначен в " + (evt.Config != null ? evt.Config.name : "null"));
                return;
            }

            _isMerging = true;

            GameObject newColony = Instantiate(prefab, spawnPos, Quaternion.identity);
            if (newColony != null)
            {
                var col = newColony.GetComponent<Colony>();
                if (col != null) col.SetAsMother(true);
            }

            _isMerging = false;
            // The count is reported as 1 directly; the new colony registers itself later, in its
            // own Start.
            EventBus<ColonyCountChangedEvent>.Raise(new ColonyCountChangedEvent(1));

            Debug.Log($"[ColonyManager] Spawned initial Mother colony at {spawnPos}");
        }
        else if (evt.StageNumber >= 2 && evt.StageNumber <= 4)
        {
            Vector2 spawnPos = Vector2.zero;
            Colony oldCol = null;
            // HashSet order is unspecified, so the new mother takes the position of an arbitrary
            // existing colony, or the origin if the set is empty.
            foreach (var c in _colonies) { oldCol = c; break; }
            if (oldCol != null)
            {
                spawnPos = oldCol.transform.position;
            }

            _isMerging = true;
            var colonies = new List<Colony>(_colonies);
            _colonies.Clear();

            GameObject newColony = null;
            GameObject prefab = evt.Config != null ? evt.Config.ColonyPrefab : null;
            if (prefab == null && oldCol == null)
            {
                Debug.LogError("ColonyPrefab не назначен в " + (evt.Config != null ? evt.Config.name : "null") + " и нет существующей колонии для клонирования.");
            }
            else
            {
                // The stage prefab is preferred and cloning an old colony is the fallback; with
                // neither, only an error is logged.
                if (prefab != null)
                {
                    newColony = Instantiate(prefab, spawnPos, Quaternion.identity);
                }
                else if (oldCol != null)
                {
                    newColony = Instantiate(oldCol.gameObject, spawnPos, Quaternion.identity);
                }

                Colony newCol = newColony != null ? newColony.GetComponent<Colony>() : null;
                if (newCol != null) newCol.SetAsMother(true);
            }

            // All previous colonies are destroyed, the mother included, whether or not a new
            // colony was created.
            foreach (var c in colonies)
            {
                if (c != null) Destroy(c.gameObject);
            }

            _isMerging = false;
            EventBus<ColonyCountChangedEvent>.Raise(new ColonyCountChangedEvent(1));

            Debug.Log($"[ColonyManager] Stages merged into one at {spawnPos}");
        }
    }

    // Безопасный GetNearestColony с автоматической очисткой Destroy объектов
    public Colony GetNearestColony(Vector2 targetPosition)
    {
        // Destroyed colonies stay in the set but compare equal to null through Unity's overloaded
        // ==. They are removed after the loop, because the set cannot change while it is being
        // enumerated. An empty set returns null.
        Colony best = null;
        float minSqrDiff = float.MaxValue;
        List<Colony> toRemove = null;

        foreach (var col in _colonies)
        {
            if (col == null)
            {
                if (toRemove == null) toRemove = new List<Colony>();
                toRemove.Add(col);
                continue;
            }

            float sqrDiff = (targetPosition - (Vector2)col.transform.position).sqrMagnitude;
            if (sqrDiff < minSqrDiff)
            {
                minSqrDiff = sqrDiff;
                best = col;
            }
        }

        if (toRemove != null)
        {
            foreach (var col in toRemove)
            {
                _colonies.Remove(col);
            }
            if (!_isMerging)
            {
                EventBus<ColonyCountChangedEvent>.Raise(new ColonyCountChangedEvent(_colonies.Count));
            }
        }

        return best;
    }
}
