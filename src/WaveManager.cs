/*
 * Runs the game as ordered stages of waves once the tutorial completion event arrives or
 * StartGameplay is called. Each wave spawns its enemy groups one after another in coroutines,
 * taking enemies from one pool per prefab. Every spawn adds one to a shared alive counter and
 * every OnEnemyDied call takes one off. When spawning has finished and the counter reaches zero,
 * CompleteWave either schedules the next wave after a delay or starts the next stage. After the
 * last stage it raises a winning GameOverEvent. Starting a stage also sets the colony price and
 * the colony HP multiplier.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Pool;
using UnityEngine.Events;
using Core.Events;

public class WaveManager : MonoBehaviour
{
    /// <summary>
    /// Only set in Start when still null, so a second manager never replaces the first.
    /// </summary>
    public static WaveManager Instance { get; private set; }

    [Header("Game Configuration")]
    // Список ВСЕХ этапов игры (создайте 3 ассета StageConfig)
    [SerializeField] private List<StageConfig> allStages;

    [Tooltip("Настройте здесь точки спавна для каждого этапа")]
    [SerializeField] private List<StageSpawnGroup> stageSpawnGroups;
    /// <summary>
    /// Recomputed at each stage start as three times the stage's weakest enemy reward, so a weakest
    /// reward of 5 gives a price of 15.
    /// </summary>
    public int CurrentColonyPrice { get; private set; }

    // Текущие счетчики
    private int _currentStageIndex = 0;
    private int _currentWaveIndex = 0;
    /// <summary>
    /// Can drop to zero or below, which is why completion checks use &lt;= 0.
    /// </summary>
    private int _enemiesAlive = 0;
    
    // Флаги состояния
    private bool _isSpawning = false;
    /// <summary>
    /// Set in CompleteWave, then cleared when the next wave starts in RunWave or at the end of
    /// CompleteStage.
    /// </summary>
    private bool _isTransitioning = false; // Защита от двойного перехода этапов
    /// <summary>
    /// Makes StartGameplay run at most once, even if the tutorial event is raised again.
    /// </summary>
    private bool _gameplayStarted = false;

    [Header("Events")]
    public UnityEvent<string> onStageStart; // Имя этапа
    public UnityEvent<int, int> onWaveChange; // Текущая волна / Всего волн
    public UnityEvent onGameWin;

    private Transform[] _activeSpawnPoints;

    // Подписка на событие завершения обучения
    private IEventBinding<TutorialCompletedEvent> _tutorialBinding;

    void Start()
    {
        if (Instance == null) Instance = this;
        // Автозапуска нет — ждём сигнала о завершении обучения
        
        if (allStages == null || allStages.Count == 0)
            Debug.LogError("WaveManager: Не назначены Этапы!");
    }
    
    void OnEnable()
    {
        // The binding made here is released in OnDisable, so the tutorial event only reaches this
        // manager while it is enabled.
        _tutorialBinding = EventBus<TutorialCompletedEvent>.Bind(OnTutorialCompleted);
    }
    
    void OnDisable()
    {
        _tutorialBinding?.Unbind();
        _tutorialBinding = null;
    }
    
    /// <summary> Запускает игровой процесс (вызывать из EnemyController после спавна Базы) </summary>
    public void StartGameplay()
    {
        if (_gameplayStarted) return;
        
        // With no stages the flag stays false, so a later call can still start the game.
        if (allStages != null && allStages.Count > 0)
        {
            _gameplayStarted = true;
            StartStage(0);
        }
    }
    
    void OnTutorialCompleted(TutorialCompletedEvent evt)
    {
        StartGameplay();
    }

    // --- ЛОГИКА ПЕРЕХОДОВ ---

    void StartStage(int stageIndex)
    {
        _currentStageIndex = stageIndex;
        _currentWaveIndex = 0;

        StageConfig currentStage = allStages[stageIndex];
        _activeSpawnPoints = GetSpawnPointsForStage(currentStage);
        // The stage still runs without spawn points, but SpawnEnemy then spawns nothing and each
        // wave ends once its group timings have elapsed.
        if (_activeSpawnPoints == null || _activeSpawnPoints.Length == 0)
        {
            Debug.LogError($"[WaveManager] Нет точек спавна для этапа {currentStage.stageName}!");
        }
        
        // Рассчитываем динамическую цену: 3x от самого слабого врага этапа
        CurrentColonyPrice = currentStage.GetWeakestEnemyReward() * 3;
        
        // Уведомляем систему о текущей цене колонии
        EventBus<ColonyCountChangedEvent>.Raise(new ColonyCountChangedEvent(ColonyManager.Instance != null ? ColonyManager.Instance.ColonyCount : 0));

        Debug.Log($"=== СТАРТ ЭТАПА: {currentStage.stageName} ===");
        // Stage numbers sent in events are one-based.
        EventBus<StageStartedEvent>.Raise(new StageStartedEvent(_currentStageIndex + 1, currentStage));

        // Обновляем множитель HP для новых колоний
        float hpMultiplier = GetHPMultiplier(stageIndex);
        // Static, so colonies created later in this stage also use the new multiplier.
        Colony.StageHPMultiplier = hpMultiplier;
        
        // Обновляем HP у существующих колоний
        if (ColonyManager.Instance != null)
        {
            foreach (Colony colony in ColonyManager.Instance.GetAllColonies())
            {
                // Any exception from one colony is ignored, so the rest still update and the stage
                // still starts.
                try
                {
                    colony.UpdateHealthScaling(hpMultiplier);
                }
                catch { }
            }
        }
        
        // Only the first wave starts here; each later wave is started from CompleteWave.
        StartCoroutine(RunWave(currentStage.waves[_currentWaveIndex]));
    }
    
    Transform[] GetSpawnPointsForStage(StageConfig stage)
    {
        // Groups are matched by reference to the StageConfig asset, and the first match wins.
        return stageSpawnGroups.Find(g => g.stage == stage).spawnPoints;
    }
    
    float GetHPMultiplier(int stageIndex)
    {
        // Stage index 0 gives 1x, 1 gives 3x, 2 gives 10x, 3 gives 50x, and any other index falls
        // back to 1x.
        return stageIndex switch
        {
            0 => 1f,
            1 => 3f,
            2 => 10f,
            3 => 50f,
            _ => 1f
        };
    }

    IEnumerator RunWave(WaveData wave)
    {
        _isSpawning = true;
        // Reopens the completion guard so this wave can complete.
        _isTransitioning = false;
        EventBus<WaveChangedEvent>.Raise(new WaveChangedEvent(_currentWaveIndex + 1, allStages[_currentStageIndex].waves.Count));

        foreach (var group in wave.enemyGroups)
        {
            // Groups run in sequence, so each group's startDelay begins only after the previous
            // group has finished.
            yield return StartCoroutine(SpawnEnemyGroup(group));
        }

        _isSpawning = false;
        
        // Если мы очень быстро всех убили во время спавна (или спавн быстрее врагов), проверяем победу
        if (_enemiesAlive == 0)
        {
            // Deaths during spawning skip completion in OnEnemyDied, so a wave cleared before
            // spawning ended is completed here.
            CompleteWave();
        }
    }

    IEnumerator SpawnEnemyGroup(EnemyGroup group)
    {
        if (group.startDelay > 0)
            yield return new WaitForSeconds(group.startDelay);

        // The interval is also waited after the last spawn, so a group of 3 with a 0.5s interval
        // takes 1.5s plus its startDelay.
        for (int i = 0; i < group.count; i++)
        {
            SpawnEnemy(group.enemyPrefab);
            yield return new WaitForSeconds(group.spawnInterval);
        }
    }

    void SpawnEnemy(GameObject prefab)
    {
        if (_activeSpawnPoints == null || _activeSpawnPoints.Length == 0)
            return;

        // Pools are keyed by the prefab's instance ID and created the first time that prefab is
        // spawned.
        int id = prefab.GetInstanceID();
        if (!_enemyPools.ContainsKey(id))
            _enemyPools[id] = CreatePoolForPrefab(prefab);

        EnemyUnit enemy = _enemyPools[id].Get();
        Transform spawnPoint = _activeSpawnPoints[Random.Range(0, _activeSpawnPoints.Length)];
        enemy.transform.position = spawnPoint.position;
        enemy.transform.rotation = Quaternion.identity;
        // Counted before Init, so the enemy is already included if it reports its death right
        // away.
        _enemiesAlive++;
        enemy.Init(this, _enemyPools[id]);
    }
    
    // --- ПУЛ ОБЪЕКТОВ ---
    private Dictionary<int, IObjectPool<EnemyUnit>> _enemyPools = new Dictionary<int, IObjectPool<EnemyUnit>>();

    /// <summary>
    /// Adds EnemyUnit to the instance if the prefab lacks it. Getting an enemy activates it and
    /// releasing it deactivates it. Released units beyond 200 kept in the pool are destroyed.
    /// </summary>
    private IObjectPool<EnemyUnit> CreatePoolForPrefab(GameObject prefab)
    {
        return new ObjectPool<EnemyUnit>(
            createFunc: () =>
            {
                GameObject go = Object.Instantiate(prefab);
                EnemyUnit unit = go.GetComponent<EnemyUnit>();
                if (unit == null) unit = go.AddComponent<EnemyUnit>();
                return unit;
            },
            actionOnGet: (unit) => { unit.gameObject.SetActive(true); },
            actionOnRelease: (unit) => { unit.gameObject.SetActive(false); },
            actionOnDestroy: (unit) => { Destroy(unit.gameObject); },
            collectionCheck: true,
            defaultCapacity: 20,
            maxSize: 200
        );
    }
    
    void CompleteStage()
    {
        _currentStageIndex++;
        if (_currentStageIndex < allStages.Count)
        {
            StartStage(_currentStageIndex);
        }
        else
        {
            Debug.Log("ПОБЕДА!");
            // Any exception from the HUD call is ignored, so the win event is still raised.
            try { UI.UnifiedUIController.Instance?.EnsureHUDActive(); } catch { }
            EventBus<GameOverEvent>.Raise(new GameOverEvent(true));
            onGameWin?.Invoke();
        }
        // Cleared after both branches; StartStage's first wave also clears it in RunWave.
        _isTransitioning = false;
    }

    IEnumerator WaitAndCompleteWave()
    {
        // If the counter has risen again by the next frame, the wave is not completed.
        yield return null; // Ждем кадр, чтобы счетчики успели обновиться
        if (_enemiesAlive <= 0)
        {
            CompleteWave();
        }
    }

    void CompleteWave()
    {
        // Several deaths in one frame can queue several WaitAndCompleteWave coroutines; only the
        // first one advances.
        if (_isTransitioning) return;

        _isTransitioning = true; // Блокируем повторные вызовы
        
        // Read before the index advances, so the delay used is the finished wave's timeAfterWave.
        WaveData currentWave = allStages[_currentStageIndex].waves[_currentWaveIndex];
        
        // Проверяем, конец ли это этапа
        _currentWaveIndex++;
        if (_currentWaveIndex < allStages[_currentStageIndex].waves.Count)
        {
            // Следующая волна
            StartCoroutine(StartNextWaveWithDelay(currentWave.timeAfterWave));
        }
        else
        {
            // Конец этапа! Следующий этап
            CompleteStage();
        }
    }

    IEnumerator StartNextWaveWithDelay(float delay)
    {
        yield return new WaitForSeconds(delay);
        // ВАЖНО: Проверяем границы перед запуском!
        if (_currentStageIndex < allStages.Count && _currentWaveIndex < allStages[_currentStageIndex].waves.Count)
        {
            StartCoroutine(RunWave(allStages[_currentStageIndex].waves[_currentWaveIndex]));
        }
    }

    // Вызывается из EnemyUnit при смерти
    public void OnEnemyDied()
    {
        _enemiesAlive--;
        
        // Deaths while spawning do not complete the wave; RunWave checks the counter once spawning
        // is done.
        if (!_isSpawning && _enemiesAlive <= 0)
        {
            StartCoroutine(WaitAndCompleteWave());
        }
    }
}
