// Stand-in for the Beebyte Obfuscator attributes (outside plug-in): marks that tell the obfuscator
// which names to leave alone. Nothing obfuscates here, so they only have to exist.
using System;

namespace Beebyte.Obfuscator
{
    public class SkipAttribute : Attribute
    {
    }

    public class SkipRenameAttribute : Attribute
    {
    }
}
