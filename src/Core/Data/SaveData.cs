namespace Core.Data
{
    /// <summary>
    /// Everything written to the save file.
    /// </summary>
    [System.Serializable]
    public class SaveData
    {
        public GameplayData Gameplay = new GameplayData();
    }
}
