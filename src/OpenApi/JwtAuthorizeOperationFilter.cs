using Microsoft.AspNetCore.Authorization;
using Microsoft.OpenApi.Models;
using Swashbuckle.AspNetCore.SwaggerGen;

namespace IXTEREN.ApiCommons.OpenApi;

// Esse filtro é necessário quando a documentação é gerada com suporte para autorizção o default é
// requireAuthByDefault = true: Impactando todos os endpoints com a necessidade de enviar um token valido
// já o requireAuthByDefault = false: não é aplicado em nenhum endpoint na documentação swagger
// sendo necessário da mesma forma que é aplicado o AuthorizeAttribute é necessário utilizar o filtro

public sealed class JwtAuthorizeOperationFilter : IOperationFilter
{
    /// <summary>
    /// Marks only endpoints carrying authorize metadata without allow-anonymous, adding 401 and 403
    /// responses and the Bearer requirement.
    /// </summary>
    public void Apply(OpenApiOperation operation, OperationFilterContext context)
    {
        // Pulando verificações no endpoint nesse caso será retornado o UnAuthorized/Forbidden pelo middleware assim
        // como a documentação não possui informação alguma sobre JWT e Autorização

        var endpointMetadata = context.ApiDescription?.ActionDescriptor?.EndpointMetadata;
        // Without metadata nothing can be decided, so the operation is left undocumented for auth.
        if (endpointMetadata is null || endpointMetadata.Count == 0)
        {
            return;
        }

        var hasAuthorizeAttribute = endpointMetadata.Any(metadata => metadata is IAuthorizeData);
        var hasAllowAnonymousAttribute = endpointMetadata.Any(metadata => metadata is IAllowAnonymous);

        // caso não tenha podendo adicionar o AuthorizeAttribute no endpoint específico ou em todos
        // ou tenha e também o AllowAnonymousAttribute ignora o filtro
        if (!hasAuthorizeAttribute || hasAllowAnonymousAttribute)
        {
            return;
        }

        // TryAdd keeps any 401 or 403 response the endpoint already declares.
        operation.Responses.TryAdd("401", new OpenApiResponse { Description = "Unauthorized" });
        operation.Responses.TryAdd("403", new OpenApiResponse { Description = "Forbidden" });

        operation.Security ??= new List<OpenApiSecurityRequirement>();

        // Já existe o requisito de segurança específica definido na configuração global então não
        // é necessário fazer nada
        if (operation.Security.Any(securityRequirement =>
            securityRequirement.Keys.Any(securityScheme => securityScheme.Reference?.Id == "Bearer")))
        {
            return;
        }

        operation.Security.Add(new OpenApiSecurityRequirement
        {
            {
                new OpenApiSecurityScheme
                {
                    // schemaId deve ser/corresponder ao AddSecurityDefinition options["Bearer"] key
                    Reference = new OpenApiReference { Type = ReferenceType.SecurityScheme, Id = "Bearer" },
                },
                Array.Empty<string>()
            },
        });
    }
}
