// STAND-IN. The code's hidden-string table: the ids are offsets into an encrypted resource that
// this repository does not have. Nothing is decoded; every id gives a neutral text naming it.
namespace ErrorMessages
{
    internal static class StringTable
    {
        internal static string Get(int id)
        {
            return "StringTable " + id;
        }
    }
}
