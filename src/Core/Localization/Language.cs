namespace Core.Localization
{
    /// <summary>
    /// Languages of the localization table; each name is a column header in it.
    /// </summary>
    public enum Language
    {
        English,
        Russian
    }
}
