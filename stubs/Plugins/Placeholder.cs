namespace Beebyte.Obfuscator { }
