using System.ComponentModel.DataAnnotations;
using IXTEREN.ApiCommons.Models.Response;
using Microsoft.AspNetCore.Http;

namespace IXTEREN.ApiCommons.Endpoints.Filters;

/// <summary>
/// Endpoint filter that validates the first argument of type TRequest with DataAnnotations. When
/// validation fails, it short-circuits with a 400 ErrorResponse whose Details list the messages.
/// When no argument of that type is present, or the argument is valid, the endpoint runs unchanged.
/// </summary>
public sealed class DataAnnotationsValidationFilter<TRequest> : IEndpointFilter
    where TRequest : class
{
    public async ValueTask<object?> InvokeAsync(EndpointFilterInvocationContext context, EndpointFilterDelegate next)
    {
        var request = context.Arguments.OfType<TRequest>().FirstOrDefault();
        if (request is null)
        {
            return await next(context);
        }

        var validationContext = new ValidationContext(request);
        var validationResults = new List<ValidationResult>();
        // With validateAllProperties true, every property attribute such as Range or StringLength
        // is checked, not only Required. Properties of nested objects are not validated.
        if (Validator.TryValidateObject(request, validationContext, validationResults, validateAllProperties: true))
        {
            return await next(context);
        }

        var response = new ErrorResponse
        {
            Status = StatusCodes.Status400BadRequest,
            Code = "invalid_request",
            Message = "Payload invalido.",
            Details = validationResults
                .Select(result => result.ErrorMessage)
                .Where(message => !string.IsNullOrWhiteSpace(message))
                .Cast<string>()
                .ToList()
        };

        return Results.BadRequest(response);
    }
}
