/*
 * Three spinner kinds as an enum, numbered Star 0, Dust 1 and Blade 2.
 */
namespace Celeste.Mod.Pelrelio
{
    public enum SpinnerType
    {
        Star,
        Dust,
        Blade
    }
}
