/*
 * Contract with one parameterless Emit call; any result comes only through side effects.
 */
namespace Starcounter.Database.Binding.Abstractions
{
    internal interface IIlCodeEmitter
    {
        void Emit();
    }

}
