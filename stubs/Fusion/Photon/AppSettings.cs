// Stand-in for Photon Fusion AppSettings, FusionAppSettings and PhotonAppSettings (Fusion.Photon.Realtime): the connection settings; FixedRegion picks the LocalCloud region.
namespace Fusion.Photon.Realtime
{
    public class AppSettings
    {
        public string FixedRegion;
        public bool UseNameServer = true;
    }

    public class FusionAppSettings : AppSettings
    {
        public FusionAppSettings GetCopy() => (FusionAppSettings)MemberwiseClone();
    }

    public class PhotonAppSettings
    {
        public static PhotonAppSettings Global { get; } = new PhotonAppSettings();

        public FusionAppSettings AppSettings = new FusionAppSettings();
    }
}
