/*
 * Marks a class or method as allowed external access through the metadata interface it implements;
 * it has no members, so its presence is all that counts, and subclasses inherit it.
 */
using IXTEREN.ApiCommons.Interfaces;
using System;

namespace IXTEREN.ApiCommons.Attributes;

[AttributeUsage(
    AttributeTargets.Class | AttributeTargets.Method,
    AllowMultiple = false,
    Inherited = true)]
public sealed class AllowExternalAccessAttribute : Attribute,
    IAllowExternalAccessMetadata
{
}
