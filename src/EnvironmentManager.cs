using System.Threading.Tasks;
using Core.Events;
using Cysharp.Threading.Tasks;
using DG.Tweening;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI; 

/// <summary>
/// Singleton that replaces the children of the scene's environment container when a stage starts:
/// instantly for stage 1, with a fade and zoom for later stages.
/// </summary>
public class EnvironmentManager : MonoBehaviour
{
    public static EnvironmentManager Instance { get; private set; }

    [SerializeField] private Image _backgroundFadeImage;

    [SerializeField] private string _containerName = "[ENVIRONMENT]";
    private Transform _environmentContainer;

    private void Awake()
    {
        if (Instance != null && Instance != this)
        {
            Destroy(gameObject);
            return;
        }
        Instance = this;
    }

    private void OnEnable()
    {
        EventBus<StageStartedEvent>.Bind(OnStageStarted);
        SceneManager.sceneLoaded += OnSceneLoaded;
    }

    private void OnDisable()
    {
        EventBus<StageStartedEvent>.Unbind(OnStageStarted);
        SceneManager.sceneLoaded -= OnSceneLoaded;
    }

    private void OnStageStarted(StageStartedEvent evt)
    {
        // Covers a stage event that arrives before OnSceneLoaded has found the container; the
        // warning is logged even when this lookup succeeds.
        if (_environmentContainer == null)
        {
            Debug.LogWarning($"[EnvironmentManager] Environment container not assigned yet. Waiting for scene load.");
            // Try to find it again in case the scene was loaded after EnvironmentManager is enabled
            GameObject foundContainer = GameObject.Find(_containerName);
            if (foundContainer != null)
            {
                _environmentContainer = foundContainer.transform;
            }
            if (_environmentContainer == null)
            {
                return;
            }
        }

        if (evt.StageNumber > 1)
        {
            // Later stages get an animated transition
            TransitionEnvironment(evt.Config).Forget();
        }
        else
        {
            // The first stage swaps instantly
            SwapEnvironmentImmediate(evt.Config);
        }
    }

    // --- SCENE MANAGEMENT ---

    private void OnSceneLoaded(Scene scene, LoadSceneMode mode)
    {
        // Only the Game scene holds the environment
        if (scene.name == "Game")
        {
            // Find the environment container in the newly loaded scene
            GameObject container = GameObject.Find(_containerName);
            if (container != null)
            {
                _environmentContainer = container.transform;
                Debug.Log($"[EnvironmentManager] Found environment container '{_containerName}' in scene '{scene.name}'");
                return;
            }

            Debug.LogError($"[EnvironmentManager] Environment container '{_containerName}' not found in scene '{scene.name}'");
        }
    }
    
    private void SwapEnvironmentImmediate(StageConfig config)
    {
        if (_environmentContainer == null) return;

        // Destroy is deferred to the end of the frame, so old children exist alongside the new
        // instance until then.
        for (int i = _environmentContainer.childCount - 1; i >= 0; i--)
        {
            Transform child = _environmentContainer.GetChild(i);
            if (child != null) Destroy(child.gameObject);
        }

        if (config != null && config.environmentPrefab != null)
        {
            Instantiate(config.environmentPrefab, _environmentContainer);
        }
    }

    public async UniTask TransitionEnvironment(StageConfig newStageConfig)
    {
        // Without the container nothing happens here, not even the swap.
        if (_environmentContainer == null) return;

        // --- 1. PREP (Camera Zoom) ---
        var cam = Camera.main;
        if (cam == null || _backgroundFadeImage == null)
        {
            // Without a main camera or the fade image, the swap happens with no fade.
            SwapEnvironmentImmediate(newStageConfig);
            return;
        }

        float startZoom = cam.orthographicSize;

        var seq = DOTween.Sequence();

        // 2.1 Фон заливается черным
        seq.Append(_backgroundFadeImage.DOFade(1f, 0.5f));
        // Zooms out to 1.5 times and back, e.g. size 5 to 7.5 over 0.5 s, then to 5 over 0.8 s;
        // 1.3 s in total.
        seq.Join(cam.DOOrthoSize(startZoom * 1.5f, 0.5f));

        // Действие происходит в пике абсолютной тьмы
        seq.AppendCallback(() =>
        {
            // Очищаем в фоне (текущий уровень темный, игрок не видит)
            for (int i = _environmentContainer.childCount - 1; i >= 0; i--)
            {
                Transform child = _environmentContainer.GetChild(i);
                if (child != null) Destroy(child.gameObject);
            }

            // Создаем новое (оно рендерится мгновенно, но экран заблокирован чернотой)
            if (newStageConfig != null && newStageConfig.environmentPrefab != null)
            {
                Instantiate(newStageConfig.environmentPrefab, _environmentContainer);
            }
        });
        
        // 2.2. Фон плавно исчезает и выносит экран нового уровня в свет
        seq.Append(_backgroundFadeImage.DOFade(0f, 0.8f));
        seq.Join(cam.DOOrthoSize(startZoom, 0.8f));

        // Completes when the sequence finishes; OnStageStarted does not await it.
        var tcs = new TaskCompletionSource<bool>();
        seq.OnComplete(() => tcs.TrySetResult(true));

        seq.Play();
        await tcs.Task;
    }
}
