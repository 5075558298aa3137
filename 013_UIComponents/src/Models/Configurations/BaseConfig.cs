namespace UIComponents.Models.Configurations
{
    /// <summary>
    /// Common base of the JSON configurations.
    /// </summary>
    public class BaseConfig
    {
    }
}
