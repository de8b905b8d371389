// Stand-in for Photon Fusion AppSettings, FusionAppSettings and PhotonAppSettings (Fusion.Photon.Realtime): the connection settings; FixedRegion picks the LocalCloud region.
namespace Fusion.Photon.Realtime
{
    public class AppSettings
    {
        public string AppIdFusion;
        public string AppVersion;
        public string FixedRegion;
        public bool UseNameServer = true;

        public AppSettings GetCopy() => (AppSettings)MemberwiseClone();
    }

    public class FusionAppSettings : AppSettings
    {
        public new FusionAppSettings GetCopy() => (FusionAppSettings)MemberwiseClone();
    }

    public class PhotonAppSettings
    {
        public static PhotonAppSettings Global { get; } = new PhotonAppSettings();

        public FusionAppSettings AppSettings = new FusionAppSettings();
    }
}
