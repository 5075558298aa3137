namespace UIComponents.HelperClasses
{
    /// <summary>
    /// What to do with a file whose facility is already linked.
    /// </summary>
    public enum DuplicateOption
    {
        Skip,
        Replace
    }
}
