// Stand-in for the older ASCOM Platform's ASCOM.Helper Profile (a COM class there), over the same
// store as ASCOM.Utilities.Profile.
namespace ASCOM.Helper
{
    public interface Profile
    {
        string DeviceTypeV { get; set; }
        void Register(string driverId, string description);
        void Unregister(string driverId);
    }

    public class ProfileClass : Profile
    {
        readonly Utilities.Profile Store = new Utilities.Profile();

        public string DeviceTypeV
        {
            get { return Store.DeviceType; }
            set { Store.DeviceType = value; }
        }

        public void Register(string driverId, string description) { Store.Register(driverId, description); }

        public void Unregister(string driverId) { Store.Unregister(driverId); }
    }
}
