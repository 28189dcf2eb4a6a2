using UnityEngine;
using Ilumisoft.GraphicsControl;

/// <summary>
/// Custom cursor: follows the mouse with smoothing, draws a tether to the nearest colony and tints
/// a placement ghost by the spacing test.
/// </summary>
[RequireComponent(typeof(LineRenderer))]
public class CursorController : MonoBehaviour
{
    // --- REFERENCES ---
    [Header("References")]
    [SerializeField] private GameConfig config;
    [SerializeField] private SpriteRenderer cursorSprite; // Прицел
    [SerializeField] private SpriteRenderer ghostSprite;  // Призрак конструктора

    // --- COLORS ---
    [Header("Ghost Colors (Placement)")]
    [SerializeField] private Color validBuildColor = new Color(0f, 1f, 0f, 0.5f); // Green
    [SerializeField] private Color invalidBuildColor = new Color(1f, 0f, 0f, 0.5f); // Red

    [Header("Line Colors (Range)")]
    [SerializeField] private Color tetherInRangeColor = new Color(1, 1, 1, 0.5f); // White
    [SerializeField] private Color tetherOutOfRangeColor = new Color(0.5f, 0.5f, 0.5f, 0.2f); // Faded

    // --- SETTINGS ---
    [Header("Settings")]
    [SerializeField] private float cursorSmoothTime = 0.05f; // Плавность прицела

    // --- INTERNAL ---
    private LineRenderer _lineRenderer;
    /// <summary>
    /// One slot is enough because CanBuildAt only asks whether any collider is present, not which.
    /// </summary>
    private readonly Collider2D[] _hitBuffer = new Collider2D[1]; // Чтобы не было GC
    private Camera _mainCamera;
    public static CursorController Instance { get; private set; }

    private Vector2 _currentVelocity;
    private Vector2 _currentPos;
    private bool _isUiMode;

    void Awake()
    {
        // Singleton: a second instance destroys its own GameObject and leaves Instance untouched.
        if (Instance != null && Instance != this)
        {
            Destroy(gameObject);
            return;
        }
        Instance = this;

        _lineRenderer = GetComponent<LineRenderer>();
        _mainCamera = Camera.main;

        // Проверки безопасности, чтобы ты не тратил время на дебаг из-за пустых полей
        if (config == null) Debug.LogError("CursorController: Не назначен GameConfig!");
        if (cursorSprite == null) Debug.LogError("CursorController: Не назначен Sprite прицела!");
        if (ghostSprite == null) Debug.LogError("CursorController: Не назначен Sprite призрака!");

        // Прячем курсор мыши
        Cursor.visible = false;

        // Настраиваем LineRenderer
        _lineRenderer.positionCount = 2;
        _lineRenderer.useWorldSpace = true;
    }

    void Update()
    {
        // Camera.main is cached once in Awake; without a mouse or that camera the cursor stays
        // where it is.
        if (UnityEngine.InputSystem.Mouse.current == null || _mainCamera == null) return;

        Vector2 mouseScreen = UnityEngine.InputSystem.Mouse.current.position.ReadValue();
        Vector3 worldPos3 = _mainCamera.ScreenToWorldPoint(mouseScreen);
        Vector2 targetPosition = new Vector2(worldPos3.x, worldPos3.y);

        // Unscaled delta time keeps the cursor moving while timeScale is 0, such as during a
        // pause.
        _currentPos = Vector2.SmoothDamp(
            _currentPos,
            targetPosition,
            ref _currentVelocity,
            cursorSmoothTime,
            Mathf.Infinity,
            Time.unscaledDeltaTime
        );

        Vector3 smoothedPos = new Vector3(_currentPos.x, _currentPos.y, 0f);
        transform.position = smoothedPos;

        UpdateVisuals(_currentPos);
    }

    // --- ОБНОВЛЕНИЕ ВИЗУАЛА ---
    void UpdateVisuals(Vector2 mousePos)
    {
        // 1. Check Nest Existence (in UI mode the tether and ghost stay hidden)
        if (ColonyManager.Instance == null || _isUiMode)
        {
            return;
        }

        // 2. Find Nearest Colony (The server/core)
        Colony nearestColony = ColonyManager.Instance.GetNearestColony(mousePos);

        // 3. Case: No Nest -> Can't Build
        if (nearestColony == null)
        {
            if (_lineRenderer != null) _lineRenderer.enabled = false;
            if (ghostSprite != null) ghostSprite.enabled = false;
            return;
        }

        // Enable visuals
        if (_lineRenderer != null) _lineRenderer.enabled = true;
        if (ghostSprite != null) ghostSprite.enabled = true;

        // 4. Update Line Positions
        _lineRenderer.SetPosition(0, nearestColony.transform.position);
        // Both the tether end and the tests use the smoothed position, not the raw mouse point.
        _lineRenderer.SetPosition(1, transform.position);

        // 5. Color Line Based on Range (White vs Faded)
        float dist = Vector2.Distance(nearestColony.transform.position, mousePos);
        float maxRange = config.expandDistanceLimit;

        if (dist > maxRange)
        {
            _lineRenderer.startColor = tetherOutOfRangeColor;
            _lineRenderer.endColor = tetherOutOfRangeColor;
        }
        else
        {
            _lineRenderer.startColor = tetherInRangeColor;
            _lineRenderer.endColor = tetherInRangeColor;
        }

        // 6. Color Ghost Based on Validity (Overlap Check)
        if (CanBuildAt(mousePos))
        {
            ghostSprite.color = validBuildColor; // Green
            
            // "Дышащий" призрак
            float pulse = 1.0f + Mathf.Sin(Time.time * 10f) * 0.05f;
            ghostSprite.transform.localScale = Vector3.one * pulse;
        }
        else
        {
            ghostSprite.color = invalidBuildColor; // Red
            ghostSprite.transform.localScale = Vector3.one;
        }
    }

    // --- ЛОГИКА ПРОВЕРКИ ---

    bool CanBuildAt(Vector2 position)
    {
        // Without config there is no radius or layer mask, so placement reads as invalid.
        if (config == null) return false;

        // Check for obstructions (Walls, other structures)
        int hitCount = Physics2D.OverlapCircleNonAlloc(
            position,
            config.minColonySpacing,
            _hitBuffer,
            config.obstructionLayer
        );

        // If we found 0 colliders, the area is free.
        return hitCount == 0;
    }

    // --- ЖИЗНЕННЫЙ ЦИКЛ ---

    void OnDestroy()
    {
        // Возвращаем системный курсор, чтобы в UI можно было кликать
        Cursor.visible = true;
        // Only the live singleton clears Instance, so destroying a duplicate does not unset it.
        if (Instance == this) Instance = null;
    }

    public void SetUiMode(bool isUi)
    {
        // При входе в UI показываем системный курсор, прячем призраков
        _isUiMode = isUi;
        if (_lineRenderer != null) _lineRenderer.enabled = !isUi;
        if (ghostSprite != null) ghostSprite.enabled = !isUi;
        
        // Делаем так, чтобы системный курсор был виден ТОЛЬКО в UI-режиме
        Cursor.visible = isUi;
    }
}
