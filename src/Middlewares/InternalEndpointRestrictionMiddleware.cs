/*
 * Only lets a request reach the rest of the pipeline when its endpoint carries
 * IAllowExternalAccessMetadata or the caller connects from a loopback address. Any other request
 * is logged with its connection and request details and answered with 404, and the next middleware
 * is never invoked. The log records only whether an X-Api-Key header was sent, not its value.
 */
using System.Net;

using IXTEREN.ApiCommons.Interfaces;

using Microsoft.AspNetCore.Http;
using Microsoft.Extensions.Logging;

namespace IXTEREN.ApiCommons.Middlewares
{
    public sealed class InternalEndpointRestrictionMiddleware
    {
        private readonly RequestDelegate _next;
        private readonly ILogger<InternalEndpointRestrictionMiddleware> _logger;

        public InternalEndpointRestrictionMiddleware(
            RequestDelegate next,
            ILogger<InternalEndpointRestrictionMiddleware> logger)
        {
            _next = next;
            _logger = logger;
        }

        public async Task InvokeAsync(HttpContext context)
        {
            var endpoint = context.GetEndpoint();

            // Despite the variable name, this is true when the endpoint carries the
            // external-access marker, which lets remote callers through.
            var isInternalEndpoint = endpoint?.Metadata.GetMetadata<IAllowExternalAccessMetadata>() != null;
            var remoteIpAddress = context.Connection.RemoteIpAddress;

            if (isInternalEndpoint || IsLoopback(remoteIpAddress))
            {
                await _next.Invoke(context);
                return;
            }

            _logger.LogWarning(
                "Acesso externo bloqueado. Method={Method}; Path={Path}; Remote={RemoteIpAddress}:{RemotePort}; Local={LocalIpAddress}:{LocalPort}; Host={Host}; Protocol={Protocol}; UserAgent={UserAgent}; ApiKeyPresent={ApiKeyPresent}; TraceIdentifier={TraceIdentifier}",
                context.Request.Method,
                context.Request.Path,
                remoteIpAddress,
                context.Connection.RemotePort,
                context.Connection.LocalIpAddress,
                context.Connection.LocalPort,
                context.Request.Host,
                context.Request.Protocol,
                context.Request.Headers.UserAgent.ToString(),
                context.Request.Headers.ContainsKey("X-Api-Key"),
                context.TraceIdentifier);

            // Setting only the status code ends the request here, because the next delegate is not
            // called.
            context.Response.StatusCode = StatusCodes.Status404NotFound;
        }

        /// <summary>
        /// A null address counts as non-loopback, so a request without a known remote address is
        /// blocked unless its endpoint has the marker.
        /// </summary>
        internal static bool IsLoopback(IPAddress? remoteIpAddress)
        {
            if (remoteIpAddress == null)
            {
                return false;
            }

            if (remoteIpAddress.IsIPv4MappedToIPv6)
            {
                remoteIpAddress = remoteIpAddress.MapToIPv4();
            }

            return IPAddress.IsLoopback(remoteIpAddress);
        }
    }
}
