/*
 * Kinds of job output a link box can offer, matched by type name.
 */
namespace ZenviNo
{
    public enum DataType
    {
        HImage
    }
}
