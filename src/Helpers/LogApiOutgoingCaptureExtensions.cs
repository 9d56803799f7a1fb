/*
 * Adds a message handler to an HttpClient pipeline that captures outgoing requests for Log API. A
 * function supplied by the caller builds the context for each request.
 */
using IXTEREN.Logs.Interfaces;
using IXTEREN.Logs.Models;
using IXTEREN.Logs.Services;
using Microsoft.Extensions.DependencyInjection;
using System;
using System.Net.Http;

namespace IXTEREN.ApiCommons.Helpers;

public static class LogApiOutgoingCaptureExtensions
{
    public static IHttpClientBuilder AddLogApiOutgoingCapture(
        this IHttpClientBuilder builder,
        Func<IServiceProvider, HttpRequestMessage, LogApiOutgoingRequestContext> contextResolver)
    {
        ArgumentNullException.ThrowIfNull(builder);
        ArgumentNullException.ThrowIfNull(contextResolver);

        // The handler is built from the client's service provider. Resolving the rule state
        // provider and the event queue there throws if either is unregistered. The closure binds
        // that provider so the resolver receives it for every request.
        return builder.AddHttpMessageHandler(serviceProvider => new LogApiOutgoingCaptureHandler(
            serviceProvider.GetRequiredService<ILogApiRuleStateProvider>(),
            serviceProvider.GetRequiredService<ILogApiEventQueue>(),
            request => contextResolver(serviceProvider, request)));
    }
}
