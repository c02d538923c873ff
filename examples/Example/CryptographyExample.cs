/*
 * Seals a UTF-8 message with an AES/HMAC-SHA256 box keyed from a shared pre-key, prints the sealed
 * bytes in hex, and opens them back into text.
 */
using System;
using System.Text;
using Zaldaren.Security.Cryptography;

internal static class CryptographyExample
{
    internal static void Run()
    {
        byte[] message = Encoding.UTF8.GetBytes("Attack at dawn, bring snacks.");
        using var box = SymmetricBox.Create("AES/HMACSHA256");
        box.SetPreKey(Encoding.UTF8.GetBytes("shared secret"));
        box.IV = new byte[box.IVLength];

        // The sealed buffer is AuthenticationTagLength bytes longer than the message, to hold the
        // tag.
        byte[] sealedMsg = new byte[message.Length + box.AuthenticationTagLength];
        box.Seal(sealedMsg, message);
        Console.WriteLine("Sealed: " + Convert.ToHexString(sealedMsg));

        byte[] opened = new byte[message.Length];
        box.Open(opened, sealedMsg);
        Console.WriteLine("Opened: " + Encoding.UTF8.GetString(opened));
    }
}
