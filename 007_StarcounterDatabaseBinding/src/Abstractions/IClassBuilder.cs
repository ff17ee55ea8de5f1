namespace Starcounter.Database.Binding.Abstractions
{
    /// <summary>
    /// Produces a type pending finalization.
    /// </summary>
    internal interface IClassBuilder
    {
        IBuiltClass Build();
    }
}
