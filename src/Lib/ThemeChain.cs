/*
 * Holds the base URI that GetDirAw joins with FileBlob.php.
 */
namespace ThemeChain
{
    public class ThemeBase
    {
        public static string AppUri;
    }
}
