namespace Core.Upgrades
{
    /// <summary>
    /// The upgrade manager under its older name: Instance is the Gameplay.Upgrades one, so both
    /// names read the same levels.
    /// </summary>
    public static class UpgradeManager
    {
        public static global::Gameplay.Upgrades.UpgradeManager Instance => global::Gameplay.Upgrades.UpgradeManager.Instance;
    }
}
