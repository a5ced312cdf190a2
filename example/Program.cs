/*
 * Command-line sample: builds a StarCloudPrintClient from args[0..2] (host, user name, password),
 * asks it to create args[5] empty prints for outlet args[3] and printer args[4], and writes a
 * success line or the exception's type name and message.
 */
using Microsoft.Extensions.Options;
using Serilog;
using Weltetor.Wildcat.Shared.Services;
using Weltetor.Wildcat.StarCloud.Communication.Client;
using Weltetor.Wildcat.StarCloud.Communication.Client.StarCloudPrints;
using Weltetor.Wildcat.StarCloud.Communication.Common.V1.StarCloudPrints.V0;

using StarCloudPrintClient client = new(
    Options.Create(new ClientOptions { Host = args[0], UserName = args[1], Password = args[2] }),
    new LoggerConfiguration().WriteTo.Console().CreateLogger());

try
{
    await client.CreateStarCloudPrintAsync(
        Guid.Parse(args[3]),
        Guid.Parse(args[4]),
        Enumerable.Range(0, int.Parse(args[5])).Select(_ => new PrintModel()).ToList(),
        new NewCorrelationIdProvider(),
        CancellationToken.None);

    Console.WriteLine("Print created");
}
catch (Exception exception)
{
    Console.WriteLine($"{exception.GetType().Name}: {exception.Message}");
}

public class NewCorrelationIdProvider
    : IXCorrelationIdProvider
{
    /// <summary>
    /// The id is generated once when the provider is built, so every read returns the same value.
    /// </summary>
    public Guid? CorrelationId { get; } = Guid.NewGuid();
}
