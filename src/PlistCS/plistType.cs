/*
 * Names the plist formats: automatic, binary and XML, numbered zero to two.
 */
namespace PlistCS
{
    public enum plistType
    {
        Auto = 0,
        Binary = 1,
        Xml = 2
    }
}
