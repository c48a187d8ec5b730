/*
 * Holds two public strings, Name and Data, with no behaviour of its own.
 */
namespace Storage
{
    public class SaveFile
    {
        public string Name;
        public string Data;
    }
}
