/*
 * Outcomes of persisting a Log API event, written to JSON as their names rather than as numbers.
 */
using System.Text.Json.Serialization;

namespace IXTEREN.ApiCommons.Models;

[JsonConverter(typeof(JsonStringEnumConverter))]
internal enum LogApiEventStatus
{
    Persisted,
    AlreadyExisted,
    Rejected,
    TransientFailure,
}
