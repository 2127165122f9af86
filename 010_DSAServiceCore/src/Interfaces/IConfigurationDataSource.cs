namespace DSAServiceCore.Interfaces
{
    /// <summary>
    /// The configuration and catalog held by the DSA data.
    /// </summary>
    public interface IConfigurationDataSource
    {
        string GetRebarConfiguration();
    }
}
