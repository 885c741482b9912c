/*
 * Static shortcut that hands a JSON string to JSONNode.Parse and returns the node it produces.
 */
namespace SimpleJSON
{
    public static class JSON
    {
        public static JSONNode Parse(string aJSON)
        {
            return JSONNode.Parse(aJSON);
        }
    }
}
