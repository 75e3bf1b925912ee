/*
 * Compares byte arrays by content: two nulls are equal, one null is not, otherwise lengths and
 * every byte must match.
 */
namespace MatchWords.Model;

static class ByteArrayComparer 
{
    public static bool Equals(byte[] a, byte[] b)
    {
        if (a == null || b == null)
            return (a == b);

        if (a.Length != b.Length) 
            return false;
        
        for (int i=0; i<a.Length; i++)
            if (a[i] != b[i])
                return false;
        
        return true;
    } 
}
