// Stand-in for the Ilumisoft Graphics Control package: src only names its namespace (CursorController's
// `using`), nothing of it is called; a namespace needs a type to exist for `using`.
namespace Ilumisoft.GraphicsControl
{
    internal static class Placeholder { }
}
