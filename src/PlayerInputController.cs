using Core;
using Gameplay.Upgrades;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.InputSystem;

public class PlayerInputController : MonoBehaviour
{
    [SerializeField] private Camera mainCamera;
    [SerializeField] private GameConfig config;

    private void Update()
    {
        // Block actions if a UI window (Shop, Upgrade) is open
        if (UI.UnifiedUIController.IsGameplayBlocked)
        {
            return;
        }

        // 1. Block Input if cursor is over UI
        if (EventSystem.current != null && EventSystem.current.IsPointerOverGameObject())
        {
            return;
        }

        // New Input System requires Null Check because the device may be disconnected
        if (Mouse.current == null) return;

        // Left Click - Attack
        if (Mouse.current.leftButton.wasPressedThisFrame)
        {
            HandleInput(false);
        }
        // Right Click - Expand (new colony)
        else if (Mouse.current.rightButton.wasPressedThisFrame)
        {
            HandleInput(true);
        }
    }

    private void HandleInput(bool isExpanding)
    {
        int cost;
        if (isExpanding)
        {
            cost = UpgradeManager.Instance != null ? 
                UpgradeManager.Instance.GetNextColonyCost() : 
                config.newColonyBaseCost;
        }
        else
        {
            cost = config.tentacleCost;
        }

        // 1. Warning about lack of resources BEFORE raycast and target checking
        if (!BiomassManager.Instance.HasEnough(cost))
        {
            // Called only for its warning side effects, since HasEnough already said it will fail.
            BiomassManager.Instance.TrySpendBiomass(cost); // Call to initiate Console Error and sound warning
            return;
        }

        var screenPos = Mouse.current.position.ReadValue();
        Vector2 targetPos = mainCamera.ScreenToWorldPoint(screenPos);

        // 2. Check colony spacing
        if (isExpanding && !CanBuildAt(targetPos))
        {
            Debug.Log("Место занято!");
            return;
        }

        // Find nearest colony for dispatch
        var sourceColony = ColonyManager.Instance.GetNearestColony(targetPos);

        if (sourceColony != null)
        {
            // full check and deduce inside TrySpendBiomass
            if (BiomassManager.Instance.TrySpendBiomass(cost))
            {
                sourceColony.LaunchTentacle(targetPos, isExpanding);
            }
        }
    }

    private bool CanBuildAt(Vector2 position)
    {
        // Check if there are obstructions (colonies) within minColonySpacing
        return Physics2D.OverlapCircle(position, config.minColonySpacing, config.obstructionLayer) == null;
    }

    /// <summary>
    /// Editor-only preview of the spacing radius at the cursor. It uses Camera.main, not
    /// mainCamera.
    /// </summary>
    private void OnDrawGizmos()
    {
        if (config == null || Camera.main == null) return;
        if (Mouse.current == null) return;

        var screenPos = Mouse.current.position.ReadValue();
        Vector2 targetPos = Camera.main.ScreenToWorldPoint(screenPos);

        Gizmos.color = Color.yellow;
        Gizmos.DrawWireSphere(targetPos, config.minColonySpacing);
    }
}
