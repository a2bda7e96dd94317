/*
 * Four stop kinds as an enum, numbered from None as 0 to Unchanged as 3.
 */
namespace Celeste.Mod.Pelrelio
{
    public enum StopType
    {
        None,
        Blue,
        Green,
        Unchanged
    }
}
