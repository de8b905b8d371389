// Stand-in for CryptSharp.Crypter: Crypter.Blowfish.Crypt(key, salt) hands the bcrypt work on to BCrypt.Net-Next.
namespace CryptSharp
{
    public abstract class Crypter
    {
        public static BlowfishCrypter Blowfish { get; } = new BlowfishCrypter();
        public abstract string Crypt(string key, string salt);
    }

    public class BlowfishCrypter : Crypter
    {
        public override string Crypt(string key, string salt) => BCrypt.Net.BCrypt.HashPassword(key, salt);
    }
}
