/*
 * Registers Swagger generation and the Swagger UI outside production, and adds RouteHandlerBuilder
 * helpers that declare the status codes and error payloads an endpoint may return.
 * AddSwaggerServices must run before UseSwaggerEndpoints, because it stores the title, version and
 * namespace in static fields that the UI endpoint and the default XML path read later. In
 * production both setup methods return at once, so neither the document nor the UI exists there.
 * The Produces helpers still attach their metadata in production.
 */
using Microsoft.AspNetCore.Builder;
using Microsoft.Extensions.Hosting;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;
using IXTEREN.ApiCommons.OpenApi;
using System.Text.Json.Serialization;
using Microsoft.OpenApi.Models;
using Microsoft.AspNetCore.Http.Json;
using Microsoft.AspNetCore.Mvc;
using IXTEREN.Padrao.Modelos;
using IXTEREN.ApiCommons.Models.Response;

using Microsoft.AspNetCore.Http;


namespace IXTEREN.ApiCommons.Services;


public static class SwaggerService
{
    /// <summary>
    /// Static state shared by both setup methods. It stays empty until AddSwaggerServices runs
    /// outside production, so one title and version serve the whole process.
    /// </summary>
    private static string _apiTitle = "";
    private static string _apiVersion = "";
    private static string _apiNamespace = "";
    private static readonly NLog.Logger _logger = NLog.LogManager.GetCurrentClassLogger();

    public static void AddSwaggerServices(this WebApplicationBuilder builder,
                                          string apiTitle,
                                          string apiNamespace,
                                          bool addProdutoHeaderParameter = true,
                                          string apiVersion = "v1",
                                          string xmlDocumentationPath = "",
                                          bool addJwtBearerAuth = false,
                                          bool requireJwtAuthByDefault = true)
    {
        if (builder.Environment.IsProduction())
        {
            return;
        }

        _apiTitle = apiTitle;
        _apiVersion = apiVersion;
        // Must be set before GetDefaultXmlDocPath runs, since that method builds the file name
        // from this field.
        _apiNamespace = apiNamespace;

        if (string.IsNullOrWhiteSpace(xmlDocumentationPath))
        {
            xmlDocumentationPath = GetDefaultXmlDocPath();
        }

        // Both registrations are needed because minimal API endpoints and MVC controllers read
        // separate JSON options; each gets a converter that writes enums as strings.
        builder.Services.ConfigureHttpJsonOptions(options =>
        {
            options.SerializerOptions.Converters.Add(new JsonStringEnumConverter());
        });

        builder.Services.Configure<Microsoft.AspNetCore.Mvc.JsonOptions>(options =>
        {
            options.JsonSerializerOptions.Converters.Add(new JsonStringEnumConverter());
        });

        builder.Services.AddEndpointsApiExplorer();

        builder.Services.AddSwaggerGen(c =>
        {
            c.SwaggerDoc(apiVersion, new OpenApiInfo { Title = apiTitle, Version = apiVersion });
            c.UseAllOfToExtendReferenceSchemas();
            c.SupportNonNullableReferenceTypes();

            if (addProdutoHeaderParameter)
            {
                c.OperationFilter<SistemaOrigemHeaderParameter>();
            }
            c.UseInlineDefinitionsForEnums();
            // Always registered. It adds its header only when an API key is configured, and its
            // IApiSettings dependency comes from the service container.
            c.OperationFilter<XApiKeyHeaderParameter>();
            c.SchemaFilter<EnumSchemaFilter>();
            c.EnableAnnotations();

            // A missing XML file is skipped, so the document simply lacks summaries and startup
            // does not fail.
            if (File.Exists(xmlDocumentationPath))
            {
                c.IncludeXmlComments(xmlDocumentationPath);
            }



            if (addJwtBearerAuth)
            {
                // The key Bearer must match the reference Id used below and in
                // JwtAuthorizeOperationFilter. A mismatch leaves operations pointing at an
                // undefined scheme.
                c.AddSecurityDefinition("Bearer", new()
                {
                    Name = "Authorization",
                    Type = SecuritySchemeType.ApiKey,
                    Scheme = "bearer",
                    BearerFormat = "JWT",
                    In = ParameterLocation.Header,
                    Description = "Insira o token JWT desta forma: Bearer {seu token}",
                });

                // With the default of true, every operation demands the token. With false, only
                // endpoints that carry authorize metadata without allow-anonymous get the
                // requirement and the 401 and 403 responses.
                if (requireJwtAuthByDefault)
                {
                    // Isso impactará em todos endpoints de forma global
                    c.AddSecurityRequirement(new()
                    {
                        {
                            new()
                            {
                                Reference = new OpenApiReference
                                {
                                    Type = ReferenceType.SecurityScheme,
                                    Id = "Bearer",
                                },
                            },
                            Array.Empty<string>()
                        },
                    });
                }
                else
                {
                    // Não afeta nada a não ser quando o método é adicionado o AuthorizeAttribute
                    c.OperationFilter<JwtAuthorizeOperationFilter>();
                }
            }

        });
    }

    public static void UseSwaggerEndpoints(this WebApplication app)
    {
        if (app.Environment.IsProduction())
        {
            return;
        }

        app.UseSwagger();

        app.UseSwaggerUI(c =>
        {
            // The path is relative to the UI page, so with version v1 it resolves to
            // v1/swagger.json under the Swagger UI route. If AddSwaggerServices did not run, the
            // title and version are empty.
            c.SwaggerEndpoint($"{_apiVersion}/swagger.json", $"{_apiTitle} - {_apiVersion}");
        });

        // Registered after the Swagger middleware. A request to the root path gets a redirect to
        // /swagger and stops here, while every other path continues down the pipeline.
        app.Use(async (context, next) =>
        {
            var loggerFactory = context.RequestServices.GetRequiredService<ILoggerFactory>();
            var logger = loggerFactory.CreateLogger("SwaggerExtensions");
            if (context.Request.Path == "/")
            {
                logger.LogInformation("Redirecting home to Swagger.");
                context.Response.Redirect("/swagger");
                return;
            }
            await next.Invoke(context);
        });
    }


    public static RouteHandlerBuilder ProducesErrorHandling(this RouteHandlerBuilder builder, bool externalUse)
    {
        // External callers get the smaller set of four codes with ErrorResponse bodies. Internal
        // callers get nine codes with OutputErrorApi bodies.
        if (externalUse)
        {
            return builder.ProducesExternalErrorHandlingStatusCodes();
        }

        return builder.ProducesDefaultErrorHandlingStatusCodes();
    }

    public static RouteHandlerBuilder ProducesExternalErrorHandlingStatusCodes(this RouteHandlerBuilder operation)
    {
        // BadRequest
        // NotFound
        // Unauthorized
        // InternalServerError

        return operation
                .Produces<ErrorResponse>(StatusCodes.Status400BadRequest)
                .Produces<ErrorResponse>(StatusCodes.Status401Unauthorized)
                .Produces<ErrorResponse>(StatusCodes.Status404NotFound)
                .Produces<ErrorResponse>(StatusCodes.Status500InternalServerError);
    }

    public static RouteHandlerBuilder ProducesDefaultErrorHandlingStatusCodes(this RouteHandlerBuilder operation)
    {
        // BadRequest
        // NotFound
        // Unauthorized
        // InternalServerError
        // NotAcceptable
        // PreconditionFailed
        // Conflict
        // ExpectationFailed
        // ImATeapot

        return operation
                .Produces<OutputErrorApi>(StatusCodes.Status400BadRequest)
                .Produces<OutputErrorApi>(StatusCodes.Status401Unauthorized)
                .Produces<OutputErrorApi>(StatusCodes.Status404NotFound)
                .Produces<OutputErrorApi>(StatusCodes.Status406NotAcceptable)
                .Produces<OutputErrorApi>(StatusCodes.Status409Conflict)
                .Produces<OutputErrorApi>(StatusCodes.Status412PreconditionFailed)
                .Produces<OutputErrorApi>(StatusCodes.Status417ExpectationFailed)
                .Produces<OutputErrorApi>(StatusCodes.Status418ImATeapot)
                .Produces<OutputErrorApi>(StatusCodes.Status500InternalServerError);
    }

    public static RouteHandlerBuilder ProducesDefaultStatusCodes(this RouteHandlerBuilder operation)
    {
        // Declares 200 with no body type, then adds the default error codes.
        return ProducesDefaultErrorHandlingStatusCodes(
                    ProducesStatusCodes(
                        operation,
                        StatusCodes.Status200OK
                        )
                    );
    }

    public static RouteHandlerBuilder ProducesStatusCodes(this RouteHandlerBuilder operation, params int[] statusCodes)
    {
        // Each code is declared with no response type; an empty array leaves the builder
        // unchanged.
        foreach (var statusCode in statusCodes)
        {
            operation.Produces(statusCode);
        }

        return operation;
    }

    private static string GetDefaultXmlDocPath()
    {
        // The XML file is expected in the application base directory, named after the API
        // namespace, for example MyApi.xml.
        var path = Path.Combine(AppContext.BaseDirectory, $"{_apiNamespace}.xml");

        _logger.Debug("XML Doc path: {Path}", path);

        return path;
    }

}
