/*
 * Global holder of DbCrud's dependencies; Current must be set before DbCrud is first used.
 */
namespace Starcounter.BluestarFFI
{
    public static class StaticCrudDependencies
    {
        public static IStaticCrudDependencies Current { get; set; }
    }
}
