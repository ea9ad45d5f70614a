// Part of the Android platform stand-in (Platform.cs, Photos): the attribute by which the runtime lets the photo
// file made at run time override a reader that MAUI keeps internal. The runtime knows it by its name.
namespace System.Runtime.CompilerServices;

[AttributeUsage(AttributeTargets.Assembly, AllowMultiple = true)]
sealed class IgnoresAccessChecksToAttribute : Attribute
{
    public IgnoresAccessChecksToAttribute(string assemblyName) { }
}
