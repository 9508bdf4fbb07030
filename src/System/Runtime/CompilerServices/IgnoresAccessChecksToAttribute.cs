/*
 * Defines the repeatable assembly attribute that names another assembly whose access checks are
 * ignored.
 */
namespace System.Runtime.CompilerServices;

[AttributeUsage(AttributeTargets.Assembly, AllowMultiple = true)]
internal sealed class IgnoresAccessChecksToAttribute : Attribute
{
    public IgnoresAccessChecksToAttribute(string assemblyName) => AssemblyName = assemblyName;
    public string AssemblyName { get; }
}
