/// <summary>
/// Extension method that reads a BinaryReader string, returning null instead of an empty string.
/// </summary>
internal static class ResumeSerializer
{
    public static string TryReadString(this System.IO.BinaryReader br)
    {
        string value = br.ReadString();

        return value == string.Empty ? null : value;
    }
}
