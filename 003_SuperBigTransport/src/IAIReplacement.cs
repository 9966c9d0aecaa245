/*
 * Lets a replacement AI take its settings from the AI it replaces.
 */
namespace SuperBigTransport
{
    internal interface IAIReplacement<in T>
    {
        void CopyFrom(T ai);
    }
}
