/*
 * Defines three synchronization modes with the fixed integer values zero to two.
 */
namespace barracudalib
{
    public enum SyncMode
    {
        Never=0,
        Older=1,
        Always=2
    }
}
