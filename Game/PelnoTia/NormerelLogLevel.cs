/*
 * Implicit values 0, 1 and 2, so the default is ErrorsOnly.
 */
namespace PelnoTia
{
    public enum NormerelLogLevel
    {
        ErrorsOnly,
        Informational,
        Full,
    }
}
