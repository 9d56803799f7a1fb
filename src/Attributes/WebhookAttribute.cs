/*
 * Marks a class or method as a webhook; it also implements the external-access metadata interface,
 * so this one attribute carries both markers.
 */
using IXTEREN.ApiCommons.Interfaces;
using System;

namespace IXTEREN.ApiCommons.Attributes;

[AttributeUsage(
    AttributeTargets.Class | AttributeTargets.Method,
    AllowMultiple = false,
    Inherited = true)]
public sealed class WebhookAttribute : Attribute,
    IWebhookMetadata,
    IAllowExternalAccessMetadata
{
}
