/*
 * A flags enum in which ipBoth equals ipLeft combined with ipRight.
 */
using System;

namespace ElbeRen.Geometry.Clipper
{
    [Flags]
    internal enum Protects { ipNone = 0, ipLeft = 1, ipRight = 2, ipBoth = 3 };
}
