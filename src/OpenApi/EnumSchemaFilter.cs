using Microsoft.Extensions.DependencyInjection;
using Microsoft.OpenApi.Any;
using Microsoft.OpenApi.Models;
using Newtonsoft.Json.Linq;
using Swashbuckle.AspNetCore.SwaggerGen;
using System;
using System.Linq;
using System.Runtime.Serialization;

namespace IXTEREN.ApiCommons.OpenApi;

// Implementação do filtro de schema para enums com base na
// implementação de https://github.com/domaindrivendev/Swashbuckle/issues/2168#issuecomment-1399167376
// como a biblioteca Swashbuckle ainda não oferece suporte para personalizar os valores dos enums na geração da
// documentação do swagger
public class EnumSchemaFilter : ISchemaFilter
{
    /// <summary>
    /// Replaces enum values with the EnumMember value when set, falling back to the member name.
    /// </summary>
    public void Apply(OpenApiSchema schema, SchemaFilterContext context)
    {
        if (context.Type.IsEnum)
        {
            schema.Enum.Clear();

            foreach (var name in Enum.GetNames(context.Type))
            {
                // Filters by declaring type so a lookup by name returns only this enum's own
                // field.
                var member = context.Type.GetMember(name)
                    .FirstOrDefault(m => m.DeclaringType == context.Type);

                var enumMemberValue = member?.GetCustomAttributes(typeof(EnumMemberAttribute), false)
                    .OfType<EnumMemberAttribute>().FirstOrDefault();

                // An EnumMember attribute with a blank Value counts as absent, so the name is
                // used.
                var value = enumMemberValue == null || string.IsNullOrWhiteSpace(enumMemberValue.Value)
                    ? name
                    : enumMemberValue.Value;

                schema.Enum.Add(new OpenApiString(value));
            }
        }
    }
}
