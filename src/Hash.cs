/*
 * SHA-256 of a string's UTF-8 bytes, as 64 uppercase hex characters.
 */
using System.Security.Cryptography;
using System.Text;

public static class Hash
{
    public static string GetHashString(string inputString)
    {
        StringBuilder sb = new StringBuilder();
        foreach (byte b in SHA256.HashData(Encoding.UTF8.GetBytes(inputString)))
        {
            // X2 writes each of the 32 bytes as two uppercase hex digits.
            sb.Append(b.ToString("X2"));
        }
        return sb.ToString();
    }
}
