namespace DSARestService.ClientModels
{
    /// <summary>
    /// Whether this DSA is the newest version; when it is not, the relative URL of the newest
    /// installer (null when it is).
    /// </summary>
    public class IsLatestResult
    {
        public bool IsLatest { get; set; }

        public string Url { get; set; }
    }
}
