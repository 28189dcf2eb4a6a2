namespace Core.Localization
{
    /// <summary>
    /// Raised by LocalizationManager when the language changes, so texts redraw.
    /// </summary>
    public struct LanguageChangedEvent
    {
        public Language NewLanguage { get; }

        public LanguageChangedEvent(Language newLanguage)
        {
            NewLanguage = newLanguage;
        }
    }
}
