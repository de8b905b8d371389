// Stand-in for Photon Fusion AuthenticationValues (Fusion.Photon.Realtime): user id and custom-auth parameters that LocalCloud.Authenticate may check.
namespace Fusion.Photon.Realtime
{
    public class AuthenticationValues
    {
        public string UserId { get; set; }
        public string AuthGetParameters { get; set; }

        public AuthenticationValues() { }

        public virtual void AddAuthParameter(string key, string value)
        {
            string pair = System.Uri.EscapeDataString(key) + "=" + System.Uri.EscapeDataString(value);
            AuthGetParameters = string.IsNullOrEmpty(AuthGetParameters) ? pair : AuthGetParameters + "&" + pair;
        }

        public override string ToString() => $"AuthenticationValues UserId: {UserId}, GetParameters: {AuthGetParameters}";
    }
}
