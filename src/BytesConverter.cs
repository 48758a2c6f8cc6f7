/*
 * Converts byte arrays to lowercase hexadecimal strings and back, two characters per byte.
 */
using UnityEngine;

using System;
using System.Text;

public class BytesConverter : MonoBehaviour {

    public static string ToHexString(byte [] bytes)
    {
        StringBuilder stb = new StringBuilder(bytes.Length * 2);

        foreach (byte bitem in bytes)
        {
            // Pads values below 0x10 so every byte takes two characters: 0x0A becomes "0a", not
            // "a".
            if (bitem < 0x10)
                stb.Append('0');
            stb.Append(Convert.ToString(bitem, 16));
        }
        return stb.ToString();
    }

    // 16進数文字列→バイト配列
    public static byte[] FromHexString(string str)
    {
        // Integer division means a trailing odd character is not read.
        int bytesLength = str.Length / 2;
        byte[] bytes = new byte[bytesLength];
        int i = 0;
        for (int j = 0; j < bytesLength; j++)
        {
            byte c0 = (byte)str[i];
            byte c1 = (byte)str[i+1];
            // Maps a hex character to its value: '1' minus '0' gives 1 and 'F' minus ('A' - 10)
            // gives 15, so "1F" becomes 0x1F; upper and lower case both work.
            c0 -= (byte)((c0 >= 'a') ? ('a' - 10) : ((c0 >= 'A') ? ('A' - 10) : '0'));
            c1 -= (byte)((c1 >= 'a') ? ('a' - 10) : ((c1 >= 'A') ? ('A' - 10) : '0'));
            bytes[j] = (byte)((c0 << 4) | (c1));
            i += 2;
        }

        return bytes;
    }
}
