using System.Security.Cryptography;
using System.Text;

/// <summary>
/// Turns a password into the form sent to the server: the hex SHA-256 of its UTF-8 bytes,
/// hashed again as many more times as rounds says.
/// </summary>
public static class Security
{
    public static string ManglePassword(string password, int rounds)
    {
        string mangled = Hash(password);
        for (int i = 0; i < rounds; i++)
        {
            mangled = Hash(mangled);
        }
        return mangled;
    }

    private static string Hash(string text)
    {
        byte[] hash = SHA256.HashData(Encoding.UTF8.GetBytes(text));
        StringBuilder sb = new StringBuilder(hash.Length * 2);
        foreach (byte b in hash)
        {
            sb.Append(b.ToString("x2"));
        }
        return sb.ToString();
    }
}
