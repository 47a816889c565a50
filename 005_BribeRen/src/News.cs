/*
 * A news entry's identifier and its date kept as text.
 */
namespace BribeRen
{
    public struct News
    {
        public int id;
        public string dateString;
    }
}
