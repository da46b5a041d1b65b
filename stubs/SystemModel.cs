// Stands in for the host program's system model.
namespace BrimerelFisher.Xcalibur.Service.Contract
{
    public interface ISystemModel
    {
        ClientFeatures ClientFeatures { get; }
    }

    public class ClientFeatures
    {
        public bool EnableXAppStoreAutoUpdate { get; set; }
    }

    public class SystemModel : ISystemModel
    {
        public ClientFeatures ClientFeatures { get; } = new ClientFeatures();
    }
}
