/*
 * Code-first gRPC contract, built with protobuf-net, for creating prints; the server stub and the
 * test service implement it, and CallContext carries the request headers.
 */
using ProtoBuf.Grpc;
using ProtoBuf.Grpc.Configuration;
using Weltetor.Wildcat.StarCloud.Communication.Common.V1.StarCloudPrints.V0.Commands.Create;

namespace Weltetor.Wildcat.StarCloud.Communication.Common.V1.StarCloudPrints
{
    [Service]
    public interface IStarCloudPrintService
    {
        Task<CreateStarCloudPrintCommandResponse> CreateStarCloudPrintAsync(CreateStarCloudPrintCommand command, CallContext context = default);
    }
}
