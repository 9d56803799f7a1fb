/*
 * Registers the bearer handler as the default authentication scheme and sets the default
 * authorization policy to require a user authenticated by that scheme. When the flag is on, the
 * same policy also becomes the fallback, so endpoints with no authorization metadata demand
 * authentication too.
 */
using System.Security.Claims;
using Microsoft.AspNetCore.Authentication;
using Microsoft.AspNetCore.Authorization;
using Microsoft.Extensions.DependencyInjection;

namespace IXTEREN.ApiCommons.Authentication;

public static class IxterenAuthenticationExtensions
{
    public static IServiceCollection AddApiCommonsJwtAuthentication(
        this IServiceCollection services,
        bool requireAuthenticatedUserByDefault = true)
    {
        services
            .AddAuthentication(IxterenAuthenticationDefaults.AuthenticationScheme)
            .AddScheme<AuthenticationSchemeOptions, IxterenAuthenticationHandler>(
                IxterenAuthenticationDefaults.AuthenticationScheme,
                _ => { });

        services.AddAuthorization(options =>
        {
            options.DefaultPolicy = BuildAuthenticatedPolicy();

            if (requireAuthenticatedUserByDefault)
            {
                // Each call builds a new policy instance. With the fallback set, an endpoint must
                // be marked anonymous to skip authentication.
                options.FallbackPolicy = BuildAuthenticatedPolicy();
            }
        });

        return services;
    }

    private static AuthorizationPolicy BuildAuthenticatedPolicy()
    {
        return new AuthorizationPolicyBuilder()
            .AddAuthenticationSchemes(IxterenAuthenticationDefaults.AuthenticationScheme)
            .RequireAuthenticatedUser()
            .Build();
    }
}
