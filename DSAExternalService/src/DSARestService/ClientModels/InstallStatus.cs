/*
 * Filled by InstallProgress; Status is the core install status cast to int.
 */
namespace DSARestService.ClientModels
{
    public class InstallStatus
    {
        public uint Id { get; set; }

        public int Status { get; set; }
    }
}
