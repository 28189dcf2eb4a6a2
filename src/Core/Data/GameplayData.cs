namespace Core.Data
{
    [System.Serializable]
    public class GameplayData
    {
        public bool hasCompletedTutorial;
    }
}
