/*
 * The installed client version and whether it is the latest.
 */
namespace DSARestService.ClientModels
{
    public class IsLatestResult
    {
        public string InstalledVersion { get; set; }
        public bool IsLatest { get; set; }
    }
}
