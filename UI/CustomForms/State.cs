namespace UI.CustomForms
{
    /// <summary>
    /// Which of the bar's windows are open.
    /// </summary>
    public class State
    {
        public bool resultsActive;
        public bool completionActive;
    }
}
