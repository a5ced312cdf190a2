/*
 * Supplies an optional correlation id for outgoing requests; null means none.
 */
namespace Weltetor.Wildcat.Shared.Services
{
    public interface IXCorrelationIdProvider
    {
        Guid? CorrelationId { get; }
    }
}
